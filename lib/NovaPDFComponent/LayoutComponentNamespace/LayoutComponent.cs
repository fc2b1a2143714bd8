using System;
using System.Windows;
using WAFramework;

namespace NovaPDFComponent.LayoutComponentNamespace
{
    /// <summary>
    /// The view model of one object placed on the page (a watermark, an overlay, a signature or the content):
    /// its size, rotation, anchors, stretching, border and pages. Every change is notified to the bindings and
    /// raised by Refresh with the name the workspace redraws it and records it for undo by.
    /// </summary>
    public class LayoutComponent : Component
    {
        /// <summary>
        /// The texts the layout editor shows
        /// </summary>
        public static ResourceDictionary _resources;

        /// <summary>
        /// Set while the workspace (or the component itself) changes the values, so no undo action is recorded
        /// </summary>
        public bool _modifyInWorkspace;

        /// <summary>
        /// Set once the object is loaded and shown, so the changes are recorded for undo
        /// </summary>
        public bool _finishedUpdate;

        private double _widthView;
        private double _heightView;
        private double _rotationView;
        private double _xStretchingView = 1;
        private double _yStretchingView = 1;
        private double _rotationXStretchingView = 1;
        private double _rotationYStretchingView = 1;
        private double _boundingRectangleWidthView;
        private double _boundingRectangleHeightView;
        private double _formWidthView;
        private double _formHeightView;
        private double _pageWidthView;
        private double _pageHeightView;
        private double _originalWidthView;
        private double _originalHeightView;
        private double _initialFormWidthView;
        private double _initialFormHeightView;
        private double _initialBoundingRectangleWidth;
        private double _initialBoundingRectangleHeight;
        private double _leftAnchorValueView;
        private double _rightAnchorValueView;
        private double _topAnchorValueView;
        private double _bottomAnchorValueView;
        private double _verticalAnchorValueView;
        private double _horizontalAnchorValueView;
        private bool _leftAnchorCheckView;
        private bool _rightAnchorCheckView;
        private bool _topAnchorCheckView;
        private bool _bottomAnchorCheckView;
        private bool _verticalAnchorCheckView = true;
        private bool _horizontalAnchorCheckView = true;
        private bool _leftAnchorPercentView;
        private bool _rightAnchorPercentView;
        private bool _topAnchorPercentView;
        private bool _bottomAnchorPercentView;
        private bool _verticalAnchorPercentView;
        private bool _horizontalAnchorPercentView;
        private bool _aspectRatioView = true;
        private bool _allowStretchingView;
        private bool _useBorderView;
        private bool _allowSizeInUnits = true;
        private bool _widthPercentageCheckView;
        private bool _heightPercentageCheckView;
        private bool _hasMultiplePages = true;
        private bool _loadedEnded;
        private int _zIndexView;
        private ComboData _unitView = new ComboData { Index = (int)MeasurementUnit.Millimeter };
        private ComboData _borderPositionView = new ComboData();
        private ComboData _selectedShowOnFormView = new ComboData { Index = AllPages };
        private ComboData _selectedShowOnOrientationView = new ComboData { Index = AllPages };
        private ComboData _selectedShowOnPageView = new ComboData { Index = AllPages };
        private PagesType _pagesView;
        private string _rangePagesView = string.Empty;
        private TransformGroupData _objectTransformGroupView = new TransformGroupData();
        private TransformGroupData _borderTransformGroupView = new TransformGroupData();
        private TransformGroupData _visualTransformGroupView = new TransformGroupData();

        /// <summary>
        /// The "All" item of the pages lists (first, last, odd, even, all, ranges)
        /// </summary>
        private const int AllPages = 4;

        static LayoutComponent()
        {
            try
            {
                _resources = new ResourceDictionary();
                _resources.Source = new Uri("/NovaPDFComponent;component/LayoutComponentNamespace/Resources.xaml", UriKind.Relative);
            }
            catch
            {
            }
        }

        public LayoutComponent()
        {
            this.OKToAddUndoRedoAspectRatioAction = true;
            this.OKToAddUndoRedoStretchingAction = true;
            this.ToBeUpdated = true;
            this.PreviousUnit = this._unitView;
        }

        public override Preset CurrentPreset
        {
            get
            {
                return base.CurrentPreset;
            }

            set
            {
                base.CurrentPreset = value;
                this.LoadPlacement(value as LayoutsPreset);
                this.OnPropertyChanged("PresetNameView");
            }
        }

        #region Size and rotation

        /// <summary>
        /// Gets or sets the width of the object, as a fraction of the page width
        /// </summary>
        public double WidthView
        {
            get
            {
                return this._widthView;
            }

            set
            {
                this.OnPreModify();
                if (!this._modifyInWorkspace && this.AllowStretchingView)
                {
                    // the size atom gives the stretched width: the object keeps its own width and stretches to it
                    if (this._widthView > 0 && this.RotationXStretchingView > 0)
                    {
                        this.Stretch(value / (this._widthView * this.RotationXStretchingView), this.YStretchingView);
                    }

                    this.Notify("WidthView", "WidthView");
                    return;
                }

                this.PreviousWidth = this._widthView;
                this._widthView = value;
                if (!this._modifyInWorkspace && this.AspectRatioView && this.OriginalWidthView > 0)
                {
                    this.Cascade(() => this.HeightView = value * this.OriginalHeightView / this.OriginalWidthView);
                }

                this.Notify("WidthView", "WidthView");
            }
        }

        /// <summary>
        /// Gets or sets the height of the object, as a fraction of the page height
        /// </summary>
        public double HeightView
        {
            get
            {
                return this._heightView;
            }

            set
            {
                this.OnPreModify();
                if (!this._modifyInWorkspace && this.AllowStretchingView)
                {
                    // as the width; the workspace records a stretching as a width change
                    if (this._heightView > 0 && this.RotationYStretchingView > 0)
                    {
                        this.Stretch(this.XStretchingView, value / (this._heightView * this.RotationYStretchingView));
                    }

                    this.Notify("HeightView", "WidthView");
                    return;
                }

                this.PreviousHeight = this._heightView;
                this._heightView = value;
                if (!this._modifyInWorkspace && this.AspectRatioView && this.OriginalHeightView > 0)
                {
                    this.Cascade(() => this.WidthView = value * this.OriginalWidthView / this.OriginalHeightView);
                }

                this.Notify("HeightView", "HeightView");
            }
        }

        /// <summary>
        /// Gets or sets the rotation of the object, in degrees from 0 to 360 (the workspace works out the sides by quadrant)
        /// </summary>
        public double RotationView
        {
            get
            {
                return this._rotationView;
            }

            set
            {
                this.OnPreModify();
                this.PreviousAngle = this._rotationView;
                this._rotationView = value % 360 < 0 ? (value % 360) + 360 : value % 360;
                this.Notify("RotationView", "RotationView");
            }
        }

        /// <summary>
        /// Gets or sets if the width and height keep the proportions of the original object
        /// </summary>
        public bool AspectRatioView
        {
            get
            {
                return this._aspectRatioView;
            }

            set
            {
                if (this._aspectRatioView != value)
                {
                    this.OnPreModify();
                    this._aspectRatioView = value;
                    this.Notify("AspectRatioView", "AspectRatioView");
                }
            }
        }

        /// <summary>
        /// Gets or sets if the object stretches with its anchors instead of keeping its size
        /// </summary>
        public bool AllowStretchingView
        {
            get
            {
                return this._allowStretchingView;
            }

            set
            {
                if (this._allowStretchingView != value)
                {
                    this.OnPreModify();
                    this.PreviousAspectRatio = this.AspectRatioView;
                    this.PreviousXStretching = this.XStretchingView;
                    this.PreviousYStretching = this.YStretchingView;
                    this.PreviousRotationXStretching = this.RotationXStretchingView;
                    this.PreviousRotationYStretching = this.RotationYStretchingView;
                    this.PreviousInitialBoundingRectangleWidth = this.InitialBoundingRectangleWidth;
                    this.PreviousInitialBoundingRectangleHeight = this.InitialBoundingRectangleHeight;
                    this._allowStretchingView = value;
                    this.Cascade(() =>
                    {
                        if (!value)
                        {
                            this.XStretchingView = 1;
                            this.YStretchingView = 1;
                            this.RotationXStretchingView = 1;
                            this.RotationYStretchingView = 1;
                            return;
                        }

                        // a stretched object does not keep its proportions; a new stretching starts from the object
                        // as it is now (an undo that restores a stretching keeps the one it restored)
                        this.AspectRatioView = false;
                        if (this.XStretchingView == 1 && this.YStretchingView == 1 && this.RotationXStretchingView == 1 && this.RotationYStretchingView == 1)
                        {
                            this.InitialBoundingRectangleWidth = this.BoundingRectangleWidthView;
                            this.InitialBoundingRectangleHeight = this.BoundingRectangleHeightView;
                            this.TempInitialBoundingRectangleWidth = this.BoundingRectangleWidthView;
                            this.TempInitialBoundingRectangleHeight = this.BoundingRectangleHeightView;
                        }
                    });
                    this.Notify("AllowStretchingView", "AllowStretchingView");
                }
            }
        }

        public double XStretchingView
        {
            get
            {
                return this._xStretchingView;
            }

            set
            {
                this.OnPreModify();
                this.PreviousXStretching = this._xStretchingView;
                this._xStretchingView = value;
                this.NotifyStretching("XStretchingView");
            }
        }

        public double YStretchingView
        {
            get
            {
                return this._yStretchingView;
            }

            set
            {
                this.OnPreModify();
                this.PreviousYStretching = this._yStretchingView;
                this._yStretchingView = value;
                this.NotifyStretching("YStretchingView");
            }
        }

        public double RotationXStretchingView
        {
            get
            {
                return this._rotationXStretchingView;
            }

            set
            {
                this.OnPreModify();
                this.PreviousRotationXStretching = this._rotationXStretchingView;
                this._rotationXStretchingView = value;
                this.NotifyStretching("RotationXStretchingView");
            }
        }

        public double RotationYStretchingView
        {
            get
            {
                return this._rotationYStretchingView;
            }

            set
            {
                this.OnPreModify();
                this.PreviousRotationYStretching = this._rotationYStretchingView;
                this._rotationYStretchingView = value;
                this.NotifyStretching("RotationYStretchingView");
            }
        }

        /// <summary>
        /// Gets or sets if the stretching is being changed to follow a new form, not by the user
        /// </summary>
        public bool ChangingFormStretching { get; set; }

        public bool AllowSizeInUnits
        {
            get
            {
                return this._allowSizeInUnits;
            }

            set
            {
                this._allowSizeInUnits = value;
                this.OnPropertyChanged("AllowSizeInUnits");
            }
        }

        /// <summary>
        /// Gets or sets if the width is shown as a percentage of the page
        /// </summary>
        public bool WidthPercentageCheckView
        {
            get
            {
                return this._widthPercentageCheckView;
            }

            set
            {
                this._widthPercentageCheckView = value;
                this.OnPropertyChanged("WidthPercentageCheckView");
            }
        }

        /// <summary>
        /// Gets or sets if the height is shown as a percentage of the page
        /// </summary>
        public bool HeightPercentageCheckView
        {
            get
            {
                return this._heightPercentageCheckView;
            }

            set
            {
                this._heightPercentageCheckView = value;
                this.OnPropertyChanged("HeightPercentageCheckView");
            }
        }

        #endregion

        #region Measurement unit and anchors

        /// <summary>
        /// Gets or sets the unit of the anchors and sizes; the anchor values are converted to it
        /// </summary>
        public ComboData UnitView
        {
            get
            {
                return this._unitView;
            }

            set
            {
                if (value != null && value.Index != this._unitView.Index)
                {
                    this.OnPreModify();
                    MeasurementUnit oldUnit = (MeasurementUnit)this._unitView.Index;
                    MeasurementUnit newUnit = (MeasurementUnit)value.Index;
                    this.PreviousUnit = this._unitView;
                    this._unitView = value;
                    this.Cascade(() =>
                    {
                        if (!this.LeftAnchorPercentView)
                        {
                            this.LeftAnchorValueView = Convertors.ConvertValueInUnit(oldUnit, newUnit, this.LeftAnchorValueView);
                        }

                        if (!this.RightAnchorPercentView)
                        {
                            this.RightAnchorValueView = Convertors.ConvertValueInUnit(oldUnit, newUnit, this.RightAnchorValueView);
                        }

                        if (!this.TopAnchorPercentView)
                        {
                            this.TopAnchorValueView = Convertors.ConvertValueInUnit(oldUnit, newUnit, this.TopAnchorValueView);
                        }

                        if (!this.BottomAnchorPercentView)
                        {
                            this.BottomAnchorValueView = Convertors.ConvertValueInUnit(oldUnit, newUnit, this.BottomAnchorValueView);
                        }

                        if (!this.VerticalAnchorPercentView)
                        {
                            this.VerticalAnchorValueView = Convertors.ConvertValueInUnit(oldUnit, newUnit, this.VerticalAnchorValueView);
                        }

                        if (!this.HorizontalAnchorPercentView)
                        {
                            this.HorizontalAnchorValueView = Convertors.ConvertValueInUnit(oldUnit, newUnit, this.HorizontalAnchorValueView);
                        }
                    });
                    this.Notify("UnitView", "UnitView");
                }
            }
        }

        public ComboData PreviousUnit { get; set; }

        public bool LeftAnchorCheckView
        {
            get
            {
                return this._leftAnchorCheckView;
            }

            set
            {
                if (this._leftAnchorCheckView != value)
                {
                    this.OnPreModify();
                    this._leftAnchorCheckView = value;
                    this.Notify("LeftAnchorCheckView", "LeftAnchorCheckView");
                }
            }
        }

        public bool RightAnchorCheckView
        {
            get
            {
                return this._rightAnchorCheckView;
            }

            set
            {
                if (this._rightAnchorCheckView != value)
                {
                    this.OnPreModify();
                    this._rightAnchorCheckView = value;
                    this.Notify("RightAnchorCheckView", "RightAnchorCheckView");
                }
            }
        }

        public bool TopAnchorCheckView
        {
            get
            {
                return this._topAnchorCheckView;
            }

            set
            {
                if (this._topAnchorCheckView != value)
                {
                    this.OnPreModify();
                    this._topAnchorCheckView = value;
                    this.Notify("TopAnchorCheckView", "TopAnchorCheckView");
                }
            }
        }

        public bool BottomAnchorCheckView
        {
            get
            {
                return this._bottomAnchorCheckView;
            }

            set
            {
                if (this._bottomAnchorCheckView != value)
                {
                    this.OnPreModify();
                    this._bottomAnchorCheckView = value;
                    this.Notify("BottomAnchorCheckView", "BottomAnchorCheckView");
                }
            }
        }

        public bool VerticalAnchorCheckView
        {
            get
            {
                return this._verticalAnchorCheckView;
            }

            set
            {
                if (this._verticalAnchorCheckView != value)
                {
                    this.OnPreModify();
                    this._verticalAnchorCheckView = value;
                    this.Notify("VerticalAnchorCheckView", "VerticalAnchorCheckView");
                }
            }
        }

        public bool HorizontalAnchorCheckView
        {
            get
            {
                return this._horizontalAnchorCheckView;
            }

            set
            {
                if (this._horizontalAnchorCheckView != value)
                {
                    this.OnPreModify();
                    this._horizontalAnchorCheckView = value;
                    this.Notify("HorizontalAnchorCheckView", "HorizontalAnchorCheckView");
                }
            }
        }

        /// <summary>
        /// Gets or sets if the left anchor is a percentage of the form; its value is converted to it
        /// </summary>
        public bool LeftAnchorPercentView
        {
            get
            {
                return this._leftAnchorPercentView;
            }

            set
            {
                if (this._leftAnchorPercentView != value)
                {
                    this.OnPreModify();
                    this._leftAnchorPercentView = value;
                    this.Cascade(() => this.LeftAnchorValueView = this.ConvertAnchorValue(this.LeftAnchorValueView, value, this.FormWidthView));
                    this.Notify("LeftAnchorPercentView", "LeftAnchorPercentView");
                }
            }
        }

        public bool RightAnchorPercentView
        {
            get
            {
                return this._rightAnchorPercentView;
            }

            set
            {
                if (this._rightAnchorPercentView != value)
                {
                    this.OnPreModify();
                    this._rightAnchorPercentView = value;
                    this.Cascade(() => this.RightAnchorValueView = this.ConvertAnchorValue(this.RightAnchorValueView, value, this.FormWidthView));
                    this.Notify("RightAnchorPercentView", "RightAnchorPercentView");
                }
            }
        }

        public bool TopAnchorPercentView
        {
            get
            {
                return this._topAnchorPercentView;
            }

            set
            {
                if (this._topAnchorPercentView != value)
                {
                    this.OnPreModify();
                    this._topAnchorPercentView = value;
                    this.Cascade(() => this.TopAnchorValueView = this.ConvertAnchorValue(this.TopAnchorValueView, value, this.FormHeightView));
                    this.Notify("TopAnchorPercentView", "TopAnchorPercentView");
                }
            }
        }

        public bool BottomAnchorPercentView
        {
            get
            {
                return this._bottomAnchorPercentView;
            }

            set
            {
                if (this._bottomAnchorPercentView != value)
                {
                    this.OnPreModify();
                    this._bottomAnchorPercentView = value;
                    this.Cascade(() => this.BottomAnchorValueView = this.ConvertAnchorValue(this.BottomAnchorValueView, value, this.FormHeightView));
                    this.Notify("BottomAnchorPercentView", "BottomAnchorPercentView");
                }
            }
        }

        public bool VerticalAnchorPercentView
        {
            get
            {
                return this._verticalAnchorPercentView;
            }

            set
            {
                if (this._verticalAnchorPercentView != value)
                {
                    this.OnPreModify();
                    this._verticalAnchorPercentView = value;
                    this.Cascade(() => this.VerticalAnchorValueView = this.ConvertAnchorValue(this.VerticalAnchorValueView, value, this.FormHeightView));
                    this.Notify("VerticalAnchorPercentView", "VerticalAnchorPercentView");
                }
            }
        }

        public bool HorizontalAnchorPercentView
        {
            get
            {
                return this._horizontalAnchorPercentView;
            }

            set
            {
                if (this._horizontalAnchorPercentView != value)
                {
                    this.OnPreModify();
                    this._horizontalAnchorPercentView = value;
                    this.Cascade(() => this.HorizontalAnchorValueView = this.ConvertAnchorValue(this.HorizontalAnchorValueView, value, this.FormWidthView));
                    this.Notify("HorizontalAnchorPercentView", "HorizontalAnchorPercentView");
                }
            }
        }

        /// <summary>
        /// Gets or sets the distance from the left of the form, in the unit or as a percentage
        /// </summary>
        public double LeftAnchorValueView
        {
            get
            {
                return this._leftAnchorValueView;
            }

            set
            {
                this.OnPreModify();
                this.PreviousLeftAnchorValue = this._leftAnchorValueView;
                this._leftAnchorValueView = value;
                this.Notify("LeftAnchorValueView", "LeftAnchorValueView");
            }
        }

        public double RightAnchorValueView
        {
            get
            {
                return this._rightAnchorValueView;
            }

            set
            {
                this.OnPreModify();
                this.PreviousRightAnchorValue = this._rightAnchorValueView;
                this._rightAnchorValueView = value;
                this.Notify("RightAnchorValueView", "RightAnchorValueView");
            }
        }

        public double TopAnchorValueView
        {
            get
            {
                return this._topAnchorValueView;
            }

            set
            {
                this.OnPreModify();
                this.PreviousTopAnchorValue = this._topAnchorValueView;
                this._topAnchorValueView = value;
                this.Notify("TopAnchorValueView", "TopAnchorValueView");
            }
        }

        public double BottomAnchorValueView
        {
            get
            {
                return this._bottomAnchorValueView;
            }

            set
            {
                this.OnPreModify();
                this.PreviousBottomAnchorValue = this._bottomAnchorValueView;
                this._bottomAnchorValueView = value;
                this.Notify("BottomAnchorValueView", "BottomAnchorValueView");
            }
        }

        /// <summary>
        /// Gets or sets the distance of the object's center above the middle of the form
        /// </summary>
        public double VerticalAnchorValueView
        {
            get
            {
                return this._verticalAnchorValueView;
            }

            set
            {
                this.OnPreModify();
                this.PreviousVerticalAnchorValue = this._verticalAnchorValueView;
                this._verticalAnchorValueView = value;
                this.Notify("VerticalAnchorValueView", "VerticalAnchorValueView");
            }
        }

        /// <summary>
        /// Gets or sets the distance of the object's center right of the middle of the form
        /// </summary>
        public double HorizontalAnchorValueView
        {
            get
            {
                return this._horizontalAnchorValueView;
            }

            set
            {
                this.OnPreModify();
                this.PreviousHorizontalAnchorValue = this._horizontalAnchorValueView;
                this._horizontalAnchorValueView = value;
                this.Notify("HorizontalAnchorValueView", "HorizontalAnchorValueView");
            }
        }

        #endregion

        #region Border and pages

        public bool UseBorderView
        {
            get
            {
                return this._useBorderView;
            }

            set
            {
                if (this._useBorderView != value)
                {
                    this.OnPreModify();
                    this._useBorderView = value;
                    this.Notify("UseBorderView", "UseBorderView");
                }
            }
        }

        public ComboData BorderPositionView
        {
            get
            {
                return this._borderPositionView;
            }

            set
            {
                if (value != null && value.Index != this._borderPositionView.Index)
                {
                    this.OnPreModify();
                    this._borderPositionView = value;
                    this.Notify("BorderPositionView", "BorderPositionView");
                }
            }
        }

        /// <summary>
        /// Gets or sets which pages of the document show the object
        /// </summary>
        public PagesType PagesView
        {
            get
            {
                return this._pagesView;
            }

            set
            {
                if (this._pagesView != value)
                {
                    this.OnPreModify();
                    this._pagesView = value;
                    this.Notify("PagesView", "PagesDistribution");
                }
            }
        }

        /// <summary>
        /// Gets or sets the pages ranges (as "1,3-5") when the pages are chosen by ranges
        /// </summary>
        public string RangePagesView
        {
            get
            {
                return this._rangePagesView;
            }

            set
            {
                if (this._rangePagesView != value)
                {
                    this.OnPreModify();
                    this._rangePagesView = value;
                    this.Notify("RangePagesView", "PagesDistribution");
                }
            }
        }

        public ComboData SelectedShowOnFormView
        {
            get
            {
                return this._selectedShowOnFormView;
            }

            set
            {
                if (value != null && value.Index != this._selectedShowOnFormView.Index)
                {
                    this.OnPreModify();
                    this._selectedShowOnFormView = value;
                    this.Notify("SelectedShowOnFormView", "PagesDistribution");
                }
            }
        }

        public ComboData SelectedShowOnOrientationView
        {
            get
            {
                return this._selectedShowOnOrientationView;
            }

            set
            {
                if (value != null && value.Index != this._selectedShowOnOrientationView.Index)
                {
                    this.OnPreModify();
                    this._selectedShowOnOrientationView = value;
                    this.Notify("SelectedShowOnOrientationView", "PagesDistribution");
                }
            }
        }

        public ComboData SelectedShowOnPageView
        {
            get
            {
                return this._selectedShowOnPageView;
            }

            set
            {
                if (value != null && value.Index != this._selectedShowOnPageView.Index)
                {
                    this.OnPreModify();
                    this._selectedShowOnPageView = value;
                    this.Notify("SelectedShowOnPageView", "PagesDistribution");
                }
            }
        }

        /// <summary>
        /// Gets or sets if the object may be shown on more than one page (a signature is on one page)
        /// </summary>
        public bool HasMultiplePages
        {
            get
            {
                return this._hasMultiplePages;
            }

            set
            {
                this._hasMultiplePages = value;
                this.OnPropertyChanged("HasMultiplePages");
            }
        }

        #endregion

        #region Object, name and z order

        /// <summary>
        /// Gets or sets the name of the layout preset, shown in the objects list
        /// </summary>
        public string PresetNameView
        {
            get
            {
                return this.CurrentPreset == null ? null : this.CurrentPreset.Metadata.Name;
            }

            set
            {
                this.PreviousPresetName = this.PresetNameView;
                if (this.CurrentPreset != null)
                {
                    this.CurrentPreset.Metadata.Name = value;
                }

                this.OnPropertyChanged("PresetNameView");
            }
        }

        /// <summary>
        /// Gets the vendor name when the layout is the vendor's predefined one, else an empty string
        /// </summary>
        public string PredefinedSelectedValue
        {
            get
            {
                return this.CurrentPreset == null || this.CurrentPreset.Creator == PresetCreator.User ? string.Empty : this.CurrentPreset.VendorName;
            }
        }

        /// <summary>
        /// Gets or sets the z index of the object, kept in its layout preset
        /// </summary>
        public int ZIndexView
        {
            get
            {
                return this._zIndexView;
            }

            set
            {
                this._zIndexView = value;
                if (this.CurrentPreset is LayoutsPreset)
                {
                    (this.CurrentPreset as LayoutsPreset).ZIndex = value;
                }

                this.OnPropertyChanged("ZIndexView");
            }
        }

        /// <summary>
        /// Gets or sets the orientation index of the form
        /// </summary>
        public int Orientation { get; set; }

        /// <summary>
        /// Gets or sets if the object is loaded and shown; from then on its changes are recorded for undo
        /// </summary>
        public bool LoadedEnded
        {
            get
            {
                return this._loadedEnded;
            }

            set
            {
                this._loadedEnded = value;
                this._finishedUpdate = value;
            }
        }

        /// <summary>
        /// Gets or sets if the size computed by the workspace for the form is valid
        /// </summary>
        public bool ToBeUpdated { get; set; }

        public bool OKToAddUndoRedoAspectRatioAction { get; set; }

        public bool OKToAddUndoRedoStretchingAction { get; set; }

        public TransformGroupData ObjectTransformGroupView
        {
            get
            {
                return this._objectTransformGroupView;
            }

            set
            {
                this._objectTransformGroupView = value;
                this.OnPropertyChanged("ObjectTransformGroupView");
            }
        }

        public TransformGroupData BorderTransformGroupView
        {
            get
            {
                return this._borderTransformGroupView;
            }

            set
            {
                this._borderTransformGroupView = value;
                this.OnPropertyChanged("BorderTransformGroupView");
            }
        }

        public TransformGroupData VisualTransformGroupView
        {
            get
            {
                return this._visualTransformGroupView;
            }

            set
            {
                this._visualTransformGroupView = value;
                this.OnPropertyChanged("VisualTransformGroupView");
            }
        }

        #endregion

        #region Page, form and bounding rectangle

        /// <summary>
        /// Gets or sets the width of the rectangle around the rotated object, in device independent pixels
        /// </summary>
        public double BoundingRectangleWidthView
        {
            get
            {
                return this._boundingRectangleWidthView;
            }

            set
            {
                this._boundingRectangleWidthView = value;
                this.OnPropertyChanged("BoundingRectangleWidthView");
            }
        }

        public double BoundingRectangleHeightView
        {
            get
            {
                return this._boundingRectangleHeightView;
            }

            set
            {
                this._boundingRectangleHeightView = value;
                this.OnPropertyChanged("BoundingRectangleHeightView");
            }
        }

        /// <summary>
        /// Gets or sets the form width, in thousandths of a millimeter
        /// </summary>
        public double FormWidthView
        {
            get
            {
                return this._formWidthView;
            }

            set
            {
                this.OnPreModify();
                this._formWidthView = value;
                this.OnPropertyChanged("FormWidthView");
            }
        }

        public double FormHeightView
        {
            get
            {
                return this._formHeightView;
            }

            set
            {
                this.OnPreModify();
                this._formHeightView = value;
                this.OnPropertyChanged("FormHeightView");
            }
        }

        /// <summary>
        /// Gets or sets the page width, in device independent pixels
        /// </summary>
        public double PageWidthView
        {
            get
            {
                return this._pageWidthView;
            }

            set
            {
                this._pageWidthView = value;
                this.OnPropertyChanged("PageWidthView");
            }
        }

        public double PageHeightView
        {
            get
            {
                return this._pageHeightView;
            }

            set
            {
                this._pageHeightView = value;
                this.OnPropertyChanged("PageHeightView");
            }
        }

        /// <summary>
        /// Gets or sets the width of the object's own preview, as a fraction of the form width
        /// </summary>
        public double OriginalWidthView
        {
            get
            {
                return this._originalWidthView;
            }

            set
            {
                this._originalWidthView = value;
                this.OnPropertyChanged("OriginalWidthView");
            }
        }

        public double OriginalHeightView
        {
            get
            {
                return this._originalHeightView;
            }

            set
            {
                this._originalHeightView = value;
                this.OnPropertyChanged("OriginalHeightView");
            }
        }

        /// <summary>
        /// Gets or sets the form width before the last change of form
        /// </summary>
        public double InitialFormWidthView
        {
            get
            {
                return this._initialFormWidthView;
            }

            set
            {
                this._initialFormWidthView = value;
                this.OnPropertyChanged("InitialFormWidthView");
            }
        }

        public double InitialFormHeightView
        {
            get
            {
                return this._initialFormHeightView;
            }

            set
            {
                this._initialFormHeightView = value;
                this.OnPropertyChanged("InitialFormHeightView");
            }
        }

        /// <summary>
        /// Gets or sets the bounding rectangle width the stretching starts from
        /// </summary>
        public double InitialBoundingRectangleWidth
        {
            get
            {
                return this._initialBoundingRectangleWidth;
            }

            set
            {
                this._initialBoundingRectangleWidth = value;
                this.OnPropertyChanged("InitialBoundingRectangleWidth");
            }
        }

        public double InitialBoundingRectangleHeight
        {
            get
            {
                return this._initialBoundingRectangleHeight;
            }

            set
            {
                this._initialBoundingRectangleHeight = value;
                this.OnPropertyChanged("InitialBoundingRectangleHeight");
            }
        }

        public double TempInitialBoundingRectangleWidth { get; set; }

        public double TempInitialBoundingRectangleHeight { get; set; }

        #endregion

        #region Previous values, read for undo

        public string PreviousPresetName { get; set; }

        public double PreviousWidth { get; set; }

        public double PreviousHeight { get; set; }

        public double PreviousAngle { get; set; }

        public double PreviousObjectWidth { get; set; }

        public double PreviousObjectHeight { get; set; }

        public double PreviousLeftAnchorValue { get; set; }

        public double PreviousRightAnchorValue { get; set; }

        public double PreviousTopAnchorValue { get; set; }

        public double PreviousBottomAnchorValue { get; set; }

        public double PreviousVerticalAnchorValue { get; set; }

        public double PreviousHorizontalAnchorValue { get; set; }

        public bool PreviousAspectRatio { get; set; }

        public double PreviousXStretching { get; set; }

        public double PreviousYStretching { get; set; }

        public double PreviousRotationXStretching { get; set; }

        public double PreviousRotationYStretching { get; set; }

        public double PreviousResizeXStretching { get; set; }

        public double PreviousResizeYStretching { get; set; }

        public double PreviousInitialBoundingRectangleWidth { get; set; }

        public double PreviousInitialBoundingRectangleHeight { get; set; }

        #endregion

        /// <summary>
        /// Notifies the bindings and asks the workspace to redraw the object (and record the change) by info
        /// </summary>
        private void Notify(string propertyName, string info)
        {
            this.SavePlacement(this.CurrentPreset as LayoutsPreset);
            this.OnPropertyChanged(propertyName);
            this.OnRefresh(info);
        }

        /// <summary>
        /// Takes the placement kept in the layout preset into the fields, so nothing is redrawn or recorded; the form the
        /// object was last placed on is the form its stretching is for
        /// </summary>
        private void LoadPlacement(LayoutsPreset preset)
        {
            if (preset == null)
            {
                return;
            }

            this._widthView = preset.Width;
            this._heightView = preset.Height;
            this._rotationView = preset.Rotation;
            this._unitView = new ComboData { Index = (int)preset.Unit };
            this._leftAnchorCheckView = preset.LeftAnchorCheck;
            this._leftAnchorPercentView = preset.LeftAnchorPercent;
            this._leftAnchorValueView = preset.LeftAnchorValue;
            this._rightAnchorCheckView = preset.RightAnchorCheck;
            this._rightAnchorPercentView = preset.RightAnchorPercent;
            this._rightAnchorValueView = preset.RightAnchorValue;
            this._topAnchorCheckView = preset.TopAnchorCheck;
            this._topAnchorPercentView = preset.TopAnchorPercent;
            this._topAnchorValueView = preset.TopAnchorValue;
            this._bottomAnchorCheckView = preset.BottomAnchorCheck;
            this._bottomAnchorPercentView = preset.BottomAnchorPercent;
            this._bottomAnchorValueView = preset.BottomAnchorValue;
            this._verticalAnchorCheckView = preset.VerticalAnchorCheck;
            this._verticalAnchorPercentView = preset.VerticalAnchorPercent;
            this._verticalAnchorValueView = preset.VerticalAnchorValue;
            this._horizontalAnchorCheckView = preset.HorizontalAnchorCheck;
            this._horizontalAnchorPercentView = preset.HorizontalAnchorPercent;
            this._horizontalAnchorValueView = preset.HorizontalAnchorValue;
            this._aspectRatioView = preset.AspectRatio;
            this._allowStretchingView = preset.AllowStretching;
            this._xStretchingView = preset.XStretching;
            this._yStretchingView = preset.YStretching;
            this._rotationXStretchingView = preset.RotationXStretching;
            this._rotationYStretchingView = preset.RotationYStretching;
            this._initialFormWidthView = preset.FormWidth;
            this._initialFormHeightView = preset.FormHeight;
            this._useBorderView = preset.UseBorder;
            this._borderPositionView = new ComboData { Index = preset.BorderPosition };
            this._pagesView = preset.Pages;
            this._rangePagesView = preset.RangePages;
            this._selectedShowOnFormView = new ComboData { Index = preset.SelectedShowOnForm };
            this._selectedShowOnOrientationView = new ComboData { Index = preset.SelectedShowOnOrientation };
            this._selectedShowOnPageView = new ComboData { Index = preset.SelectedShowOnPage };
        }

        /// <summary>
        /// Keeps the placement in the layout preset, after each change
        /// </summary>
        private void SavePlacement(LayoutsPreset preset)
        {
            if (preset == null)
            {
                return;
            }

            preset.Width = this._widthView;
            preset.Height = this._heightView;
            preset.Rotation = this._rotationView;
            preset.Unit = (MeasurementUnit)this._unitView.Index;
            preset.LeftAnchorCheck = this._leftAnchorCheckView;
            preset.LeftAnchorPercent = this._leftAnchorPercentView;
            preset.LeftAnchorValue = this._leftAnchorValueView;
            preset.RightAnchorCheck = this._rightAnchorCheckView;
            preset.RightAnchorPercent = this._rightAnchorPercentView;
            preset.RightAnchorValue = this._rightAnchorValueView;
            preset.TopAnchorCheck = this._topAnchorCheckView;
            preset.TopAnchorPercent = this._topAnchorPercentView;
            preset.TopAnchorValue = this._topAnchorValueView;
            preset.BottomAnchorCheck = this._bottomAnchorCheckView;
            preset.BottomAnchorPercent = this._bottomAnchorPercentView;
            preset.BottomAnchorValue = this._bottomAnchorValueView;
            preset.VerticalAnchorCheck = this._verticalAnchorCheckView;
            preset.VerticalAnchorPercent = this._verticalAnchorPercentView;
            preset.VerticalAnchorValue = this._verticalAnchorValueView;
            preset.HorizontalAnchorCheck = this._horizontalAnchorCheckView;
            preset.HorizontalAnchorPercent = this._horizontalAnchorPercentView;
            preset.HorizontalAnchorValue = this._horizontalAnchorValueView;
            preset.AspectRatio = this._aspectRatioView;
            preset.AllowStretching = this._allowStretchingView;
            preset.XStretching = this._xStretchingView;
            preset.YStretching = this._yStretchingView;
            preset.RotationXStretching = this._rotationXStretchingView;
            preset.RotationYStretching = this._rotationYStretchingView;
            preset.UseBorder = this._useBorderView;
            preset.BorderPosition = this._borderPositionView.Index;
            preset.Pages = this._pagesView;
            preset.RangePages = this._rangePagesView;
            preset.SelectedShowOnForm = this._selectedShowOnFormView.Index;
            preset.SelectedShowOnOrientation = this._selectedShowOnOrientationView.Index;
            preset.SelectedShowOnPage = this._selectedShowOnPageView.Index;
        }

        /// <summary>
        /// A stretching set by the user is recorded as a resize; one that follows a new form only redraws
        /// </summary>
        private void NotifyStretching(string propertyName)
        {
            this.Notify(propertyName, this.ChangingFormStretching ? propertyName : "AddResizeAction");
        }

        /// <summary>
        /// Makes the changes that follow from another one, without recording them as actions of their own
        /// </summary>
        private void Cascade(System.Action change)
        {
            bool modifyInWorkspace = this._modifyInWorkspace;
            this._modifyInWorkspace = true;
            change();
            this._modifyInWorkspace = modifyInWorkspace;
        }

        /// <summary>
        /// Resizes a stretched object by its stretching, keeping the values before for undo
        /// </summary>
        private void Stretch(double xStretching, double yStretching)
        {
            this.PreviousResizeXStretching = this.XStretchingView;
            this.PreviousResizeYStretching = this.YStretchingView;
            this.PreviousRotationXStretching = this.RotationXStretchingView;
            this.PreviousRotationYStretching = this.RotationYStretchingView;
            this.Cascade(() =>
            {
                this.XStretchingView = xStretching;
                this.YStretchingView = yStretching;
            });
        }

        /// <summary>
        /// Converts an anchor value between the unit and a percentage of the form
        /// </summary>
        private double ConvertAnchorValue(double value, bool toPercent, double formSize)
        {
            MeasurementUnit unit = (MeasurementUnit)this.UnitView.Index;
            if (formSize <= 0)
            {
                return value;
            }

            if (toPercent)
            {
                return 100 * Convertors.GetAnchorValue(false, value, formSize, unit);
            }

            return Convertors.ConvertValueInUnit(MeasurementUnit.Millimeter, unit, Convertors.GetAnchorValue(true, value, formSize, unit) * formSize / 1000);
        }
    }
}
