using NovaPDFComponent.BordersComponentNamespace;

namespace LayoutEditor
{
    /// <summary>
    /// Store data about the border of a layout component: used or not, and which one
    /// </summary>
    internal class ChangeBorderAction : Action
    {
        /// <summary>
        /// The control on which the actions are performed.
        /// </summary>
        public LayoutEditorControl LayoutEditor { get; set; }
        public bool PreviousUseBorder { get; set; }
        public bool UseBorder { get; set; }
        public BordersPreset PreviousBorder { get; set; }
        public BordersPreset Border { get; set; }

        /// <summary>
        /// Generate undo/redo actions
        /// </summary>
        /// <param name="actionType"></param>
        public override void PerformAction(ActionType actionType)
        {
            bool useBorder = actionType == ActionType.Undo ? PreviousUseBorder : UseBorder;
            BordersPreset border = actionType == ActionType.Undo ? PreviousBorder : Border;
            if (border == null)
            {
                // no border preset: the border is not used
                useBorder = false;
            }
            else
            {
                this.LayoutEditor.BorderComponent.SelectedPreset = border;
            }
            LayoutComponent.UseBorderView = useBorder;
            this.LayoutEditor.ChangeBorderReference(border, LayoutComponent);
            this.LayoutEditor.workspace.AddBorder(LayoutComponent);
            LayoutComponent.OnPreModify();
        }

        /// <summary>
        /// Called where is necessary to check if the current action is equal to a new action
        /// </summary>
        /// <param name="obj"></param>
        public override bool IsEqualTo(object obj)
        {
            if (obj is ChangeBorderAction)
            {
                var action = obj as ChangeBorderAction;
                return LayoutComponent == action.LayoutComponent && PreviousUseBorder == action.PreviousUseBorder && UseBorder == action.UseBorder
                    && PreviousBorder == action.PreviousBorder && Border == action.Border;
            }
            return false;
        }
    }
}
