using WAFramework;

namespace NovaPDFComponent.LayoutComponentNamespace
{
    /// <summary>
    /// Edits the width and height of the selected layout object, in the unit or as a percentage of the form
    /// </summary>
    public partial class SizeAtom : Atom
    {
        public SizeAtom()
        {
            this.InitializeComponent();
        }
    }
}
