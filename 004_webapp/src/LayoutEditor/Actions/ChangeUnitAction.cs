using NovaPDFComponent.LayoutComponentNamespace;

namespace LayoutEditor
{
    /// <summary>
    /// Store data about a change of the measurement unit of a layout component
    /// </summary>
    internal class ChangeUnitAction : Action
    {
        /// <summary>
        /// The unit to set at the next undo or redo; it is swapped with the current one each time
        /// </summary>
        public ComboData NewUnit { get; set; }

        /// <summary>
        /// Generate undo/redo actions
        /// </summary>
        /// <param name="actionType"></param>
        public override void PerformAction(ActionType actionType)
        {
            ComboData unit = LayoutComponent.UnitView;
            LayoutComponent.UnitView = NewUnit;
            NewUnit = unit;
        }

        /// <summary>
        /// Called where is necessary to check if the current action is equal to a new action
        /// </summary>
        /// <param name="obj"></param>
        public override bool IsEqualTo(object obj)
        {
            if (obj is ChangeUnitAction)
            {
                var action = obj as ChangeUnitAction;
                return LayoutComponent == action.LayoutComponent && NewUnit == action.NewUnit;
            }
            return false;
        }
    }
}
