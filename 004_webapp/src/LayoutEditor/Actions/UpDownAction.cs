using LayoutEditor.BaseObjects;
using System;

namespace LayoutEditor
{
    internal class UpDownAction : Action
    {
        /// <summary>
        /// The control on which the actions are performed.
        /// </summary>
        public LayoutEditorControl LayoutEditorControl { get; set; }
        /// <summary>
        /// Move up or move down.
        /// </summary>
        public MovementDirection Direction { get; set; }

        /// <summary>
        /// Generate undo/redo actions
        /// </summary>
        /// <param name="actionType"></param>
        public override void PerformAction(ActionType actionType)
        {
            // && binds tighter than ||, so this reads as (Undo and Down) or (Redo and Up). Both of
            // these move up, and every other combination moves down.
            if (actionType == ActionType.Undo && Direction == MovementDirection.Down ||
              actionType == ActionType.Redo && Direction == MovementDirection.Up)
            {
                this.LayoutEditorControl.MoveUp(true);
            }
            else
            {
                this.LayoutEditorControl.MoveDown();
            }
        }
        /// <summary>
        /// Called where is necessary to check if the current action is equal to a new action
        /// </summary>
        /// <param name="obj"></param>
        public override bool IsEqualTo(object obj)
        {
            if (obj is UpDownAction)
            {
                var action = obj as UpDownAction;
                // LayoutEditorControl is not part of equality.
                return LayoutComponent == action.LayoutComponent && Direction == action.Direction;
            }
            return false;
        }
    }
}
