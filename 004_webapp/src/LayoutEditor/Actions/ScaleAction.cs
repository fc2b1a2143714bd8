using System;
using System.Linq;
using System.Windows;

namespace LayoutEditor
{
    /// <summary>
    /// Performs actions for some layout components
    /// </summary>
    internal class ScaleAction : Action
    {
        /// <summary>
        /// The Workspace where the layout component is situated in.
        /// </summary>
        public Workspace Workspace { get; set; }
        /// <summary>
        /// Start point of the layout component.
        /// </summary>
        public System.Windows.Point StartPoint { get; set; }
        /// <summary>
        /// End point of the layout component.
        /// </summary>
        public System.Windows.Point EndPoint { get; set; }
        /// <summary>
        /// Width of the layout page.
        /// </summary>
        public double PageWidth { get; set; }
        /// <summary>
        /// Height of the laout page.
        /// </summary>
        public double PageHeight { get; set; }
        /// <summary>
        /// Check is the move was made from the left side or from the top side of the layout component so the Undo/Redo actions
        /// are performed at the right anchor position.
        /// </summary>
        public string SenderName { get; set; }
        /// <summary>
        /// Undo sets the aspect ratio lock back on and Redo turns it off, so true means the lock
        /// was on before the scale.
        /// </summary>
        public bool PreviousAspectRatio = false;
        /// <summary>
        /// Generate an undo/redo action.
        /// </summary>
        /// <param name="actionType"></param>
        public override void PerformAction(ActionType actionType)
        {
            // Raised only for the duration of the Scale call and lowered again after it.
            LayoutComponent._modifyInWorkspace = true;
            if (actionType == ActionType.Undo)
            {
                // The two calls mirror each other. Undo negates the X delta and keeps Y, while
                // Redo keeps X and negates Y. With start (10,20) and end (40,50), Undo passes
                // (-30, 30) and Redo passes (30, -30).
                Utils.Scale(this.LayoutComponent, SenderName, (-(EndPoint.X - StartPoint.X)), EndPoint.Y - StartPoint.Y, PageWidth, PageHeight, Workspace);
                // When PreviousAspectRatio is false, the aspect ratio lock is left untouched in
                // both directions.
                if (this.PreviousAspectRatio)
                {
                    LayoutComponent.AspectRatioView = true;
                }
            }
            else
            {
                Utils.Scale(this.LayoutComponent, SenderName, EndPoint.X - StartPoint.X, -(EndPoint.Y - StartPoint.Y), PageWidth, PageHeight, Workspace);
                if (this.PreviousAspectRatio)
                {
                    LayoutComponent.AspectRatioView = false;
                }
            }
            LayoutComponent._modifyInWorkspace = false;
        }
        /// <summary>
        /// Called where is necessary to check if the current action is equal to a new action
        /// </summary>
        /// <param name="obj"></param>
        public override bool IsEqualTo(object obj)
        {
            if (obj is ScaleAction)
            {
                var action = obj as ScaleAction;
                // PreviousAspectRatio is not part of equality.
                return LayoutComponent == action.LayoutComponent && Workspace == action.Workspace && StartPoint == action.StartPoint && EndPoint == action.EndPoint
                    && PageWidth == action.PageWidth && PageHeight == action.PageHeight && SenderName == action.SenderName;
            }
            return false;
        }
    }
}
