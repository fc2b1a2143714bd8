using WAFramework;

namespace NovaPDFComponent.LayoutComponentNamespace
{
    /// <summary>
    /// Edits the name of the selected layout object
    /// </summary>
    public partial class NameAtom : Atom
    {
        public NameAtom()
        {
            this.InitializeComponent();
        }
    }
}
