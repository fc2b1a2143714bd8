using WAFramework;

namespace NovaPDFComponent.LayoutComponentNamespace
{
    /// <summary>
    /// Chooses the pages of the document that show the selected layout object
    /// </summary>
    public partial class PagesAtom : Atom
    {
        public PagesAtom()
        {
            this.InitializeComponent();
        }
    }
}
