using WAFramework;

namespace NovaPDFComponent.LayoutComponentNamespace
{
    /// <summary>
    /// Chooses the unit of the anchors and sizes of the selected layout object
    /// </summary>
    public partial class MeasurementUnitAtom : Atom
    {
        public MeasurementUnitAtom()
        {
            this.InitializeComponent();
        }
    }
}
