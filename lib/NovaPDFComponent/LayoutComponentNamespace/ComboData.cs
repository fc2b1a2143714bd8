namespace NovaPDFComponent.LayoutComponentNamespace
{
    /// <summary>
    /// The selection of a combo box of a layout atom
    /// </summary>
    public class ComboData
    {
        /// <summary>
        /// Gets or sets the index of the selected item
        /// </summary>
        public int Index { get; set; }
    }
}
