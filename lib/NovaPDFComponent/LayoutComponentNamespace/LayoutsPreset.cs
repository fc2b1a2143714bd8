using WAFramework;

namespace NovaPDFComponent.LayoutComponentNamespace
{
    /// <summary>
    /// The layout of one object of a profile: its place in the z order, the form it was placed on and its placement
    /// on it (what LayoutComponent shows); a new preset holds the placement of a new object
    /// </summary>
    public class LayoutsPreset : Preset
    {
        /// <summary>
        /// Gets or sets the z index of the object
        /// </summary>
        public int ZIndex { get; set; }

        /// <summary>
        /// Gets or sets the form width, in thousandths of a millimeter
        /// </summary>
        public double FormWidth { get; set; }

        /// <summary>
        /// Gets or sets the form height, in thousandths of a millimeter
        /// </summary>
        public double FormHeight { get; set; }

        /// <summary>
        /// Gets or sets the size of the object, as fractions of the page (0 until the object is first placed)
        /// </summary>
        public double Width { get; set; }

        public double Height { get; set; }

        /// <summary>
        /// Gets or sets the rotation of the object, in degrees
        /// </summary>
        public double Rotation { get; set; }

        public MeasurementUnit Unit { get; set; }

        /// <summary>
        /// Gets or sets the anchors: which are used, if as percentages of the form, and their values
        /// </summary>
        public bool LeftAnchorCheck { get; set; }

        public bool LeftAnchorPercent { get; set; }

        public double LeftAnchorValue { get; set; }

        public bool RightAnchorCheck { get; set; }

        public bool RightAnchorPercent { get; set; }

        public double RightAnchorValue { get; set; }

        public bool TopAnchorCheck { get; set; }

        public bool TopAnchorPercent { get; set; }

        public double TopAnchorValue { get; set; }

        public bool BottomAnchorCheck { get; set; }

        public bool BottomAnchorPercent { get; set; }

        public double BottomAnchorValue { get; set; }

        public bool VerticalAnchorCheck { get; set; } = true;

        public bool VerticalAnchorPercent { get; set; }

        public double VerticalAnchorValue { get; set; }

        public bool HorizontalAnchorCheck { get; set; } = true;

        public bool HorizontalAnchorPercent { get; set; }

        public double HorizontalAnchorValue { get; set; }

        public bool AspectRatio { get; set; } = true;

        /// <summary>
        /// Gets or sets if the object stretches with its anchors, and its stretching
        /// </summary>
        public bool AllowStretching { get; set; }

        public double XStretching { get; set; } = 1;

        public double YStretching { get; set; } = 1;

        public double RotationXStretching { get; set; } = 1;

        public double RotationYStretching { get; set; } = 1;

        public bool UseBorder { get; set; }

        public int BorderPosition { get; set; }

        /// <summary>
        /// Gets or sets the pages showing the object, and the indexes chosen in the pages lists (4 is "All")
        /// </summary>
        public PagesType Pages { get; set; }

        public string RangePages { get; set; } = string.Empty;

        public int SelectedShowOnForm { get; set; } = 4;

        public int SelectedShowOnOrientation { get; set; } = 4;

        public int SelectedShowOnPage { get; set; } = 4;
    }
}
