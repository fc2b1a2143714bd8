using WAFramework;

namespace NovaPDFComponent.LayoutComponentNamespace
{
    /// <summary>
    /// The layout of one object of a profile: its place in the z order and the form it was placed on
    /// </summary>
    public class LayoutsPreset : Preset
    {
        /// <summary>
        /// Gets or sets the z index of the object
        /// </summary>
        public int ZIndex { get; set; }

        /// <summary>
        /// Gets or sets the form width, in thousandths of a millimeter
        /// </summary>
        public double FormWidth { get; set; }

        /// <summary>
        /// Gets or sets the form height, in thousandths of a millimeter
        /// </summary>
        public double FormHeight { get; set; }
    }
}
