using NovaPDFComponent.LayoutComponentNamespace;

namespace LayoutEditor
{
    /// <summary>
    /// Store data about a change of the border position of a layout component
    /// </summary>
    internal class ChangeBorderPositionAction : Action
    {
        public ComboData PreviousBorderPosition { get; set; }
        public ComboData BorderPosition { get; set; }

        /// <summary>
        /// Generate undo/redo actions
        /// </summary>
        /// <param name="actionType"></param>
        public override void PerformAction(ActionType actionType)
        {
            LayoutComponent.BorderPositionView = actionType == ActionType.Undo ? PreviousBorderPosition : BorderPosition;
        }

        /// <summary>
        /// Called where is necessary to check if the current action is equal to a new action
        /// </summary>
        /// <param name="obj"></param>
        public override bool IsEqualTo(object obj)
        {
            if (obj is ChangeBorderPositionAction)
            {
                var action = obj as ChangeBorderPositionAction;
                return LayoutComponent == action.LayoutComponent && PreviousBorderPosition == action.PreviousBorderPosition && BorderPosition == action.BorderPosition;
            }
            return false;
        }
    }
}
