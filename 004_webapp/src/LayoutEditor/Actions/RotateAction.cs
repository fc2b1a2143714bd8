using System;
using System.Windows;

namespace LayoutEditor
{
    /// <summary>
    /// Store data about movements of a layout component
    /// </summary>
    internal class RotateAction : Action
    {
        /// <summary>
        /// Angle at which the object is retated.
        /// </summary>
        public double Rotation { get; set; }
        /// <summary>
        /// Start point of the object
        /// </summary>
        public System.Windows.Point StartPoint { get; set; }
        /// <summary>
        /// Generate an undo/redo action
        /// </summary>
        /// <param name="actionType"></param>
        public override void PerformAction(ActionType actionType)
        {
            // Rotation is a delta: Undo subtracts it and Redo subtracts its negation. For example,
            // turning from 10 to 40 stores 30, and Undo returns to 10.
            LayoutComponent.RotationView -= actionType == ActionType.Undo ? Rotation : -1 * Rotation;
        }

        /// <summary>
        /// Called where is necessary to check if the current action is equal to a new action
        /// </summary>
        /// <param name="obj"></param>
        public override bool IsEqualTo(object obj)
        {
            if (obj is RotateAction)
            {
                var action = obj as RotateAction;
                // StartPoint is not part of equality.
                return LayoutComponent == action.LayoutComponent && Rotation == action.Rotation;
            }
            return false;
        }
    }
}
