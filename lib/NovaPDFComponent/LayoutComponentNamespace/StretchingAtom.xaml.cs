using WAFramework;

namespace NovaPDFComponent.LayoutComponentNamespace
{
    /// <summary>
    /// Lets the selected layout object stretch with its anchors
    /// </summary>
    public partial class StretchingAtom : Atom
    {
        public StretchingAtom()
        {
            this.InitializeComponent();
        }
    }
}
