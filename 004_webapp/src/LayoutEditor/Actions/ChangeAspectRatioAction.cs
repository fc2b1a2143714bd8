namespace LayoutEditor
{
    /// <summary>
    /// Store data about keeping the aspect ratio of a layout component on or off; turning it on resizes the object
    /// </summary>
    internal class ChangeAspectRatioAction : Action
    {
        public bool PreviousUseAspectRatio { get; set; }
        /// <summary>
        /// The size reduced when the aspect ratio was turned on: Width or Height
        /// </summary>
        public ResizeProperty ResizeProperty { get; set; }
        /// <summary>
        /// How much the size was reduced
        /// </summary>
        public double ResizeValue { get; set; }
        /// <summary>
        /// Left, right, top and bottom anchors before and after the resize (when the anchors are used in pairs)
        /// </summary>
        public double[] PreviousAnchorsValues { get; set; }
        public double[] AnchorsValues { get; set; }

        /// <summary>
        /// Generate undo/redo actions
        /// </summary>
        /// <param name="actionType"></param>
        public override void PerformAction(ActionType actionType)
        {
            bool undo = actionType == ActionType.Undo;
            LayoutComponent.AspectRatioView = undo ? PreviousUseAspectRatio : !PreviousUseAspectRatio;
            if (PreviousUseAspectRatio)
            {
                return;
            }

            // the size and anchors as they were, without the aspect ratio resizing the other side
            LayoutComponent._modifyInWorkspace = true;
            double resize = undo ? ResizeValue : -ResizeValue;
            if (ResizeProperty == ResizeProperty.Width)
            {
                LayoutComponent.WidthView += resize;
            }
            else if (ResizeProperty == ResizeProperty.Height)
            {
                LayoutComponent.HeightView += resize;
            }

            double[] anchors = undo ? PreviousAnchorsValues : AnchorsValues;
            if (anchors != null)
            {
                LayoutComponent.LeftAnchorValueView = anchors[0];
                LayoutComponent.RightAnchorValueView = anchors[1];
                LayoutComponent.TopAnchorValueView = anchors[2];
                LayoutComponent.BottomAnchorValueView = anchors[3];
            }
            LayoutComponent._modifyInWorkspace = false;
        }

        /// <summary>
        /// Called where is necessary to check if the current action is equal to a new action
        /// </summary>
        /// <param name="obj"></param>
        public override bool IsEqualTo(object obj)
        {
            if (obj is ChangeAspectRatioAction)
            {
                var action = obj as ChangeAspectRatioAction;
                return LayoutComponent == action.LayoutComponent && PreviousUseAspectRatio == action.PreviousUseAspectRatio && ResizeProperty == action.ResizeProperty && ResizeValue == action.ResizeValue;
            }
            return false;
        }
    }
}
