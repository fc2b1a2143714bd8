namespace LayoutEditor
{
    /// <summary>
    /// Store data about a change of an anchor of a layout component: used or not, in percent or not, its value
    /// </summary>
    internal class ChangeAnchorAction : Action
    {
        public AnchorType Anchor { get; set; }
        public ChangeType ChangeType { get; set; }
        /// <summary>
        /// The value added to the anchor (for ChangeAnchorValue)
        /// </summary>
        public double AnchorValue { get; set; }

        /// <summary>
        /// Generate undo/redo actions
        /// </summary>
        /// <param name="actionType"></param>
        public override void PerformAction(ActionType actionType)
        {
            double delta = actionType == ActionType.Undo ? -AnchorValue : AnchorValue;
            switch (Anchor)
            {
                case AnchorType.Left:
                    if (ChangeType == ChangeType.CheckUncheckAnchorUsage)
                        LayoutComponent.LeftAnchorCheckView = !LayoutComponent.LeftAnchorCheckView;
                    else if (ChangeType == ChangeType.CheckUncheckPercentageUsage)
                        LayoutComponent.LeftAnchorPercentView = !LayoutComponent.LeftAnchorPercentView;
                    else
                        LayoutComponent.LeftAnchorValueView += delta;
                    break;
                case AnchorType.Right:
                    if (ChangeType == ChangeType.CheckUncheckAnchorUsage)
                        LayoutComponent.RightAnchorCheckView = !LayoutComponent.RightAnchorCheckView;
                    else if (ChangeType == ChangeType.CheckUncheckPercentageUsage)
                        LayoutComponent.RightAnchorPercentView = !LayoutComponent.RightAnchorPercentView;
                    else
                        LayoutComponent.RightAnchorValueView += delta;
                    break;
                case AnchorType.Top:
                    if (ChangeType == ChangeType.CheckUncheckAnchorUsage)
                        LayoutComponent.TopAnchorCheckView = !LayoutComponent.TopAnchorCheckView;
                    else if (ChangeType == ChangeType.CheckUncheckPercentageUsage)
                        LayoutComponent.TopAnchorPercentView = !LayoutComponent.TopAnchorPercentView;
                    else
                        LayoutComponent.TopAnchorValueView += delta;
                    break;
                case AnchorType.Bottom:
                    if (ChangeType == ChangeType.CheckUncheckAnchorUsage)
                        LayoutComponent.BottomAnchorCheckView = !LayoutComponent.BottomAnchorCheckView;
                    else if (ChangeType == ChangeType.CheckUncheckPercentageUsage)
                        LayoutComponent.BottomAnchorPercentView = !LayoutComponent.BottomAnchorPercentView;
                    else
                        LayoutComponent.BottomAnchorValueView += delta;
                    break;
                case AnchorType.Vertical:
                    if (ChangeType == ChangeType.CheckUncheckAnchorUsage)
                        LayoutComponent.VerticalAnchorCheckView = !LayoutComponent.VerticalAnchorCheckView;
                    else if (ChangeType == ChangeType.CheckUncheckPercentageUsage)
                        LayoutComponent.VerticalAnchorPercentView = !LayoutComponent.VerticalAnchorPercentView;
                    else
                        LayoutComponent.VerticalAnchorValueView += delta;
                    break;
                case AnchorType.Horizontal:
                    if (ChangeType == ChangeType.CheckUncheckAnchorUsage)
                        LayoutComponent.HorizontalAnchorCheckView = !LayoutComponent.HorizontalAnchorCheckView;
                    else if (ChangeType == ChangeType.CheckUncheckPercentageUsage)
                        LayoutComponent.HorizontalAnchorPercentView = !LayoutComponent.HorizontalAnchorPercentView;
                    else
                        LayoutComponent.HorizontalAnchorValueView += delta;
                    break;
            }
        }

        /// <summary>
        /// Called where is necessary to check if the current action is equal to a new action
        /// </summary>
        /// <param name="obj"></param>
        public override bool IsEqualTo(object obj)
        {
            if (obj is ChangeAnchorAction)
            {
                var action = obj as ChangeAnchorAction;
                return LayoutComponent == action.LayoutComponent && Anchor == action.Anchor && ChangeType == action.ChangeType && AnchorValue == action.AnchorValue;
            }
            return false;
        }
    }
}
