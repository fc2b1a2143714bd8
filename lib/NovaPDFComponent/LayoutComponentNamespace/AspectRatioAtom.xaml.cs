using WAFramework;

namespace NovaPDFComponent.LayoutComponentNamespace
{
    /// <summary>
    /// Keeps the proportions of the selected layout object
    /// </summary>
    public partial class AspectRatioAtom : Atom
    {
        public AspectRatioAtom()
        {
            this.InitializeComponent();
        }
    }
}
