using System;
using System.Windows;

namespace LayoutEditor
{
    /// <summary>
    /// Performs actions for some layout components
    /// </summary>
    internal class ResizeAction : Action
    {
        /// <summary>
        /// The value used to modify the Width or Height of the layout component
        /// </summary>
        public double ResizeValue { get; set; }
        /// <summary>
        /// Property: Width or Height.
        /// </summary>
        public ResizeProperty ResizeProperty { get; set; }
        /// <summary>
        /// Store the Rotation,X Axis and Y Axis properties - used for perspective. They are used at Undo and Redo.
        /// </summary>
        public double[] UndoStretchingValues { get; set; }
        /// <summary>
        /// Store the Rotation,X Axis and Y Axis properties - used for perspective. They are used at Undo and Redo.
        /// </summary>
        public double[] RedoStretchingValues { get; set; }

        /// <summary>
        /// Generate an undo/redo action
        /// </summary>
        /// <param name="actionType"></param>
        public override void PerformAction(ActionType actionType)
        {
            // Stretching restores absolute values instead of applying a delta. Both arrays must
            // hold at least four values in the order rotation X, rotation Y, X, Y; a shorter array
            // throws IndexOutOfRangeException, and a null one throws NullReferenceException.
            if (ResizeProperty == ResizeProperty.Stretching)
            {
                switch (actionType)
                {
                    case ActionType.Undo:
                        LayoutComponent.RotationXStretchingView = this.UndoStretchingValues[0];
                        LayoutComponent.RotationYStretchingView = this.UndoStretchingValues[1];
                        LayoutComponent.XStretchingView = this.UndoStretchingValues[2];
                        LayoutComponent.YStretchingView = this.UndoStretchingValues[3];
                        break;
                    case ActionType.Redo:
                        LayoutComponent.RotationXStretchingView = this.RedoStretchingValues[0];
                        LayoutComponent.RotationYStretchingView = this.RedoStretchingValues[1];
                        LayoutComponent.XStretchingView = this.RedoStretchingValues[2];
                        LayoutComponent.YStretchingView = this.RedoStretchingValues[3];
                        break;
                }
            }
            else
            {
                // Width and Height treat ResizeValue as new minus old, so Undo subtracts it and
                // Redo adds it. For example, a width going from 100 to 130 stores 30: Undo gives
                // 100 and Redo gives 130 again. Any other ResizeProperty does nothing.
                switch (actionType)
                {
                    case ActionType.Undo:
                        if (ResizeProperty == ResizeProperty.Width)
                        {
                            LayoutComponent.WidthView -= ResizeValue;
                            
                        }
                        else if (ResizeProperty == ResizeProperty.Height)
                        {
                            LayoutComponent.HeightView -= ResizeValue;
                        }
                        break;
                    case ActionType.Redo:
                        if (ResizeProperty == ResizeProperty.Width)
                        {
                            LayoutComponent.WidthView += ResizeValue;
                            
                        }
                        else if (ResizeProperty == ResizeProperty.Height)
                        {
                            LayoutComponent.HeightView += ResizeValue;
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Called where is necessary to check if the current action is equal to a new action
        /// </summary>
        /// <param name="obj"></param>
        public override bool IsEqualTo(object obj)
        {
            if (obj is ResizeAction)
            {
                var action = obj as ResizeAction;
                // The stretching arrays are not compared, so two Stretching actions on one
                // component with the same ResizeValue count as equal.
                return LayoutComponent == action.LayoutComponent && ResizeValue == action.ResizeValue && ResizeProperty == action.ResizeProperty;
            }
            return false;
        }
    }
}
