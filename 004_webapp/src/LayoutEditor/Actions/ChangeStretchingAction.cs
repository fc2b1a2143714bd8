namespace LayoutEditor
{
    /// <summary>
    /// Store data about turning the stretching of a layout component on or off
    /// </summary>
    internal class ChangeStretchingAction : Action
    {
        /// <summary>
        /// The stretching mode to set at the next undo or redo; the values below are swapped with the current ones each time
        /// </summary>
        public bool PreviousStretchingMode { get; set; }
        public bool PreviousAspectRatio { get; set; }
        /// <summary>
        /// Rotation X, rotation Y, X and Y stretching
        /// </summary>
        public double[] StretchingValues { get; set; }
        public double InitialBoundingRectangleWidth { get; set; }
        public double InitialBoundingRectangleHeight { get; set; }

        /// <summary>
        /// Generate undo/redo actions
        /// </summary>
        /// <param name="actionType"></param>
        public override void PerformAction(ActionType actionType)
        {
            bool stretchingMode = LayoutComponent.AllowStretchingView;
            bool aspectRatio = LayoutComponent.AspectRatioView;
            double[] stretchingValues = new double[] { LayoutComponent.RotationXStretchingView, LayoutComponent.RotationYStretchingView, LayoutComponent.XStretchingView, LayoutComponent.YStretchingView };
            double initialWidth = LayoutComponent.InitialBoundingRectangleWidth;
            double initialHeight = LayoutComponent.InitialBoundingRectangleHeight;

            // the mode first: turning it off resets the stretching, turning it on drops the aspect ratio
            LayoutComponent.AllowStretchingView = PreviousStretchingMode;
            LayoutComponent.InitialBoundingRectangleWidth = InitialBoundingRectangleWidth;
            LayoutComponent.InitialBoundingRectangleHeight = InitialBoundingRectangleHeight;
            LayoutComponent.RotationXStretchingView = StretchingValues[0];
            LayoutComponent.RotationYStretchingView = StretchingValues[1];
            LayoutComponent.XStretchingView = StretchingValues[2];
            LayoutComponent.YStretchingView = StretchingValues[3];
            LayoutComponent.AspectRatioView = PreviousAspectRatio;

            PreviousStretchingMode = stretchingMode;
            PreviousAspectRatio = aspectRatio;
            StretchingValues = stretchingValues;
            InitialBoundingRectangleWidth = initialWidth;
            InitialBoundingRectangleHeight = initialHeight;
        }

        /// <summary>
        /// Called where is necessary to check if the current action is equal to a new action
        /// </summary>
        /// <param name="obj"></param>
        public override bool IsEqualTo(object obj)
        {
            if (obj is ChangeStretchingAction)
            {
                var action = obj as ChangeStretchingAction;
                return LayoutComponent == action.LayoutComponent && PreviousStretchingMode == action.PreviousStretchingMode && PreviousAspectRatio == action.PreviousAspectRatio;
            }
            return false;
        }
    }
}
