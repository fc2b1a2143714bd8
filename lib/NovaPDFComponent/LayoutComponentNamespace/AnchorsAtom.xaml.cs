using WAFramework;

namespace NovaPDFComponent.LayoutComponentNamespace
{
    /// <summary>
    /// Edits the anchors of the selected layout object: which sides it keeps its distance from, and the distances
    /// </summary>
    public partial class AnchorsAtom : Atom
    {
        public AnchorsAtom()
        {
            this.InitializeComponent();
        }
    }
}
