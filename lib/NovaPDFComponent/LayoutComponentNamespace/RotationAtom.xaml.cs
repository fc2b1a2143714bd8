using WAFramework;

namespace NovaPDFComponent.LayoutComponentNamespace
{
    /// <summary>
    /// Edits the rotation of the selected layout object
    /// </summary>
    public partial class RotationAtom : Atom
    {
        public RotationAtom()
        {
            this.InitializeComponent();
        }
    }
}
