/*
 * Hosts the editable page: each added object gets a preview grid, an optional border rectangle and
 * a LayoutComponent, tied together in PreviewData entries that the Get methods scan in order.
 * Handlers on the control pan and zoom PageWithMargins through a scale-then-translate
 * TransformGroup, while handlers on each grid drive translate, rotate and scale through the static
 * _state and keep the overlays and the marching outline on the selection. Form changes convert
 * sizes in thousandths of a millimetre to DIPs and rescale each component's fractional size.
 * Redraw turns component notifications into undo entries through AddAction; _layoutEditor must be
 * assigned before most members run.
 */
namespace LayoutEditor
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.ComponentModel;
  using System.Linq;
  using System.Runtime.CompilerServices;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using System.Windows.Data;
  using System.Windows.Input;
  using System.Windows.Media;
  using System.Windows.Media.Animation;
  using System.Windows.Shapes;
  using System.Windows.Threading;
  using NovaPDFComponent;
  using NovaPDFComponent.BordersComponentNamespace;
  using NovaPDFComponent.ContentComponentNamespace;
  using NovaPDFComponent.ImageWatermarksComponentNamespace;
  using NovaPDFComponent.LayoutComponentNamespace;
  using NovaPDFComponent.OverlaysComponentNamespace;
  using NovaPDFComponent.SignaturesComponentNamespace;
  using NovaPDFComponent.TextWatermarksComponentNamespace;
  using NovaPDFUtils.NovaCustomControls;
  using NovaPDFUtils.NovaUtil;
  using WAFramework;

  public partial class Workspace : UserControl, INotifyPropertyChanged
  {
    /// <summary>
    /// Static, so every Workspace shares it. None means no drag is in progress. The mouse-down
    /// handlers and CheckMouseClickLocation set Translate, Rotate or Scale, SelectedObjectMouseMove
    /// acts on it, and the mouse-up handler sets it back to None. Several Redraw branches record an
    /// undo entry only while it is None, so the many property changes made during one drag do not
    /// each become an entry.
    /// </summary>
    public static ObjectTransformState _state = ObjectTransformState.None;
    /// <summary>
    /// Static mode shared by all instances. Pan, or Transform while Space is held, moves the page.
    /// Select lets a click on a preview grid change the selection. Transform lets the selected
    /// object be moved, rotated and scaled, and is the only mode in which undo actions for those
    /// drags are created.
    /// </summary>
    public static OperationMode _operationMode = OperationMode.Transform;
    /// <summary>
    /// Grid of the current selection, and the element that captures the mouse during object drags.
    /// AddNewObjectPreview and ReplaceObject also point it at the grid they just placed. SetBinding
    /// binds whatever it holds, and the outline timer stops itself once it is null.
    /// </summary>
    private GridContainer _selectedObject;
    /// <summary>
    /// Owning editor control. The constructor leaves it unset, yet the wheel handler, zoom fitting,
    /// form changes, selection and undo bookkeeping all dereference it, so it has to be assigned
    /// right after construction.
    /// </summary>
    public LayoutEditorControl _layoutEditor;
    public LayoutComponent _selectedComponent;
    /// <summary>
    /// Last mouse position in Page coordinates during a drag. double.MinValue marks that no drag
    /// has started, and the mouse-up handler restores that marker. Each mouse move overwrites it
    /// with the new position, so increments are measured step by step.
    /// </summary>
    public double _mouseOldPositionX = double.MinValue;
    public double _mouseOldPositionY = double.MinValue;
    /// <summary>
    /// Black dashed outline around the selection. It is static, so all instances share one
    /// rectangle. DrawRectangle creates it on first use, registers its name and starts the dash
    /// timer; later calls only resize it, re-add it and move it.
    /// </summary>
    public static Rectangle _boundingRectangle;
    /// <summary>
    /// White companion of the black outline. It is drawn at the same place with dash patterns that
    /// fill the black pattern's gaps, so the combined outline alternates black and white along its
    /// length.
    /// </summary>
    private Rectangle _boundingWhiteRectangle;
    /// <summary>
    /// Scale handle grabbed by the current scale drag. Its Name tells Utils.Scale and ScaleAction
    /// which handle is dragged, and its Cursor is shown while dragging.
    /// </summary>
    public Ellipse _scaleEllipse;
    /// <summary>
    /// Overlay controls created once in the constructor and added to Page by AddVisualControls. The
    /// scale and rotate overlays are resized with the zoom so their handles keep a steady on-screen
    /// size.
    /// </summary>
    public ScaleVisualControl _scaleVisualControl;
    public RotateVisualControl _rotateVisualControl;
    public TranslateVisualControl _translateVisualControl;
    /// <summary>
    /// Parameters of the running aspect-ratio animation: start and target size fraction, tick
    /// period, step count and which side changes. Redraw fills it when aspect ratio is switched on,
    /// and AspectRatioAnimationTimer_Tick reads it on every tick.
    /// </summary>
    private AnimationData _animation;
    /// <summary>
    /// Ticks the aspect-ratio animation. Redraw sets the interval from the animation period before
    /// starting it, and the tick handler stops it once the target size is reached.
    /// </summary>
    private DispatcherTimer _timer;
    /// <summary>
    /// Ticks every 350 ms to shift the dash patterns of the two outline rectangles. It is created
    /// together with the black rectangle in DrawRectangle, so it stays null until the first
    /// selection is drawn.
    /// </summary>
    private DispatcherTimer _rectTimer;
    /// <summary>
    /// Zoom and pan of PageWithMargins. The group applies the scale first and the translation
    /// second, so a pan offset is measured in unscaled workspace units and does not grow with the
    /// zoom.
    /// </summary>
    private ScaleTransform _pageZoom;
    private TranslateTransform _pagePan;
    private TransformGroup _pageTransforms;
    public bool zooming;
    /// <summary>
    /// Pan bookkeeping: the page's translation and the mouse position, in workspace coordinates, at
    /// the moment the pan started. Each move adds the mouse travel since then to the stored
    /// translation.
    /// </summary>
    private Point _pageOriginPoint;
    private Point _pageStartingPoint;
    /// <summary>
    /// Mouse position of the current move event in Page coordinates. It is kept in fields so it can
    /// be compared with the previous position when translating or scaling.
    /// </summary>
    public double _mouseNewPositionX;
    public double _mouseNewPositionY;
    /// <summary>
    /// Form size without margins, in thousandths of a millimetre: every conversion divides it by
    /// 1000 before MillimetersToDIP, so 297000 becomes 297 mm. Static, so all instances share it.
    /// Direct writes to these fields, as in SetNewForm, raise no property change, unlike the
    /// FormWidth and FormHeight setters.
    /// </summary>
    public static double _formHeight = 297000;
    public static double _formWidth = 210000;
    /// <summary>
    /// Phase 0 to 3 of the marching outline. BoundingRectangleTimer_Tick moves it one step per tick
    /// and wraps from 3 back to 0.
    /// </summary>
    private int _boundingRectangleAnimationFlag;
    /// <summary>
    /// Four phases of one dash pattern with a 16-unit period. The second, third and fourth start
    /// 12, 8 and 4 units into the first, so stepping through them in order moves the dashes 4 units
    /// per tick. The third is the exact inverse of the first, and the fourth of the second, which
    /// lets the white rectangle fill the black one's gaps.
    /// </summary>
    private DoubleCollection _boundingRectangleFirstDashArray;
    private DoubleCollection _boundingRectangleSecondDashArray;
    private DoubleCollection _boundingRectangleThirdDashArray;
    private DoubleCollection _boundingRectangleFourthDashArray;
    /// <summary>
    /// Pattern for borders with the Interrupted style: dash 2, gap 4, in multiples of the stroke
    /// thickness as WPF dash arrays are. One collection is shared by all such borders.
    /// </summary>
    private DoubleCollection _borderDashArray;
    /// <summary>
    /// Snapshots taken by SelectObject and moved forward by Redraw. They hold the border use,
    /// border position and page selection the selected component had before its latest change.
    /// Redraw uses them as the before values of ChangeBorderAction, ChangeBorderPositionAction and
    /// ChangePagesAction.
    /// </summary>
    public bool SelectedComponentPreviousUseBorder;
    private ComboData _selectedComponentPreviousBorderPosition;
    private PagesType _selectedComponentPreviousPageSelection;
    private string _selectedComponentPreviousPagesRanges;
    private ComboData _selectedComponentPreviousComboData;
    /// <summary>
    /// ConvertorParameter reused by SaveTransformsInComponents. It is created on the first call and
    /// refilled on later ones, so one instance serves every component.
    /// </summary>
    private ConvertorParameter _saveTransformInComponentParameter;
    /// <summary>
    /// Anchor types of the workspace view. They are bound into every transform MultiBinding and
    /// passed to Utils.GetObjectPosition; the setters raise PropertyChanged so those bindings
    /// re-evaluate.
    /// </summary>
    private HorizontalAnchorType _horizontalAnchorTypeView;
    private VerticalAnchorType _verticalAnchorTypeView;
    /// <summary>
    /// Page size in DIPs before the last SwitchPageFormDimensions. ModifySize's free-aspect branch
    /// measures the old object size against it. Zero in both means unknown, and ModifySize then
    /// takes a component's own page size. SetNewForm resets both to zero when it does not rescale
    /// objects.
    /// </summary>
    private double oldPageWidth;
    private double oldPageHeight;
    /// <summary>
    /// Side changed by the aspect-ratio animation: -1 none, 0 width, 1 height. Redraw sets it,
    /// copies it into the animation data and the undo entry, then sets it back to -1.
    /// </summary>
    private int _propertyToModify = -1;

    /// <summary>
    /// Largest distance in DIPs between a click and the centre of a scale handle, or of the rotate
    /// control, that CheckMouseClickLocation still treats as grabbing that control.
    /// </summary>
    public readonly double MAX_DISTANCE_TO_SCALE_CONTROL = 20;
    public readonly double MAX_DISTANCE_TO_ROTATE_CONTROL = 50;
    /// <summary>
    /// Base sizes handed to the overlays' SetVisualControlSize together with the inverse of the
    /// page zoom.
    /// </summary>
    public readonly double SCALE_VISUAL_CONTROL_SIZE = 10;
    public readonly double ROTATE_VISUAL_CONTROL_SIZE = 25;

    /// <summary>
    /// Builds the page transform group and hooks the control-level mouse handlers used for panning
    /// and zooming. It creates the three overlay controls once, hooks their handles and starts with
    /// an empty undo history. _layoutEditor is still unset when it returns.
    /// </summary>
    public Workspace()
    {
      // Each trace call builds StackFrame(true) twice to pass the source file name and line to the
      // logger. These calls change no editor state.
      ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "Workspace: start");
      this.InitializeComponent();
      ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "Workspace: after init components");
      this.PreviewData = new List<PreviewData>();
      this._pageTransforms = new TransformGroup();
      this._pageZoom = new ScaleTransform();
      this._pageTransforms.Children.Add(this._pageZoom);
      this._pagePan = new TranslateTransform();
      this._pageTransforms.Children.Add(this._pagePan);
      // The page renders through this group from now on. The zoom and pan methods find its
      // ScaleTransform and TranslateTransform children again by type.
      this.PageWithMargins.RenderTransform = this._pageTransforms;
      // Hooked on the whole control so wheel zoom and panning work over the empty area around the
      // page as well. Preview grids get their own handlers for object dragging.
      this.MouseWheel += this.PageMouseWheel;
      this.MouseLeftButtonDown += this.PageMouseLeftButtonDown;
      this.MouseLeftButtonUp += this.PageMouseLeftButtonUp;
      this.MouseMove += this.PageMouseMove;

      // The overlays are created once here and reused for every later selection.
      this._scaleVisualControl = new ScaleVisualControl();
      this._rotateVisualControl = new RotateVisualControl();
      this._translateVisualControl = new TranslateVisualControl();

      // Every child of the scale layer is cast to Ellipse, so the layer must hold only ellipse
      // handles; a click on any of them starts a scale drag.
      foreach (object child in this._scaleVisualControl.ScaleControlLayer.Children)
      {
        ((Ellipse)child).MouseLeftButtonDown += this.OnScaleControlsMouseLeftButtonDown;
      }

      this._rotateVisualControl.MouseLeftButtonDown += this.OnRotateControlsMouseLeftButtonDown;
      this._translateVisualControl.TranslateControls.MouseLeftButtonDown += this.OnTranslateControlsMouseLeftButtonDown;
      // _selectedComponent is still null at this point. SetNonStretchingBinding later gives the
      // scale overlay the component's context.
      this._rotateVisualControl.DataContext = this._selectedComponent;
      this._scaleVisualControl.DataContext = this._selectedComponent;

      // Created without an interval; Redraw sets the interval when an aspect-ratio animation
      // starts.
      this._timer = new DispatcherTimer();
      this._timer.Tick += this.AspectRatioAnimationTimer_Tick;

      this._boundingRectangleFirstDashArray = new DoubleCollection { 8, 8 };
      this._boundingRectangleSecondDashArray = new DoubleCollection { 0, 4, 8, 4 };
      this._boundingRectangleThirdDashArray = new DoubleCollection { 0, 8, 8, 0 };
      this._boundingRectangleFourthDashArray = new DoubleCollection { 4, 8, 4, 0 };

      this._borderDashArray = new DoubleCollection { 2, 4 };

      // ActionIndex -1 means the history is empty. Afterwards it points at the most recent entry
      // in effect, and AddAction sets it to the last entry.
      this.ActionList = new List<Action>();
      this.ActionIndex = -1;
      this.zooming = false;
      ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "Workspace: end");
    }

    /// <summary>
    /// Margins around the form in thousandths of a millimetre, the same unit as the form size.
    /// SetNewForm and SetFormWithOrientation store it after positioning Page.
    /// </summary>
    public Thickness FormMargin { get; set; }

    /// <summary>
    /// Border width of the last border AddBorder built, in thousandths of a millimetre (AddBorder
    /// divides it by 1000 for the stroke). Every size and transform MultiBinding reads it from this
    /// workspace. As an auto-property it raises no PropertyChanged, so bindings see a new value
    /// only when another of their inputs changes.
    /// </summary>
    public double SelectedBorderWidth { get; set; }

    /// <summary>
    /// Gets or sets the action list.
    /// </summary>
    public List<Action> ActionList { get; set; }

    /// <summary>
    /// Gets or sets the action index.
    /// </summary>
    public int ActionIndex { get; set; }

    /// <summary>
    /// One entry per object on the page, linking its preview grid, its LayoutComponent and its
    /// border rectangle. All Get methods scan it in order and return the first match. ModifySize,
    /// SwitchPageFormDimensions and SetNewForm walk it in insertion order.
    /// </summary>
    public List<PreviewData> PreviewData { get; set; }

    /// <summary>
    /// Gets or sets the PageWidth.
    /// </summary>
    public double PageWidth
    {
      // Page size in DIPs, read from and written to the Page element itself, so it always matches
      // what is laid out.
      get
      {
        return this.Page.Width;
      }

      set
      {
        // Writing through to Page resizes the canvas at once; PropertyChanged lets bindings on
        // this workspace follow.
        this.Page.Width = value;
        this.OnPropertyChanged("PageWidth");
      }
    }

    /// <summary>
    /// Gets or sets the PageHeight.
    /// </summary>
    public double PageHeight
    {
      get
      {
        return this.Page.Height;
      }

      set
      {
        this.Page.Height = value;
        this.OnPropertyChanged("PageHeight");
      }
    }

    /// <summary>
    /// Gets or sets the FormWidth.
    /// </summary>
    public double FormWidth
    {
      get
      {
        // Returns the static form size, shared by all instances, in thousandths of a millimetre.
        return _formWidth;
      }

      set
      {
        // Only changes made through this setter notify bindings; the methods here that assign
        // _formWidth directly do not.
        _formWidth = value;
        this.OnPropertyChanged("FormWidth");
      }
    }

    /// <summary>
    /// Gets or sets the FormHeight.
    /// </summary>
    public double FormHeight
    {
      get
      {
        return _formHeight;
      }

      set
      {
        _formHeight = value;
        this.OnPropertyChanged("FormHeight");
      }
    }

      /// <summary>
      /// Gets or sets HorizontalAnchorType.
      /// </summary>
      public HorizontalAnchorType HorizontalAnchorTypeView
    {
      get
      {
        return this._horizontalAnchorTypeView;
      }

      set
      {
        // Notifying makes each transform MultiBinding that reads this property from the workspace
        // recompute its transform.
        this._horizontalAnchorTypeView = value;
        this.OnPropertyChanged("HorizontalAnchorTypeView");
      }
    }

      /// <summary>
      /// Gets or sets VerticalAnchorTypeView.
      /// </summary>
      public VerticalAnchorType VerticalAnchorTypeView
    {
      get
      {
        return this._verticalAnchorTypeView;
      }

      set
      {
        this._verticalAnchorTypeView = value;
        this.OnPropertyChanged("VerticalAnchorTypeView");
      }
    }

    /// <summary>
    /// The rectangle timer_ tick.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The e.
    /// </param>
    private void BoundingRectangleTimer_Tick(object sender, EventArgs e)
    {
      // Advances the marching outline one phase per tick. Black takes the first, second, third and
      // fourth patterns in turn, while white always takes the phase 8 units further on, so white
      // keeps filling the black gaps. Example: at flag 1 black uses the second array and white the
      // fourth, and the flag becomes 2.
      if (this._selectedObject != null)
      {
        switch (this._boundingRectangleAnimationFlag)
        {
          case 0:
            _boundingRectangle.StrokeDashArray = this._boundingRectangleFirstDashArray;
            this._boundingWhiteRectangle.StrokeDashArray = this._boundingRectangleThirdDashArray;
            this._boundingRectangleAnimationFlag = 1;
            break;
          case 1:
            _boundingRectangle.StrokeDashArray = this._boundingRectangleSecondDashArray;
            this._boundingWhiteRectangle.StrokeDashArray = this._boundingRectangleFourthDashArray;
            this._boundingRectangleAnimationFlag = 2;
            break;
          case 2:
            _boundingRectangle.StrokeDashArray = this._boundingRectangleThirdDashArray;
            this._boundingWhiteRectangle.StrokeDashArray = this._boundingRectangleFirstDashArray;
            this._boundingRectangleAnimationFlag = 3;
            break;
          case 3:
            _boundingRectangle.StrokeDashArray = this._boundingRectangleFourthDashArray;
            this._boundingWhiteRectangle.StrokeDashArray = this._boundingRectangleSecondDashArray;
            this._boundingRectangleAnimationFlag = 0;
            break;
        }
      }
      else
      {
        // With nothing selected the timer stops itself; SelectObject starts it again.
        this._rectTimer.Stop();
      }
    }

    /// <summary>
    /// reset the page pan
    /// </summary>
    public void ResetPagePan()
    {
      this._pagePan = Transform.Identity as TranslateTransform;
      if (this.PageWithMargins.RenderTransform != null)
      {
        // Zeroes only the translation child of the page's group and leaves the zoom as it is, so
        // the page returns to its unpanned position at the current scale.
        var translatePage = (TranslateTransform)((TransformGroup)this.PageWithMargins.RenderTransform).Children.First(tr => tr is TranslateTransform);
        translatePage.X = 0;
        translatePage.Y = 0;
      }
    }

    /// <summary>
    /// The page_ mouse left button down.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The e.
    /// </param>
    private void PageMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // A pan starts in Pan mode, or in Transform mode while Space is held. Other clicks are left
      // to the preview grid handlers.
      if (_operationMode == OperationMode.Pan || (_operationMode == OperationMode.Transform && Keyboard.IsKeyDown(Key.Space)))
      {
        TranslateTransform translatePage = (TranslateTransform)((TransformGroup)this.PageWithMargins.RenderTransform).Children.First(tr => tr is TranslateTransform);
        // The start is stored in workspace coordinates, which the page transform does not affect.
        // Capturing the mouse keeps moves arriving even outside the control until the button goes
        // up.
        this._pageStartingPoint = e.GetPosition(this);
        this._pageOriginPoint = new Point(translatePage.X, translatePage.Y);
        this.CaptureMouse();
      }
    }

    /// <summary>
    /// The page_ mouse move.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The e.
    /// </param>
    private void PageMouseMove(object sender, MouseEventArgs e)
    {
      // IsMouseCaptured is true only when this control itself holds the capture, which the pan
      // mouse-down takes. Moves during object drags, captured by a grid, are not handled here.
      if (!this.IsMouseCaptured)
      {
        return;
      }

      if (_operationMode == OperationMode.Pan || (_operationMode == OperationMode.Transform && Keyboard.IsKeyDown(Key.Space)))
      {
        TranslateTransform translatePage = (TranslateTransform)((TransformGroup)this.PageWithMargins.RenderTransform).Children.First(tr => tr is TranslateTransform);
        // Translation is the stored origin plus the mouse travel since the start. Example: start
        // (100,100), mouse now (130,90), origin (5,5): v is (-30,10), so the page moves to
        // (35,-5).
        Vector v = this._pageStartingPoint - e.GetPosition(this);
        translatePage.X = this._pageOriginPoint.X - v.X;
        translatePage.Y = this._pageOriginPoint.Y - v.Y;
      }
    }

    /// <summary>
    /// The page_ mouse left button up.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The e.
    /// </param>
    private void PageMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      // Releases the control's capture on every left button up, whether or not a pan was running.
      this.ReleaseMouseCapture();
    }

    /// <summary>
    /// The page_ mouse wheel.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The e.
    /// </param>
    private void PageMouseWheel(object sender, MouseWheelEventArgs e)
    {
      // Each wheel notch moves the zoom slider by 5, held within 10 through 500. Example: at 498 a
      // step up gives 503, held to 500; at 12 a step down gives 7, raised to 10. Only the slider
      // value is set here; the page scale is not touched directly.
      double newZoom = e.Delta > 0 ? this._layoutEditor.sliderZoom.Value + 5 : this._layoutEditor.sliderZoom.Value - 5;
      if (newZoom > 500)
      {
        newZoom = 500;
      }
      else if (newZoom < 10)
      {
        newZoom = 10;
      }

      this._layoutEditor.sliderZoom.Value = newZoom;
    }

    /// <summary>
    /// zoom the page.
    /// </summary>
    /// <param name="zoom">
    /// zoom value.
    /// </param>
    /// <param name="position">
    /// The position relative to the page.
    /// </param>
    /// <param name="sliderZoom">If the zoom was done with the slider.
    /// </param>
    public void PageZoom(double zoom, Point position, bool sliderZoom)
    {
      // Adds zoom to the current scale as a delta rather than setting it. Both transforms are
      // found by type in the group the constructor built.
      var scalePage = (System.Windows.Media.ScaleTransform)((TransformGroup)this.PageWithMargins.RenderTransform).Children.First(sc => sc is System.Windows.Media.ScaleTransform);
      var translatePage = (TranslateTransform)((TransformGroup)this.PageWithMargins.RenderTransform).Children.First(tr => tr is TranslateTransform);

      // Steps that would bring the scale to zero or below are ignored. Example: at scale 1.0 a
      // delta of -0.2 gives 0.8, while -1.0 would give 0, so nothing changes.
      if (scalePage.ScaleX + zoom > 0 && scalePage.ScaleY + zoom > 0)
      {
        scalePage.ScaleX = scalePage.ScaleX + zoom;
        scalePage.ScaleY = scalePage.ScaleY + zoom;

        Point pagePosition = position;
        if (sliderZoom)
        {
          // A slider zoom first scales the given position by 1 + delta, e.g. (100,50) with delta
          // 0.5 becomes (150,75).
          pagePosition.X = pagePosition.X + (pagePosition.X * zoom);
          pagePosition.Y = pagePosition.Y + (pagePosition.Y * zoom);
        }

        double x = ((pagePosition.X * scalePage.ScaleX) + translatePage.X) - (pagePosition.X * scalePage.ScaleX);
        double y = ((pagePosition.Y * scalePage.ScaleY) + translatePage.Y) - (pagePosition.Y * scalePage.ScaleY);

        translatePage.X = x;
        translatePage.Y = y;


        if (this._rotateVisualControl != null)
        {
          // Handles get the inverse of the new scale, e.g. 0.5 at scale 2, together with their
          // base size, so they keep a steady on-screen size while the page grows.
          zoom = 1 / scalePage.ScaleX;
          this._rotateVisualControl.SetVisualControlSize(zoom, this.ROTATE_VISUAL_CONTROL_SIZE);
        }

        if (this._scaleVisualControl != null)
        {
          zoom = 1 / scalePage.ScaleX;
          this._scaleVisualControl.SetVisualControlSize(zoom, this.SCALE_VISUAL_CONTROL_SIZE);
        }
      }
    }

    public void PageZoom(double zoom)
    {
      // Takes child 0 as the scale, relying on the constructor having added the ScaleTransform
      // first.
      var scalePage = (System.Windows.Media.ScaleTransform)((TransformGroup)this.PageWithMargins.RenderTransform).Children[0];

      if (scalePage.ScaleX <= 0)
      {
        scalePage.ScaleX = 1;
        scalePage.ScaleY = 1;
      }

      // Sets zoom as an absolute factor, unlike the other overload, which adds a delta; the pan
      // offset stays as it was.
      scalePage.ScaleX = zoom;
      scalePage.ScaleY = zoom;

      if (this._scaleVisualControl != null)
      {
        // Same inverse-zoom resizing of the handles as in the other overload.
        zoom = 1 / scalePage.ScaleX;
        _scaleVisualControl.SetVisualControlSize(zoom, this.SCALE_VISUAL_CONTROL_SIZE);
      }

      if (this._rotateVisualControl != null)
      {
        zoom = 1 / scalePage.ScaleX;
        _rotateVisualControl.SetVisualControlSize(zoom, this.ROTATE_VISUAL_CONTROL_SIZE);
      }
    }

    /// <summary>
    /// Fits the whole page, margins included, into the control by setting the zoom slider. Nothing
    /// happens before layout has given the control a size, or while PageWithMargins has no explicit
    /// size, so the Loaded handler calls it again.
    /// </summary>
    public void ZoomOutPage()
    {
      if (this.RenderSize.Height > 0.01 && !double.IsNaN(this.PageWithMargins.Height))
      {
        if (this.RenderSize.Width > 0.19 && !double.IsNaN(this.PageWithMargins.Width))
        {
          // Compares width-to-height ratios. A page relatively wider than the control is fitted by
          // width, otherwise by height, with a small amount subtracted to leave a gap. Example:
          // control 800x600 (1.33) and page 600x900 (0.67), so height fits: 600/900 - 0.010 =
          // 0.657, and the slider is set to 65.7.
          double workspaceRatio = this.RenderSize.Width / this.RenderSize.Height;
          double formRatio = this.PageWithMargins.Width / this.PageWithMargins.Height;
          double zoomLevel = 0;
          if (formRatio > workspaceRatio)
          {
            zoomLevel = (this.RenderSize.Width / this.PageWithMargins.Width) - 0.019;
          }
          else
          {
            zoomLevel = (this.RenderSize.Height / this.PageWithMargins.Height) - 0.010;
          }

          // The slider works in percent, hence the factor 100.
          this._layoutEditor.sliderZoom.Value = zoomLevel * 100;
        }
      }
    }

    /// <summary>
    /// Measures the component's preview grid and stores its natural size as fractions of the form
    /// in OriginalWidthView and OriginalHeightView. Example: a grid 105 mm wide on a 210000-wide
    /// form gives 105000 / 210000 = 0.5. WidthView and HeightView are set only when both are still
    /// zero, that is, for an object never sized; an existing size is kept.
    /// </summary>
    private void SetObjectNewSize(LayoutComponent component)
    {
      try
      {
        // Only the log message is guarded here, so a null CurrentPreset while building it does not
        // stop the sizing.
        try
        {
          ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "SetObjectNewSize: start for component with id " + component.CurrentPreset.Id.ToString());
        }
        catch (Exception ex)
        {
          ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "SetObjectNewSize: exception for component" + ex.Message);
        }

        double componentHeight = 0;
        double componentWidth = 0;
        ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "SetObjectNewSize: before getting preview");
        // A component without a registered grid yields null, and the next lines then throw. The
        // outer catch logs it, and the component keeps the values it had.
        var grid = this.GetPreviewGrid(component);
        ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "SetObjectNewSize: after getting preview");
        // DIPs to millimetres, times 1000, gives thousandths of a millimetre, the unit of
        // _formWidth and _formHeight.
        componentHeight = 1000 * Convertors.DIPToMillimeters(grid.Height);
        componentWidth = 1000 * Convertors.DIPToMillimeters(grid.Width);

        component.OriginalHeightView = componentHeight / _formHeight;
        component.OriginalWidthView = componentWidth / _formWidth;

        if (component.WidthView == 0 && component.HeightView == 0)
        {
          // Free aspect: each side is clamped to the whole form on its own. Example: natural 1.4 x
          // 0.3 becomes 1 x 0.3.
          if (!component.AspectRatioView)
          {
            if (!(component.WidthView > 0))
            {
              component.WidthView = component.OriginalWidthView > 1 ? 1 : component.OriginalWidthView;
            }

            if (!(component.HeightView > 0))
            {
              component.HeightView = component.OriginalHeightView > 1 ? 1 : component.OriginalHeightView;
            }
          }
          else
          {
            // Locked aspect: the overflowing side is clamped to 1 and the other is derived from
            // the natural ratio ar = width / height.
            double ar = component.OriginalWidthView / component.OriginalHeightView;

            // case 1
            if (component.OriginalWidthView > 1 && component.OriginalHeightView <= 1)
            {
              component.WidthView = 1;
              component.HeightView = component.WidthView / ar;
            }

            // case 2
            else if (component.OriginalWidthView <= 1 && component.OriginalHeightView > 1)
            {
              // Only the height overflows. Example: 0.5 x 2, ar 0.25, becomes 0.25 x 1.
              component.HeightView = 1;
              component.WidthView = component.HeightView * ar;
            }

            // case 3
            else if (component.OriginalHeightView > 1 && component.OriginalWidthView > 1 && component.OriginalHeightView < component.OriginalWidthView)
            {
              // Both overflow and the width is larger, so the width is held to 1. Example: 3 x 2,
              // ar 1.5, becomes 1 x 0.667.
              component.WidthView = 1;
              component.HeightView = component.WidthView / ar;
            }
            else if (component.OriginalHeightView > 1 && component.OriginalWidthView > 1 && component.OriginalHeightView > component.OriginalWidthView)
            {
              // Both overflow and the height is larger. Example: 2 x 4, ar 0.5, becomes 0.5 x 1.
              component.HeightView = 1;
              component.WidthView = component.HeightView * ar;
            }
            else if (component.HeightView == 0 && component.WidthView == 0)
            {
              // Otherwise the natural fractions are used unchanged, e.g. 0.4 x 0.3 stays 0.4 x
              // 0.3.
              component.HeightView = component.OriginalHeightView;
              component.WidthView = component.OriginalWidthView;
            }
          }
        }

        ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "SetObjectNewSize: ending");
      }
      catch (Exception ex)
      {
        ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "SetObjectNewSize: exception - " + ex.Message);
      }
    }

    /// <summary>
    /// After the page size changes, refits each non-content component whose opposite anchors are
    /// set, so it still fills the space between them. Stretchable components instead have their
    /// stretch factors rescaled. Components with no anchor pair only have their flags toggled.
    /// updateAnchors also recentres locked-aspect objects on the axis that was not fitted.
    /// </summary>
    public void ModifySize(bool updateAnchors)
    {
      ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "ModifySize: start");
      foreach (PreviewData component in this.PreviewData)
      {
        // Index into the editor's component list; the component is assumed to be listed there.
        int selectedIndex = _layoutEditor.GetIndexOfComponent(component.PreviewComponent);

        // Content components are skipped here.
        if (_layoutEditor.LayoutEditorComponents[selectedIndex].ActualPreset is ContentPreset == false)
        {
          if (component.PreviewComponent.AllowStretchingView)
          {
            // Stretch factors are multiplied by the skew ratios that Utils computes. A
            // non-positive ratio resets both factors to 0. ChangingFormStretching is true only
            // while the two factors are rewritten.
            double ratioX = Utils.CalculateHorizontalSkew(component.PreviewComponent);
            double ratioY = Utils.CalculateVerticalSkew(component.PreviewComponent);

            component.PreviewComponent.ChangingFormStretching = true;
            if (ratioX > 0 && ratioY > 0)
            {
              component.PreviewComponent.XStretchingView *= ratioX;
              component.PreviewComponent.YStretchingView *= ratioY;
            }
            else
            {
              component.PreviewComponent.XStretchingView = 0;
              component.PreviewComponent.YStretchingView = 0;
            }

            component.PreviewComponent.ChangingFormStretching = false;
          }
          else
          {
            // _modifyInWorkspace keeps Redraw from recording undo entries for the size changes
            // below. ToBeUpdated is set back to true only when a fit succeeds.
            component.PreviewComponent._modifyInWorkspace = true;
            component.PreviewComponent.ToBeUpdated = false;
            double componentWidth = component.PreviewComponent.BoundingRectangleWidthView;
            double componentHeight = component.PreviewComponent.BoundingRectangleHeightView;

            // All four anchors are set, so both the left/right gap and the top/bottom gap
            // constrain the object.
            if (component.PreviewComponent.LeftAnchorCheckView && component.PreviewComponent.RightAnchorCheckView && component.PreviewComponent.TopAnchorCheckView && component.PreviewComponent.BottomAnchorCheckView)
            {
              // Anchor values become fractions of the form, as the later 1 - left - right shows;
              // the percent flag and the component's unit decide how each is converted.
              double left = Convertors.GetAnchorValue(component.PreviewComponent.LeftAnchorPercentView, component.PreviewComponent.LeftAnchorValueView, this.FormWidth, (MeasurementUnit)component.PreviewComponent.UnitView.Index);
              double right = Convertors.GetAnchorValue(component.PreviewComponent.RightAnchorPercentView, component.PreviewComponent.RightAnchorValueView, this.FormWidth, (MeasurementUnit)component.PreviewComponent.UnitView.Index);
              double top = Convertors.GetAnchorValue(component.PreviewComponent.TopAnchorPercentView, component.PreviewComponent.TopAnchorValueView, this.FormHeight, (MeasurementUnit)component.PreviewComponent.UnitView.Index);
              double bottom = Convertors.GetAnchorValue(component.PreviewComponent.BottomAnchorPercentView, component.PreviewComponent.BottomAnchorValueView, this.FormHeight, (MeasurementUnit)component.PreviewComponent.UnitView.Index);

              // Space left between the anchors in page DIPs. Example: left 0.1 and right 0.1 on a
              // 600-DIP page leave 480.
              double differenceX = (1 - left - right) * this.PageWidth;
              double differenceY = (1 - top - bottom) * this.PageHeight;

              if (component.PreviewComponent.AspectRatioView)
              {
                // With aspect ratio locked only one side can be fitted, and the side whose
                // available space is closer to the current bounding box wins. Example: available
                // 400 x 600, current 380 x 500: |20| <= |100|, so the width is fitted.
                if (Math.Abs(differenceX - componentWidth) <= Math.Abs(differenceY - componentHeight))
                {
                  // Natural size in thousandths of a millimetre: fraction of the form times the
                  // form size.
                  double ow = component.PreviewComponent.OriginalWidthView * component.PreviewComponent.FormWidthView;
                  double oh = component.PreviewComponent.OriginalHeightView * component.PreviewComponent.FormHeightView;
                  // Width fraction that makes the rotated bounding width, w|cos| + h|sin| with h
                  // following the natural aspect, equal the available space. At 0° this is 1 -
                  // left - right; at 90° it is (1 - left - right) * ow / oh.
                  component.PreviewComponent.WidthView = (1 - left - right) / (Math.Abs(Math.Cos((component.PreviewComponent.RotationView * Math.PI) / 180)) + (Math.Abs(Math.Sin((component.PreviewComponent.RotationView * Math.PI) / 180)) * oh / ow));
                  bool okToContinue = true;
                  // Overlapping anchors (left + right > 1) give a negative width. It is held at 0,
                  // the height is left alone, and the component is not marked for update.
                  if (component.PreviewComponent.WidthView < 0)
                  {
                    component.PreviewComponent.WidthView = 0;
                    okToContinue = false;
                  }
                  else
                  {
                    // Height fraction that keeps the natural aspect in page units. Example: ow =
                    // oh on a 600 x 800 page with width 0.5 gives 0.5 * 600 / 800 = 0.375, so both
                    // sides are 300 DIPs.
                    component.PreviewComponent.HeightView = (component.PreviewComponent.WidthView * oh * component.PreviewComponent.PageWidthView) / (ow * component.PreviewComponent.PageHeightView);
                  }

                  // Bounding box of the rotated object in page DIPs.
                  component.PreviewComponent.BoundingRectangleWidthView = Utils.GetBoundingRectangleWidth(component.PreviewComponent.WidthView * this.Page.Width, component.PreviewComponent.HeightView * this.Page.Height, component.PreviewComponent.RotationView);
                  component.PreviewComponent.BoundingRectangleHeightView = Utils.GetBoundingRectangleHeight(component.PreviewComponent.WidthView * this.Page.Width, component.PreviewComponent.HeightView * this.Page.Height, component.PreviewComponent.RotationView);

                  if (okToContinue)
                  {
                    if (updateAnchors)
                    {
                      // Recentres vertically: the page height the object does not cover is split
                      // evenly between top and bottom and converted back to each anchor's unit.
                      // Example: page 800 and box 300 give 250 for each.
                      double sizeDifferenceY = this.PageHeight - component.PreviewComponent.BoundingRectangleHeightView;
                      component.PreviewComponent.TopAnchorValueView = Convertors.GetConvertedAnchorValue(sizeDifferenceY / 2, component.PreviewComponent.TopAnchorPercentView, (MeasurementUnit)component.PreviewComponent.UnitView.Index, component.PreviewComponent.FormHeightView);
                      component.PreviewComponent.BottomAnchorValueView = Convertors.GetConvertedAnchorValue(sizeDifferenceY / 2, component.PreviewComponent.BottomAnchorPercentView, (MeasurementUnit)component.PreviewComponent.UnitView.Index, component.PreviewComponent.FormHeightView);
                    }

                    component.PreviewComponent.ToBeUpdated = true;
                  }

                  // "Right" makes Redraw assign the right anchor value to itself and redraw the
                  // selection outline.
                  this.Redraw(component.PreviewComponent, "Right");
                }
                else
                {
                  double ow = component.PreviewComponent.OriginalWidthView * component.PreviewComponent.FormWidthView;
                  double oh = component.PreviewComponent.OriginalHeightView * component.PreviewComponent.FormHeightView;
                  // Height fraction that makes the rotated bounding height, w|sin| + h|cos| with w
                  // from the natural aspect, equal the available height. At 0° it is 1 - top -
                  // bottom.
                  component.PreviewComponent.HeightView = (1 - top - bottom) / ((Math.Abs(Math.Sin((component.PreviewComponent.RotationView * Math.PI) / 180)) * ow / oh) + Math.Abs(Math.Cos((component.PreviewComponent.RotationView * Math.PI) / 180)));
                  bool okToContinue = true;
                  if (component.PreviewComponent.HeightView < 0)
                  {
                    component.PreviewComponent.HeightView = 0;
                    okToContinue = false;
                  }
                  else
                  {
                    // The width follows the natural aspect in page units, mirroring the
                    // width-first case.
                    component.PreviewComponent.WidthView = (component.PreviewComponent.HeightView * ow * component.PreviewComponent.PageHeightView) / (oh * component.PreviewComponent.PageWidthView);
                  }

                  component.PreviewComponent.BoundingRectangleWidthView = Utils.GetBoundingRectangleWidth(component.PreviewComponent.WidthView * this.Page.Width, component.PreviewComponent.HeightView * this.Page.Height, component.PreviewComponent.RotationView);
                  component.PreviewComponent.BoundingRectangleHeightView = Utils.GetBoundingRectangleHeight(component.PreviewComponent.WidthView * this.Page.Width, component.PreviewComponent.HeightView * this.Page.Height, component.PreviewComponent.RotationView);

                  if (okToContinue)
                  {
                    if (updateAnchors)
                    {
                      // Recentres horizontally: half of the uncovered page width goes to each of
                      // left and right.
                      double sizeDifferenceX = this.PageWidth - component.PreviewComponent.BoundingRectangleWidthView;
                      component.PreviewComponent.LeftAnchorValueView = Convertors.GetConvertedAnchorValue(sizeDifferenceX / 2, component.PreviewComponent.LeftAnchorPercentView, (MeasurementUnit)component.PreviewComponent.UnitView.Index, component.PreviewComponent.FormWidthView);
                      component.PreviewComponent.RightAnchorValueView = Convertors.GetConvertedAnchorValue(sizeDifferenceX / 2, component.PreviewComponent.RightAnchorPercentView, (MeasurementUnit)component.PreviewComponent.UnitView.Index, component.PreviewComponent.FormWidthView);
                    }

                    component.PreviewComponent.ToBeUpdated = true;
                  }

                  this.Redraw(component.PreviewComponent, "Bottom");
                }
              }
              else
              {
                // Without a page size recorded by a previous switch, the component's own page size
                // serves as the old size. Once set, it stays for the later components of this
                // loop.
                if (this.oldPageWidth == 0 && this.oldPageHeight == 0)
                {
                  this.oldPageHeight = component.PreviewComponent.PageHeightView;
                  this.oldPageWidth = component.PreviewComponent.PageWidthView;
                }

                // A component that never had a previous size takes its current fractions as the
                // previous ones.
                if (component.PreviewComponent.PreviousObjectWidth == 0 && component.PreviewComponent.PreviousObjectHeight == 0)
                {
                  component.PreviewComponent.PreviousObjectWidth = component.PreviewComponent.WidthView;
                  component.PreviewComponent.PreviousObjectHeight = component.PreviewComponent.HeightView;
                }

                // Bounding box the object had on the old page.
                double oldComponentWidth = Utils.GetBoundingRectangleWidth(component.PreviewComponent.PreviousObjectWidth * this.oldPageWidth, component.PreviewComponent.PreviousObjectHeight * this.oldPageHeight, component.PreviewComponent.RotationView);
                double oldComponentHeight = Utils.GetBoundingRectangleHeight(component.PreviewComponent.PreviousObjectWidth * this.oldPageWidth, component.PreviewComponent.PreviousObjectHeight * this.oldPageHeight, component.PreviewComponent.RotationView);
                // Free aspect compares how much each side would grow relative to the old box and
                // fits the smaller factor. Example: 300 available over an old width of 200 is 1.5,
                // and 500 over an old height of 250 is 2, so the width is fitted.
                if (Math.Abs(differenceX / oldComponentWidth) <= Math.Abs(differenceY / oldComponentHeight))
                {
                  // The previous size on the old page supplies the shape instead of the natural
                  // size, so the object keeps its last proportions rather than its natural ones.
                  double ow = component.PreviewComponent.PreviousObjectWidth * this.oldPageWidth;
                  double oh = component.PreviewComponent.PreviousObjectHeight * this.oldPageHeight;
                  component.PreviewComponent.WidthView = (1 - left - right) / (Math.Abs(Math.Cos((component.PreviewComponent.RotationView * Math.PI) / 180)) + (Math.Abs(Math.Sin((component.PreviewComponent.RotationView * Math.PI) / 180)) * oh / ow));
                  bool okToContinue = true;
                  if (component.PreviewComponent.WidthView < 0)
                  {
                    component.PreviewComponent.WidthView = 0;
                    okToContinue = false;
                  }
                  else
                  {
                    component.PreviewComponent.HeightView = (component.PreviewComponent.WidthView * oh * component.PreviewComponent.PageWidthView) / (ow * component.PreviewComponent.PageHeightView);
                  }

                  component.PreviewComponent.BoundingRectangleWidthView = Utils.GetBoundingRectangleWidth(component.PreviewComponent.WidthView * this.Page.Width, component.PreviewComponent.HeightView * this.Page.Height, component.PreviewComponent.RotationView);
                  component.PreviewComponent.BoundingRectangleHeightView = Utils.GetBoundingRectangleHeight(component.PreviewComponent.WidthView * this.Page.Width, component.PreviewComponent.HeightView * this.Page.Height, component.PreviewComponent.RotationView);

                  if (okToContinue)
                  {
                    component.PreviewComponent.ToBeUpdated = true;
                  }

                  this.Redraw(component.PreviewComponent, "Right");
                }
                else
                {
                  // Height-first counterpart of the branch above, using the same previous shape.
                  double ow = component.PreviewComponent.PreviousObjectWidth * this.oldPageWidth;
                  double oh = component.PreviewComponent.PreviousObjectHeight * this.oldPageHeight;
                  component.PreviewComponent.HeightView = (1 - top - bottom) / (Math.Abs(Math.Sin((component.PreviewComponent.RotationView * Math.PI) / 180)) * ow / oh + Math.Abs(Math.Cos((component.PreviewComponent.RotationView * Math.PI) / 180)));
                  bool okToContinue = true;
                  if (component.PreviewComponent.HeightView < 0)
                  {
                    component.PreviewComponent.HeightView = 0;
                    okToContinue = false;
                  }
                  else
                  {
                    component.PreviewComponent.WidthView = (component.PreviewComponent.HeightView * ow * component.PreviewComponent.PageHeightView) / (oh * component.PreviewComponent.PageWidthView);
                  }

                  component.PreviewComponent.BoundingRectangleWidthView = Utils.GetBoundingRectangleWidth(component.PreviewComponent.WidthView * this.Page.Width, component.PreviewComponent.HeightView * this.Page.Height, component.PreviewComponent.RotationView);
                  component.PreviewComponent.BoundingRectangleHeightView = Utils.GetBoundingRectangleHeight(component.PreviewComponent.WidthView * this.Page.Width, component.PreviewComponent.HeightView * this.Page.Height, component.PreviewComponent.RotationView);

                  if (okToContinue)
                  {
                    component.PreviewComponent.ToBeUpdated = true;
                  }

                  this.Redraw(component.PreviewComponent, "Bottom");
                }
              }
            }
            else if (component.PreviewComponent.LeftAnchorCheckView && component.PreviewComponent.RightAnchorCheckView)
            {
              // Only left and right are set. The width is fitted, and the height follows either
              // the natural aspect (locked) or the previous size on the current page (free).
              double left = Convertors.GetAnchorValue(component.PreviewComponent.LeftAnchorPercentView, component.PreviewComponent.LeftAnchorValueView, this.FormWidth, (MeasurementUnit)component.PreviewComponent.UnitView.Index);
              double right = Convertors.GetAnchorValue(component.PreviewComponent.RightAnchorPercentView, component.PreviewComponent.RightAnchorValueView, this.FormWidth, (MeasurementUnit)component.PreviewComponent.UnitView.Index);

              double ow = 0;
              double oh = 0;
              bool okToContinue = true;
              if (component.PreviewComponent.AspectRatioView)
              {
                ow = component.PreviewComponent.OriginalWidthView * component.PreviewComponent.FormWidthView;
                oh = component.PreviewComponent.OriginalHeightView * component.PreviewComponent.FormHeightView;
              }
              else
              {
                ow = component.PreviewComponent.PreviousObjectWidth * component.PreviewComponent.PageWidthView;
                oh = component.PreviewComponent.PreviousObjectHeight * component.PreviewComponent.PageHeightView;
              }

              component.PreviewComponent.WidthView = (1 - left - right) / (Math.Abs(Math.Cos((component.PreviewComponent.RotationView * Math.PI) / 180)) + (Math.Abs(Math.Sin((component.PreviewComponent.RotationView * Math.PI) / 180)) * oh / ow));
              if (component.PreviewComponent.WidthView < 0)
              {
                component.PreviewComponent.WidthView = 0;
                okToContinue = false;
              }
              else
              {
                // Height derived from the width with the chosen shape, as in the four-anchor case.
                component.PreviewComponent.HeightView = (component.PreviewComponent.WidthView * oh * component.PreviewComponent.PageWidthView) / (ow * component.PreviewComponent.PageHeightView);
              }

              component.PreviewComponent.BoundingRectangleWidthView = Utils.GetBoundingRectangleWidth(component.PreviewComponent.WidthView * this.Page.Width, component.PreviewComponent.HeightView * this.Page.Height, component.PreviewComponent.RotationView);
              component.PreviewComponent.BoundingRectangleHeightView = Utils.GetBoundingRectangleHeight(component.PreviewComponent.WidthView * this.Page.Width, component.PreviewComponent.HeightView * this.Page.Height, component.PreviewComponent.RotationView);

              if (okToContinue)
              {
                component.PreviewComponent.ToBeUpdated = true;
              }

              this.Redraw(component.PreviewComponent, "Right");
            }
            else if (component.PreviewComponent.TopAnchorCheckView && component.PreviewComponent.BottomAnchorCheckView)
            {
              // Only top and bottom are set. The height is fitted and the width follows the chosen
              // shape in the same way.
              double top = Convertors.GetAnchorValue(component.PreviewComponent.TopAnchorPercentView, component.PreviewComponent.TopAnchorValueView, this.FormHeight, (MeasurementUnit)component.PreviewComponent.UnitView.Index);
              double bottom = Convertors.GetAnchorValue(component.PreviewComponent.BottomAnchorPercentView, component.PreviewComponent.BottomAnchorValueView, this.FormHeight, (MeasurementUnit)component.PreviewComponent.UnitView.Index);
              double ow = 0;
              double oh = 0;
              bool okToContinue = true;

              if (component.PreviewComponent.AspectRatioView)
              {
                ow = component.PreviewComponent.OriginalWidthView * component.PreviewComponent.FormWidthView;
                oh = component.PreviewComponent.OriginalHeightView * component.PreviewComponent.FormHeightView;
              }
              else
              {
                ow = component.PreviewComponent.PreviousObjectWidth * component.PreviewComponent.PageWidthView;
                oh = component.PreviewComponent.PreviousObjectHeight * component.PreviewComponent.PageHeightView;
              }

              component.PreviewComponent.HeightView = (1 - top - bottom) / (Math.Abs(Math.Sin((component.PreviewComponent.RotationView * Math.PI) / 180)) * ow / oh + Math.Abs(Math.Cos((component.PreviewComponent.RotationView * Math.PI) / 180)));
              if (component.PreviewComponent.HeightView < 0)
              {
                component.PreviewComponent.HeightView = 0;
                okToContinue = false;
              }
              else
              {
                component.PreviewComponent.WidthView = (component.PreviewComponent.HeightView * ow * component.PreviewComponent.PageHeightView) / (oh * component.PreviewComponent.PageWidthView);
              }

              component.PreviewComponent.BoundingRectangleWidthView = Utils.GetBoundingRectangleWidth(component.PreviewComponent.WidthView * this.Page.Width, component.PreviewComponent.HeightView * this.Page.Height, component.PreviewComponent.RotationView);
              component.PreviewComponent.BoundingRectangleHeightView = Utils.GetBoundingRectangleHeight(component.PreviewComponent.WidthView * this.Page.Width, component.PreviewComponent.HeightView * this.Page.Height, component.PreviewComponent.RotationView);

              if (okToContinue)
              {
                component.PreviewComponent.ToBeUpdated = true;
              }

              this.Redraw(component.PreviewComponent, "Bottom");
            }

            // Lowered again for every non-stretchable component, whichever branch ran.
            component.PreviewComponent._modifyInWorkspace = false;
          }
        }
      }

      ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "ModifySize: end");
    }

      /// <summary>
      /// Turns the page through 90°. It swaps width and height of Page, PageWithMargins and the
      /// form, remembers the old page size for ModifySize, and updates every component to the new
      /// sizes. Content previews are regenerated; other components are rescaled so their physical
      /// size stays the same on the turned form.
      /// </summary>
      private void SwitchPageFormDimensions(bool setDimensions)
    {
      ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "SwitchPageFormDimensions: start");
        oldPageWidth = Page.Width;
        oldPageHeight = Page.Height;

        double oldFormWidth = _formWidth;
        double oldFormHeight = _formHeight;

      // One local serves as the swap temporary for all three pairs in turn.
      double oldMarginBottom = Page.Height;

    Page.Height = Page.Width;
        Page.Width = oldMarginBottom;

        oldMarginBottom = PageWithMargins.Height;
        PageWithMargins.Height = PageWithMargins.Width;
        PageWithMargins.Width = oldMarginBottom;

        oldMarginBottom = _formHeight;
        _formHeight = _formWidth;
        _formWidth = oldMarginBottom;

        foreach (var component in this.PreviewData)
      {
        component.PreviewComponent._modifyInWorkspace = true;

        // Every component gets the new form and page size and the editor's orientation before
        // anything is measured.
        component.PreviewComponent.FormWidthView = FormWidth;
        component.PreviewComponent.FormHeightView = FormHeight;
        component.PreviewComponent.PageHeightView = this.Page.Height;
        component.PreviewComponent.PageWidthView = this.Page.Width;
        component.PreviewComponent.Orientation = this._layoutEditor.OrientationIndex;

        int selectedIndex = this._layoutEditor.GetIndexOfComponent(component.PreviewComponent);

        // A content component gets a fresh preview in place of its old grid; with setDimensions
        // its new bounding box also becomes the initial one.
        if (this._layoutEditor.LayoutEditorComponents[selectedIndex].ActualPreset is ContentPreset)
        {
          var newPreview = this._layoutEditor.GetPreview(component.PreviewComponent, this._layoutEditor.ContentComponent.CurrentPreset);

          this.ReplaceObject(component.PreviewComponent, newPreview);

          if (setDimensions)
          {
            SetObjectBoundingInitialDimensions(component.PreviewComponent);
          }
        }

        // Recomputes the natural fractions against the swapped form. WidthView and HeightView are
        // kept unless both are still zero.
        this.SetObjectNewSize(component.PreviewComponent);
        // The current fractions become the previous size that ModifySize's free-aspect path reads.
        component.PreviewComponent.PreviousObjectWidth = component.PreviewComponent.WidthView;
        component.PreviewComponent.PreviousObjectHeight = component.PreviewComponent.HeightView;


        if (this._layoutEditor.LayoutEditorComponents[selectedIndex].ActualPreset is ContentPreset == false)
        {
          // Keeps the physical size across the swap. Example: 0.5 of a 210000-wide form is 105 mm;
          // with the form now 297000 wide it becomes 0.5 * 210000 / 297000 = 0.354, still 105 mm.
          component.PreviewComponent.WidthView = component.PreviewComponent.WidthView * (oldFormWidth / this.FormWidth);
          component.PreviewComponent.HeightView = component.PreviewComponent.HeightView * (oldFormHeight / this.FormHeight);
        }
        component.PreviewComponent.BoundingRectangleWidthView = Utils.GetBoundingRectangleWidth(component.PreviewComponent.WidthView * this.Page.Width, component.PreviewComponent.HeightView * this.Page.Height, component.PreviewComponent.RotationView);
        component.PreviewComponent.BoundingRectangleHeightView = Utils.GetBoundingRectangleHeight(component.PreviewComponent.WidthView * this.Page.Width, component.PreviewComponent.HeightView * this.Page.Height, component.PreviewComponent.RotationView);

        if (setDimensions == true)
        {
          // Records the form size from before the swap.
          component.PreviewComponent.InitialFormWidthView = oldFormWidth;
          component.PreviewComponent.InitialFormHeightView = oldFormHeight;
        }

        component.PreviewComponent._modifyInWorkspace = false;
      }

      ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "SwitchPageFormDimensions: end");
    }

    /// <summary>
    /// Turns the page, fits the zoom to the new shape, then lets the editor update its page size.
    /// This order means the fit uses the swapped sizes.
    /// </summary>
    public void SwitchDimensions()
    {
      ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "SwitchDimensions: start");
      this.SwitchPageFormDimensions(true);
      this.ZoomOutPage();      
      this._layoutEditor.SetLayoutPageSize();
      ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "SwitchDimensions: end");
    }

    /// <summary>
    /// Applies a form size and margins, both in thousandths of a millimetre. Page and
    /// PageWithMargins are resized, Page is offset by the margins, and every object grid on the
    /// page has its fractions and bounding box recomputed.
    /// </summary>
    public void SetFormWithOrientation(double formWidth, double formHeight, Thickness margin)
    {
      ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "SetFormWithOrientation: start");
      _formHeight = formHeight;
      _formWidth = formWidth;
      // The margins enlarge only the outer PageWithMargins; _formWidth and _formHeight keep the
      // bare form. Example: 210000 wide with 10000 on the left and right gives 230 mm outside and
      // 210 mm inside.
      formHeight += margin.Top + margin.Bottom;
      formWidth += margin.Left + margin.Right;

      // The editor's orientation is flipped on every call, whatever sizes are passed in.
      if (this._layoutEditor != null)
      {
        if (this._layoutEditor.Orientation == Orientation.Landscape)
        {
          this._layoutEditor.Orientation = Orientation.Portrait;
        }
        else
        {
          this._layoutEditor.Orientation = Orientation.Landscape;
        }
      }

      this.PageWithMargins.Height = Convertors.MillimetersToDIP(formHeight / 1000);
      this.PageWithMargins.Width = Convertors.MillimetersToDIP(formWidth / 1000);
      this.Page.Height = Convertors.MillimetersToDIP(_formHeight / 1000);
      this.Page.Width = Convertors.MillimetersToDIP(_formWidth / 1000);

      this.FormMargin = margin;

      // Offsets of Page inside PageWithMargins in DIPs. Go by the values rather than the local
      // names: margin.Left ends up as the left offset and margin.Bottom as the bottom offset.
      double oldMarginTop = Convertors.MillimetersToDIP(margin.Top / 1000);
      double oldMarginRight = Convertors.MillimetersToDIP(margin.Right / 1000);
      double oldMarginBottom = Convertors.MillimetersToDIP(margin.Left / 1000);
      double oldMarginLeft = Convertors.MillimetersToDIP(margin.Bottom / 1000);

      Canvas.SetTop(this.Page, oldMarginTop);
      Canvas.SetLeft(this.Page, oldMarginBottom);
      Canvas.SetRight(this.Page, oldMarginRight);
      Canvas.SetBottom(this.Page, oldMarginLeft);

      // Children that are not GridContainer, such as borders, overlays and outline rectangles, are
      // skipped.
      for (int index = 0; index < this.Page.Children.Count; index++)
      {
        if (this.Page.Children[index] is GridContainer)
        {
          this.SetObjectInitialDimensions(this.Page.Children[index] as GridContainer);
        }
      }

      if (this._layoutEditor != null)
      {
        this.ZoomOutPage();
      }

      this._layoutEditor.SetLayoutPageSize();
      ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "SetFormWithOrientation: end");
    }

    /// <summary>
    /// Switches to the form identified by formId with the given size, orientation and margins. With
    /// setNewDimensions, landscape swaps the sizes, and each component is re-measured and rescaled
    /// so its DIP size stays the same on the new page. Without it, only form, page and bounding
    /// data are refreshed and the recorded old page size is cleared.
    /// </summary>
    public void SetNewForm(int formId, double formWidth, double formHeight, Orientation orientation, Thickness margin, bool setNewDimensions)
    {
      ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "SetNewForm: start");

      double oldFormWidth = _formWidth;
      double oldFormHeight = _formHeight;
      _formHeight = formHeight;
      _formWidth = formWidth;
      formHeight += margin.Top + margin.Bottom;
      formWidth += margin.Left + margin.Right;
      // Selects the matching form in the editor's list before any sizes change.
      this._layoutEditor.FormIndex = this._layoutEditor.GetFormIndex(formId);

      // The non-short-circuit & evaluates both sides, which gives the same result as && for these
      // bools. Example: 210000 x 297000 in landscape becomes 297000 x 210000, and the
      // margin-inclusive sizes swap too.
      if (orientation == Orientation.Landscape & setNewDimensions == true)
      {
        double s = formHeight;
        formHeight = formWidth;
        formWidth = s;
        s = _formHeight;
        _formHeight = _formWidth;
        _formWidth = s;
      }

      // These locals shadow the fields of the same name. They hold the page size from before this
      // call, for the rescale below.
      double oldPageWidth = this.Page.Width;
      double oldPageHeight = this.Page.Height;

      this.PageWithMargins.Height = Convertors.MillimetersToDIP(formHeight / 1000);
      this.PageWithMargins.Width = Convertors.MillimetersToDIP(formWidth / 1000);
      this.Page.Height = Convertors.MillimetersToDIP(_formHeight / 1000);
      this.Page.Width = Convertors.MillimetersToDIP(_formWidth / 1000);

      double oldMarginTop = Convertors.MillimetersToDIP(margin.Top / 1000);
      double oldMarginRight = Convertors.MillimetersToDIP(margin.Right / 1000);
      double oldMarginBottom = Convertors.MillimetersToDIP(margin.Left / 1000);
      double oldMarginLeft = Convertors.MillimetersToDIP(margin.Bottom / 1000);

      Canvas.SetTop(this.Page, oldMarginTop);
      Canvas.SetLeft(this.Page, oldMarginBottom);
      Canvas.SetRight(this.Page, oldMarginRight);
      Canvas.SetBottom(this.Page, oldMarginLeft);

      this.FormMargin = margin;
      

      foreach (var component in this.PreviewData)
      {

        // _modifyInWorkspace keeps Redraw from recording undo entries while the component's form
        // and page data change.
        component.PreviewComponent._modifyInWorkspace = true;
        component.PreviewComponent.FormWidthView = _formWidth;
        component.PreviewComponent.FormHeightView = _formHeight;
        component.PreviewComponent.PageHeightView = this.Page.Height;
        component.PreviewComponent.PageWidthView = this.Page.Width;

        // The new form size is written into the component's LayoutsPreset as well as its view
        // properties.
        int selectedIndex = this._layoutEditor.GetIndexOfComponent(component.PreviewComponent);
        (this._layoutEditor.LayoutEditorComponents[selectedIndex].LayoutComponent.CurrentPreset as LayoutsPreset).FormWidth = _formWidth;
        (this._layoutEditor.LayoutEditorComponents[selectedIndex].LayoutComponent.CurrentPreset as LayoutsPreset).FormHeight = _formHeight;

        if (this._layoutEditor.LayoutEditorComponents[selectedIndex].ActualPreset is ContentPreset)
        {
          // Content is regenerated for the new form, as in SwitchPageFormDimensions.
          var newPreview = this._layoutEditor.GetPreview(component.PreviewComponent, this._layoutEditor.ContentComponent.CurrentPreset);

          this.ReplaceObject(component.PreviewComponent, newPreview);

          if (setNewDimensions == true)
          {
            SetObjectBoundingInitialDimensions(component.PreviewComponent);
          }
        }

        if (setNewDimensions == true)
        {
          SetObjectNewSize(component.PreviewComponent);

          component.PreviewComponent.PreviousObjectWidth = component.PreviewComponent.WidthView;
          component.PreviewComponent.PreviousObjectHeight = component.PreviewComponent.HeightView;

          if (this._layoutEditor.LayoutEditorComponents[selectedIndex].ActualPreset is ContentPreset == false)
          {
            // Keeps the DIP size across the page change. Example: on a page going from 600 to 900
            // DIPs wide, width 0.6 becomes 0.4, still 360 DIPs.
            component.PreviewComponent.WidthView = component.PreviewComponent.WidthView * (oldPageWidth / this.Page.Width);
            component.PreviewComponent.HeightView = component.PreviewComponent.HeightView * (oldPageHeight / this.Page.Height);
          }
        }

        component.PreviewComponent.BoundingRectangleWidthView = Utils.GetBoundingRectangleWidth(component.PreviewComponent.WidthView * this.Page.Width, component.PreviewComponent.HeightView * this.Page.Height, component.PreviewComponent.RotationView);
        component.PreviewComponent.BoundingRectangleHeightView = Utils.GetBoundingRectangleHeight(component.PreviewComponent.WidthView * this.Page.Width, component.PreviewComponent.HeightView * this.Page.Height, component.PreviewComponent.RotationView);

        if (setNewDimensions == true)
        {
          component.PreviewComponent.InitialFormWidthView = oldFormWidth;
          component.PreviewComponent.InitialFormHeightView = oldFormHeight;
        }

        component.PreviewComponent._modifyInWorkspace = false;
      }

      // Without rescaling there is no old page size to measure from. Zeroing the fields makes
      // ModifySize take a component's page size instead.
      if (setNewDimensions == false)
      {
        this.oldPageWidth = 0;
        this.oldPageHeight = 0;
      }
     
      this.ZoomOutPage();
      this._layoutEditor.SetLayoutPageSize();

      ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "SetNewForm: end");
    }

    /// <summary>
    /// Rebuilds a component's border rectangle. Any existing one is removed from the page. When
    /// UseBorderView is set, a new rectangle is made from the first border preset the component
    /// references, bound to the component's transform, size and z-order, added to Page and
    /// returned. Returns null when no border is used.
    /// </summary>
    public Rectangle AddBorder(LayoutComponent component)
    {
      ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AddBorder: start");
      var border = this.GetPreviewBorder(component);
      if (border != null)
      {
        this.Page.Children.Remove(border);
      }

      if (component.UseBorderView)
      {
        // Assumes the preset has at least one border reference whenever UseBorderView is set;
        // otherwise the indexing throws.
        var borderObject = (component.CurrentPreset as LayoutsPreset).References[Semantics.BORDER][0] as BordersPreset;
        // Shared value read by every size binding; the last border built sets it.
        this.SelectedBorderWidth = borderObject.BorderWidth;
        Brush color;

        if (borderObject.BorderColor != null)
        {
          // ColorConverter accepts forms such as #FF0000 or a named colour; a missing colour falls
          // back to blue.
          color = new SolidColorBrush((Color)ColorConverter.ConvertFromString(borderObject.BorderColor));
        }
        else
        {
          color = Brushes.Blue;
        }

        // The border width is in thousandths of a millimetre, like the form size.
        border = new Rectangle() { Stroke = color, StrokeThickness = Convertors.MillimetersToDIP(borderObject.BorderWidth / 1000) };

        if (borderObject.BorderStyle == BorderStyle.Interrupted)
        {
          border.StrokeDashArray = this._borderDashArray;
          border.StrokeDashCap = PenLineCap.Flat;
        }

        // TransformConvertor computes the transform from the component's data; the parameter asks
        // for the border variant and supplies the component's border transform group.
        MultiBinding renderTransformBinding = this.CreateBinding(component, this);
        ConvertorParameter target = new ConvertorParameter();
        target.Target = UserControlType.Border;
        target.TransformGroupData = component.BorderTransformGroupView;
        renderTransformBinding.ConverterParameter = target;
        border.SetBinding(Shape.RenderTransformProperty, renderTransformBinding);

        MultiBinding widthBinding = this.CreateWidthBinding(component, UserControlType.Border);
        // BorderPositionView is appended as a ninth input after the eight that CreateWidthBinding
        // adds. The same Binding object serves the height too.
        Binding borderPositionBinding = new Binding();
        borderPositionBinding.Source = component;
        borderPositionBinding.Path = new PropertyPath("BorderPositionView");
        borderPositionBinding.Mode = BindingMode.TwoWay;
        widthBinding.Bindings.Add(borderPositionBinding);
        border.SetBinding(Canvas.WidthProperty, widthBinding);

        MultiBinding heightBinding = this.CreateHeightBinding(component, UserControlType.Border);
        heightBinding.Bindings.Add(borderPositionBinding);
        border.SetBinding(Canvas.HeightProperty, heightBinding);

        Binding zIndexBinding = new Binding();
        zIndexBinding.Source = component;
        zIndexBinding.Path = new PropertyPath("ZIndexView");
        border.SetBinding(Panel.ZIndexProperty, zIndexBinding);

        this.Page.Children.Add(border);

        // When called from AddNewObjectPreview the PreviewData entry does not exist yet, so
        // nothing is updated here and the caller stores the returned rectangle itself.
        this.SetPreviewBorder(component, border);
        ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AddBorder: end");
        return border;
      }
      ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AddBorder: end with null");
      return null;
    }

    /// <summary>
    /// Adds the visual controls of the selected object.
    /// </summary>
    private void AddVisualControls()
    {
      // Puts the three overlays on the page for the current selection and stacks them. For
      // non-stretchable components it binds the scale overlay's size and transform to the
      // component. Requires _selectedComponent to be set.
      ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AddVisualControls: start");
      // The three overlays are added together, so checking one is enough to know all are present.
      if (!this.Page.Children.Contains(this._scaleVisualControl))
      {
        this.Page.Children.Add(this._scaleVisualControl);
        this.Page.Children.Add(this._rotateVisualControl);
        this.Page.Children.Add(this._translateVisualControl);
      }

      // The translate overlay sits directly above the selected object only.
      int zIndex = (this._selectedComponent.CurrentPreset as LayoutsPreset).ZIndex;
      Panel.SetZIndex(this._translateVisualControl, zIndex + 1);

      // Rotate and scale overlays go above every component's z-range, one level above the outline
      // rectangles, which DrawRectangle puts at count * increment + 1. Example: 4 components, if
      // the increment were 10, give 42 against 41.
      Panel.SetZIndex(this._rotateVisualControl, (this._layoutEditor.LayoutEditorComponents.Count * this._layoutEditor.Z_INDEX_INCREMENT) + 2);
      Panel.SetZIndex(this._scaleVisualControl, (this._layoutEditor.LayoutEditorComponents.Count * this._layoutEditor.Z_INDEX_INCREMENT) + 2);
      MultiBinding renderTransformBinding = this.CreateBinding(this._selectedComponent, this);
      ConvertorParameter target = new ConvertorParameter();
      target.Target = UserControlType.Control;
      target.TransformGroupData = this._selectedComponent.VisualTransformGroupView;
      renderTransformBinding.ConverterParameter = target;

      MultiBinding widthBinding = this.CreateWidthBinding(this._selectedComponent, UserControlType.Control);

      MultiBinding heightBinding = this.CreateHeightBinding(this._selectedComponent, UserControlType.Control);

      this._rotateVisualControl.RotateControlLayer.Visibility = Visibility.Visible;
      this._scaleVisualControl.ScaleControlLayer.Visibility = Visibility.Visible;
      // Stretchable components have their scale overlay placed by DrawRectangle with fixed values
      // instead, so only non-stretchable ones are bound here.
      if (this._selectedComponent.AllowStretchingView == false)
      {
        try
        {
          // Existing bindings are removed before the new ones are set; any failure while clearing
          // is ignored.
          BindingOperations.ClearBinding(this._scaleVisualControl, FrameworkElement.WidthProperty);
          BindingOperations.ClearBinding(this._scaleVisualControl, FrameworkElement.HeightProperty);
          BindingOperations.ClearBinding(this._scaleVisualControl, FrameworkElement.RenderTransformProperty);
        }
        catch (Exception)
        {
        }

        this._scaleVisualControl.SetBinding(Canvas.WidthProperty, widthBinding);
        this._scaleVisualControl.SetBinding(Canvas.HeightProperty, heightBinding);
        this._scaleVisualControl.SetBinding(Canvas.RenderTransformProperty, renderTransformBinding);
      }
      ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AddVisualControls: end");
    }

    /// <summary>
    /// SizeConverter reads its inputs by position, so their order is the contract: width fraction,
    /// page width, border width, form width, stretch flag, X stretch, rotation X stretch, initial
    /// bounding width. AddBorder appends the border position as a ninth.
    /// </summary>
    private MultiBinding CreateWidthBinding(LayoutComponent layoutComponent, UserControlType type)
    {
      MultiBinding widthBinding = new MultiBinding() { Converter = new SizeConverter(), ConverterParameter = type };
      Binding widthViewBinding = new Binding();
      widthViewBinding.Source = layoutComponent;
      widthViewBinding.Path = new PropertyPath("WidthView");
      widthBinding.Bindings.Add(widthViewBinding);

      Binding pageWidthBinding = new Binding();
      pageWidthBinding.Source = layoutComponent;
      pageWidthBinding.Path = new PropertyPath("PageWidthView");
      widthBinding.Bindings.Add(pageWidthBinding);

      Binding borderBinding = new Binding();
      borderBinding.Source = this;
      borderBinding.Path = new PropertyPath("SelectedBorderWidth");
      widthBinding.Bindings.Add(borderBinding);

      Binding formWidthBinding = new Binding();
      formWidthBinding.Source = layoutComponent;
      formWidthBinding.Path = new PropertyPath("FormWidthView");
      widthBinding.Bindings.Add(formWidthBinding);

      Binding allowStretchingBinding = new Binding();
      allowStretchingBinding.Source = layoutComponent;
      allowStretchingBinding.Path = new PropertyPath("AllowStretchingView");
      allowStretchingBinding.Mode = BindingMode.OneWay;
      widthBinding.Bindings.Add(allowStretchingBinding);

      Binding xStretchingBinding = new Binding();
      xStretchingBinding.Source = layoutComponent;
      xStretchingBinding.Path = new PropertyPath("XStretchingView");
      widthBinding.Bindings.Add(xStretchingBinding);

      Binding rotXStretchingBinding = new Binding();
      rotXStretchingBinding.Source = layoutComponent;
      rotXStretchingBinding.Path = new PropertyPath("RotationXStretchingView");
      widthBinding.Bindings.Add(rotXStretchingBinding);

      Binding initialWidthBinding = new Binding();
      initialWidthBinding.Source = layoutComponent;
      initialWidthBinding.Path = new PropertyPath("InitialBoundingRectangleWidth");
      widthBinding.Bindings.Add(initialWidthBinding);

      return widthBinding;
    }

    /// <summary>
    /// Height counterpart of CreateWidthBinding, with the same positions filled by the height and Y
    /// properties.
    /// </summary>
    private MultiBinding CreateHeightBinding(LayoutComponent layoutComponent, UserControlType type)
    {
      MultiBinding heightBinding = new MultiBinding() { Converter = new SizeConverter(), ConverterParameter = type };
      Binding heightViewBinding = new Binding();
      heightViewBinding.Source = layoutComponent;
      heightViewBinding.Path = new PropertyPath("HeightView");
      heightBinding.Bindings.Add(heightViewBinding);

      Binding pageHeightBinding = new Binding();
      pageHeightBinding.Source = layoutComponent;
      pageHeightBinding.Path = new PropertyPath("PageHeightView");
      heightBinding.Bindings.Add(pageHeightBinding);

      Binding borderBinding = new Binding();
      borderBinding.Source = this;
      borderBinding.Path = new PropertyPath("SelectedBorderWidth");
      heightBinding.Bindings.Add(borderBinding);

      Binding formHeightBinding = new Binding();
      formHeightBinding.Source = layoutComponent;
      formHeightBinding.Path = new PropertyPath("FormHeightView");
      heightBinding.Bindings.Add(formHeightBinding);

      Binding allowStretchingBinding = new Binding();
      allowStretchingBinding.Source = layoutComponent;
      allowStretchingBinding.Path = new PropertyPath("AllowStretchingView");
      allowStretchingBinding.Mode = BindingMode.OneWay;
      heightBinding.Bindings.Add(allowStretchingBinding);

      Binding yStretchingBinding = new Binding();
      yStretchingBinding.Source = layoutComponent;
      yStretchingBinding.Path = new PropertyPath("YStretchingView");
      heightBinding.Bindings.Add(yStretchingBinding);

      Binding rotYStretchingBinding = new Binding();
      rotYStretchingBinding.Source = layoutComponent;
      rotYStretchingBinding.Path = new PropertyPath("RotationYStretchingView");
      heightBinding.Bindings.Add(rotYStretchingBinding);

      Binding initialHeightBinding = new Binding();
      initialHeightBinding.Source = layoutComponent;
      initialHeightBinding.Path = new PropertyPath("InitialBoundingRectangleHeight");
      heightBinding.Bindings.Add(initialHeightBinding);

      return heightBinding;
    }

    /// <summary>
    /// Rebinds the scale overlay to the selected component after stretching is switched off; Redraw
    /// clears the old bindings before calling it.
    /// </summary>
    private void SetNonStretchingBinding()
    {
      this._scaleVisualControl.DataContext = this._selectedComponent;

      MultiBinding renderTransformBinding = this.CreateBinding(this._selectedComponent, this);
      ConvertorParameter target = new ConvertorParameter();
      target.Target = UserControlType.Control;
      target.TransformGroupData = this._selectedComponent.VisualTransformGroupView;
      renderTransformBinding.ConverterParameter = target;
      this._scaleVisualControl.SetBinding(Canvas.RenderTransformProperty, renderTransformBinding);

      this._scaleVisualControl.SetBinding(Canvas.WidthProperty, this.CreateWidthBinding(this._selectedComponent, UserControlType.Control));

      this._scaleVisualControl.SetBinding(Canvas.HeightProperty, this.CreateHeightBinding(this._selectedComponent, UserControlType.Control));
    }

    /// <summary>
    /// Creates the preview grid for a new object according to its preset type. It adds the grid to
    /// the page as the selected grid and gives it mouse handlers, a hit-test layer and a border. It
    /// then registers the grid in PreviewData and computes its initial size and bounding box. Any
    /// exception is logged, and the object may then be left partly added.
    /// </summary>
    public void AddNewObjectPreview(LayoutComponent layoutComponent, Preset preset, WAFramework.Component component)
    {
      ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AddNewObjectPreview: start");
      try
      {
        // The preview is generated from this preset, so it is assigned before GetPreview.
        component.CurrentPreset = preset;
        var grid = new GridContainer();
        if (preset is TextWatermarksPreset)
        {
          ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AddNewObjectPreview: start for text watermark : " + preset.Id.ToString());
          grid.ObjectType = ObjectType.TextWatermark;
          ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AddNewObjectPreview: before getting preview");
          // These types call GetPreview(-1, -1); overlays and content receive the form size
          // instead.
          TextFormatter preview = component.GetPreview(-1, -1) as TextFormatter;
          ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AddNewObjectPreview: after getting preview");
          // Text is as tall as its minimum height and as wide as its geometry or its minimum
          // width, whichever is larger.
          grid.Height = preview.MinHeight;
          grid.Width = Math.Max(preview.TextGeometry.Bounds.Width, preview.MinWidth);
          ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AddNewObjectPreview: after setting size ");
          grid.Children.Add(preview);
          ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AddNewObjectPreview: end for text watermark : " + preset.Id.ToString());
        }
        else if (preset is ImageWatermarksPreset)
        {
          ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AddNewObjectPreview: start for image watermark : " + preset.Id.ToString());
          grid.ObjectType = ObjectType.ImageWatermark;
          bool imageSet = false;
          string imagePath = null;
          // With no image file, the view is pointed at the default image for GetPreview and set
          // back to its old value right after.
          if ((component.CurrentPreset as ImageWatermarksPreset).ImageFile == null || (component.CurrentPreset as ImageWatermarksPreset).ImageFile.Length == 0)
          {
            imagePath = (component as ImageWatermarksComponent).ImageFileView;
            (component as ImageWatermarksComponent).ImageFileView = this._layoutEditor.LayoutEditorData.GetFilesPath() + "\\DefaultFiles\\default.png";
            imageSet = true;
          }
          ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AddNewObjectPreview: before getting preview");
          Image preview = component.GetPreview(-1, -1) as Image;
          ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AddNewObjectPreview: after getting preview");
          if (imageSet)
          {
            (component as ImageWatermarksComponent).ImageFileView = imagePath;
          }
          // The image takes its source's natural size.
          preview.Height = preview.Source.Height;
          preview.Width = preview.Source.Width;
          ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AddNewObjectPreview: after setting size");
          // A WPF element can have only one parent, so an image still inside another grid is freed
          // by clearing that grid.
          if (preview.Parent != null)
          {
            (preview.Parent as GridContainer).Children.Clear();
          }

          grid.Height = preview.Height;
          grid.Width = preview.Width;
          grid.Children.Add(preview);
          ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AddNewObjectPreview: end for image watermark : " + preset.Id.ToString());
        }
        else if (preset is SignaturesPreset)
        {
          ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AddNewObjectPreview: start for signature : " + preset.Id.ToString());
          grid.ObjectType = ObjectType.Signature;
          bool imageSet = false;
          string imagePath = null;
          if ((component.CurrentPreset as SignaturesPreset).ImageFileName == null || (component.CurrentPreset as SignaturesPreset).ImageFileName.Length == 0)
          {
            imagePath = (component as SignaturesComponent).ImageFileNameView;
            (component as SignaturesComponent).ImageFileNameView = this._layoutEditor.LayoutEditorData.GetFilesPath() + "\\DefaultFiles\\default.png";
            imageSet = true;
          }
          ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AddNewObjectPreview: before getting preview");
          PreviewAtom preview = component.GetPreview(-1, -1) as PreviewAtom;
          ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AddNewObjectPreview: after getting preview");
          if (imageSet)
          {
            (component as SignaturesComponent).ImageFileNameView = imagePath;
          }
          grid.Height = preview.Height;
          grid.Width = preview.Width;
          ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AddNewObjectPreview: after setting size");
          grid.Children.Add(preview);
          ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AddNewObjectPreview: end for signature : " + preset.Id.ToString());
        }
        else if (preset is OverlaysPreset)
        {
          ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AddNewObjectPreview: start for overlay : " + preset.Id.ToString());
          grid.ObjectType = ObjectType.Overlay;
          ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AddNewObjectPreview: before getting preview");
          // Overlays and content come back as ready GridContainers sized for the form, replacing
          // the empty grid created above.
          grid = component.GetPreview(_formWidth, _formHeight) as GridContainer;
          ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AddNewObjectPreview: after getting preview");
        }
        else if (preset is ContentPreset)
        {
          ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AddNewObjectPreview: start for content : " + preset.Id.ToString());
          grid.ObjectType = ObjectType.Content;
          ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AddNewObjectPreview: before getting preview");
          grid = component.GetPreview(_formWidth, _formHeight) as GridContainer;
          ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AddNewObjectPreview: after getting preview");
        }

        // Presets of any other type reach this point with the empty grid.
        this.Page.Children.Add(grid);
        ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AddNewObjectPreview: after adding preview");
        grid.MouseLeftButtonDown += this.SelectedObjectMouseLeftButtonDown;
        grid.MouseMove += this.SelectedObjectMouseMove;
        grid.MouseLeftButtonUp += this.SelectedObjectMouseLeftButtonUp;
        // A white border at 0.01 opacity fills the grid, so clicks on transparent parts of the
        // preview still hit the grid and reach its handlers.
        var boundingBox = new Border();
        boundingBox.Background = Brushes.White;
        boundingBox.Opacity = 0.01d;
        grid.Children.Add(boundingBox);
        this._selectedObject = grid;
        ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AddNewObjectPreview: after setting it as selected object");

        // AddBorder runs before the PreviewData entry exists, so its returned rectangle goes into
        // the new entry directly.
        Rectangle border = this.AddBorder(layoutComponent);
        this.PreviewData.Add(new PreviewData { PreviewGrid = grid, PreviewComponent = layoutComponent, PreviewBorder = border });

        // Needs the entry just added, since it looks the component up by grid.
        this.SetObjectInitialDimensions(grid);
        ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AddNewObjectPreview: after setting initial size");
        layoutComponent.BoundingRectangleWidthView = Utils.GetBoundingRectangleWidth(layoutComponent.WidthView * this.Page.Width, layoutComponent.HeightView * Page.Height, layoutComponent.RotationView);
        layoutComponent.BoundingRectangleHeightView = Utils.GetBoundingRectangleHeight(layoutComponent.WidthView * this.Page.Width, layoutComponent.HeightView * Page.Height, layoutComponent.RotationView);
        ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AddNewObjectPreview: after setting bounding rectangle");
      }
      catch (Exception ex)
      {
        ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "AddNewObjectPreview: exception " + ex.Message);
      }
    }

    /// <summary>
    /// Checks mouse position against the corners of the bounding rectangle.
    /// </summary>
    /// <param name="mouseX">
    /// The mouse X position.
    /// </param>
    /// <param name="mouseY">
    /// The mouse Y position.
    /// </param>
    private bool CheckMouseClickLocation(double mouseX, double mouseY)
    {
      // Tests a click against the scale handles first and then the rotate control. A hit records
      // the position, captures the mouse on the selected grid, sets _state and returns true, so
      // the caller keeps the current selection.
      bool mouseOnMarker = false;
      if (this._selectedObject != null)
      {
        // Any failure inside, such as a handle not yet under PageWithMargins in the visual tree,
        // is swallowed by the catch below and counts as no hit.
        try
        {
          foreach (Ellipse ellipse in this._scaleVisualControl.ScaleControlLayer.Children)
          {
            Point ellipsePosition = ellipse.TransformToAncestor(this.PageWithMargins).Transform(new Point(0, 0));
            // Distance from the click to the handle's centre. Example: centre (100,50) and click
            // (112,59) give sqrt(144 + 81) = 15, within 20, so that handle is grabbed.
            double distance = Math.Sqrt(Math.Pow(mouseX - (ellipsePosition.X + (ellipse.Width / 2)), 2) + Math.Pow(mouseY - (ellipsePosition.Y + (ellipse.Height / 2)), 2));

            if (distance <= this.MAX_DISTANCE_TO_SCALE_CONTROL)
            {
              this._mouseOldPositionX = mouseX;
              this._mouseOldPositionY = mouseY;
              this._selectedObject.CaptureMouse();

              _state = ObjectTransformState.Scale;
              this._scaleEllipse = ellipse;

              this._scaleVisualControl.HideTransformControl(); // We should show the scale control only if it s enabled
              if (_operationMode == OperationMode.Transform)
              {
                this._scaleVisualControl.ShowTransformControl();
              }

              mouseOnMarker = true;
              break;
            }
          }

          if (!mouseOnMarker)
          {
            Point rotateControlPosition = this._rotateVisualControl.TransformToAncestor(this.PageWithMargins).Transform(new Point(0, 0));
            double distance = Math.Sqrt(Math.Pow(mouseX - (rotateControlPosition.X + (this._rotateVisualControl.Width / 2)), 2) + Math.Pow(mouseY - (rotateControlPosition.Y + (this._rotateVisualControl.Height / 2)), 2));
            if (distance <= this.MAX_DISTANCE_TO_ROTATE_CONTROL)
            {
              // The rotate overlay is shown again only in Transform mode with rotation enabled.
              this._rotateVisualControl.HideTransformControl();
              if (this._layoutEditor.IsRotationEnabled && _operationMode == OperationMode.Transform)
              {
                this._rotateVisualControl.ShowTransformControl();
              }

              this._mouseOldPositionX = mouseX;
              this._mouseOldPositionY = mouseY;
              this._selectedObject.CaptureMouse();

              _state = ObjectTransformState.Rotate;
              mouseOnMarker = true;
            }
          }
        }
        catch (Exception)
        {
        }
      }

      return mouseOnMarker;
    }

    /// <summary>
    /// Re-measures the component behind a grid and recomputes its page and form data and its
    /// bounding box. The initial bounding box is recorded only while both initial values are zero,
    /// so later calls keep the first one. The grid must already be in PreviewData, or the component
    /// lookup returns null and the next line throws.
    /// </summary>
    public void SetObjectInitialDimensions(GridContainer selectedGrid)
    {
      ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "SetObjectInitialDimensions: start");
      LayoutComponent previewComponent = this.GetPreviewComponent(selectedGrid);
      ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "SetObjectInitialDimensions: after getting preview component");
      previewComponent._modifyInWorkspace = true;
      // Natural fractions come first, since the bounding box below is computed from the resulting
      // WidthView and HeightView.
      this.SetObjectNewSize(previewComponent);
      ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "SetObjectInitialDimensions: after setting object new size");

      previewComponent.PageHeightView = this.Page.Height;
      previewComponent.PageWidthView = this.Page.Width;
      previewComponent.FormWidthView = FormWidth;
      previewComponent.FormHeightView = FormHeight;

      previewComponent.BoundingRectangleHeightView = Utils.GetBoundingRectangleHeight(previewComponent.WidthView * this.Page.Width, previewComponent.HeightView * this.Page.Height, previewComponent.RotationView);
      previewComponent.BoundingRectangleWidthView = Utils.GetBoundingRectangleWidth(previewComponent.WidthView * this.Page.Width, previewComponent.HeightView * this.Page.Height, previewComponent.RotationView);

      // The temp copies start equal to the initial values.
      if (previewComponent.InitialBoundingRectangleWidth == 0 && previewComponent.InitialBoundingRectangleHeight == 0)
      {
        previewComponent.InitialBoundingRectangleWidth = previewComponent.BoundingRectangleWidthView;
        previewComponent.InitialBoundingRectangleHeight = previewComponent.BoundingRectangleHeightView;
        previewComponent.TempInitialBoundingRectangleWidth = previewComponent.BoundingRectangleWidthView;
        previewComponent.TempInitialBoundingRectangleHeight = previewComponent.BoundingRectangleHeightView;
      }

      previewComponent._modifyInWorkspace = false;
      ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "SetObjectInitialDimensions: end");
    }

    /// <summary>
    /// Unlike SetObjectInitialDimensions, it overwrites the initial bounding box with the current
    /// one unconditionally. The form-change methods call it after regenerating a content preview.
    /// </summary>
    public void SetObjectBoundingInitialDimensions(LayoutComponent component)
    {
      component._modifyInWorkspace = true;

      component.InitialBoundingRectangleWidth = component.BoundingRectangleWidthView;
      component.InitialBoundingRectangleHeight = component.BoundingRectangleHeightView;
      component.TempInitialBoundingRectangleWidth = component.BoundingRectangleWidthView;
      component.TempInitialBoundingRectangleHeight = component.BoundingRectangleHeightView;

      component._modifyInWorkspace = false;
    }

    /// <summary>
    /// draws a rectangle around the selected object.
    /// </summary>
    /// <param name="width">
    /// The width.
    /// </param>
    /// <param name="height">
    /// The height.
    /// </param>
    internal void DrawRectangle(double width, double height)
    {
      // Draws or moves the two outline rectangles around the selected component. Zero or negative
      // sizes draw nothing.
      if (width > 0 && height > 0)
      {
        // Stretch factors enlarge the outline. Their absolute value is used, so a negative factor
        // still gives a positive size.
        width = width * Math.Abs(this._selectedComponent.XStretchingView);
        height = height * Math.Abs(this._selectedComponent.YStretchingView);

        width = width * this._selectedComponent.RotationXStretchingView;
        height = height * this._selectedComponent.RotationYStretchingView;

        // Created on the first selection only, together with the dash timer.
        if (_boundingRectangle == null)
        {
          _boundingRectangle = new Rectangle { Height = height, Width = width, StrokeDashArray = this._boundingRectangleFirstDashArray, Stroke = Brushes.Black, StrokeThickness = 1, Name = "_boundingRectangle" };
          this.RegisterName(_boundingRectangle.Name, _boundingRectangle);
          this.Page.Children.Add(_boundingRectangle);
          // One level above all components' z-range, so no object covers the outline.
          Panel.SetZIndex(_boundingRectangle, (this._layoutEditor.LayoutEditorComponents.Count * this._layoutEditor.Z_INDEX_INCREMENT) + 1);
          this._rectTimer = new DispatcherTimer();
          this._rectTimer.Tick += this.BoundingRectangleTimer_Tick;
          this._rectTimer.Interval = new TimeSpan(0, 0, 0, 0, 350);
          this._rectTimer.Start();
        }
        else
        {
          _boundingRectangle.Height = height;
          _boundingRectangle.Width = width;
          // Put back on the page if something removed it, with its z-index set again.
          if (!this.Page.Children.Contains(_boundingRectangle))
          {
            this.Page.Children.Add(_boundingRectangle);
            Panel.SetZIndex(_boundingRectangle, (this._layoutEditor.LayoutEditorComponents.Count * this._layoutEditor.Z_INDEX_INCREMENT) + 1);
          }
        }

        if (this._boundingWhiteRectangle == null)
        {
          this._boundingWhiteRectangle = new Rectangle { Height = height, Width = width, StrokeDashArray = this._boundingRectangleThirdDashArray, Stroke = Brushes.White, StrokeThickness = 1, Name = "_boundingWhiteRectangle" };
          this.RegisterName(this._boundingWhiteRectangle.Name, this._boundingWhiteRectangle);
          this.Page.Children.Add(this._boundingWhiteRectangle);
          Panel.SetZIndex(this._boundingWhiteRectangle, (this._layoutEditor.LayoutEditorComponents.Count * this._layoutEditor.Z_INDEX_INCREMENT) + 1);
        }
        else
        {
          this._boundingWhiteRectangle.Height = height;
          this._boundingWhiteRectangle.Width = width;

          if (!this.Page.Children.Contains(this._boundingWhiteRectangle))
          {
            this.Page.Children.Add(this._boundingWhiteRectangle);
            Panel.SetZIndex(this._boundingWhiteRectangle, (this._layoutEditor.LayoutEditorComponents.Count * this._layoutEditor.Z_INDEX_INCREMENT) + 1);
          }
        }

        // Utils returns the object's centre with y measured from the bottom of the page, hence
        // Page.Height - y. The rectangles are moved so that centre is their middle. Example: page
        // 800 high, centre (300,500), box 100 x 60 gives the offset (250, 270).
        Point position = Utils.GetObjectPosition(this._selectedComponent, PageWidth, PageHeight, HorizontalAnchorTypeView, VerticalAnchorTypeView);
        TranslateTransform transform = new TranslateTransform((position.X) - (width / 2), Page.Height - (position.Y) - (height / 2));
        _boundingRectangle.RenderTransform = transform;
        this._boundingWhiteRectangle.RenderTransform = transform;
        // For stretchable components the scale overlay follows the outline directly instead of
        // through bindings.
        if (_selectedComponent.AllowStretchingView == true)
        {
          try
          {
            BindingOperations.ClearBinding(_scaleVisualControl, FrameworkElement.WidthProperty);
            BindingOperations.ClearBinding(_scaleVisualControl, FrameworkElement.HeightProperty);
            BindingOperations.ClearBinding(_scaleVisualControl, FrameworkElement.RenderTransformProperty);
          }
          catch (Exception)
          {
          }
          this._scaleVisualControl.RenderTransform = transform;
          this._scaleVisualControl.Height = height;
          this._scaleVisualControl.Width = width;
          this._scaleVisualControl.BorderThickness = new Thickness(0);
          Panel.SetZIndex(this._scaleVisualControl, (this._layoutEditor.LayoutEditorComponents.Count * this._layoutEditor.Z_INDEX_INCREMENT) + 1);

          Panel.SetZIndex(this._rotateVisualControl, (this._layoutEditor.LayoutEditorComponents.Count * this._layoutEditor.Z_INDEX_INCREMENT) + 2);
        }
        // The rotate overlay is placed 30 DIPs left of and above the object's centre.
        TranslateTransform controlsTransform = new TranslateTransform((position.X) - 30, Page.Height - (position.Y) - 30);
        this._rotateVisualControl.RenderTransform = controlsTransform;
      }
    }

    /// <summary>
    /// the mouse down event handler of the selected object.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The event arguments.
    /// </param>
    private void SelectedObjectMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // In Select mode a click changes the selection unless it lands on a handle of the current
      // selection, which CheckMouseClickLocation has then already grabbed.
      if (_operationMode == OperationMode.Select)
      {
        if (this._selectedComponent == null || this.CheckMouseClickLocation(e.GetPosition(this.Page).X, e.GetPosition(this.Page).Y) == false)
        {
          this._selectedObject = sender as GridContainer;
          this._selectedComponent = this.GetPreviewComponent(this._selectedObject);
          this.SelectObject(this._selectedComponent);
        }
      }

      if (_operationMode == OperationMode.Transform && this._selectedObject != null)
      {
        // Transform mode acts only on clicks inside the axis-aligned bounding box centred on the
        // object's position.
        Point objectPosition = Utils.GetObjectPosition(this._selectedComponent, PageWidth, PageHeight, HorizontalAnchorTypeView, VerticalAnchorTypeView);
        double mouseX = e.GetPosition(this.Page).X;
        double mouseY = e.GetPosition(this.Page).Y;

        if (mouseX >= objectPosition.X - (Utils.GetBoundingRectangleWidth(this._selectedComponent.WidthView * this.Page.Width, this._selectedComponent.HeightView * this.Page.Height, this._selectedComponent.RotationView) / 2) && mouseX <= objectPosition.X + (Utils.GetBoundingRectangleWidth(this._selectedComponent.WidthView * this.Page.Width, this._selectedComponent.HeightView * this.Page.Height, this._selectedComponent.RotationView) / 2) &&
          mouseY >= this.PageHeight - (objectPosition.Y) - (Utils.GetBoundingRectangleHeight(this._selectedComponent.WidthView * this.Page.Width, this._selectedComponent.HeightView * this.Page.Height, this._selectedComponent.RotationView) / 2) && mouseY <= this.PageHeight - (objectPosition.Y) + (Utils.GetBoundingRectangleHeight(this._selectedComponent.WidthView * this.Page.Width, this._selectedComponent.HeightView * this.Page.Height, this._selectedComponent.RotationView) / 2))
        {
          this._mouseOldPositionX = e.GetPosition(this.Page).X;
          this._mouseOldPositionY = e.GetPosition(this.Page).Y;
          this._selectedObject.CaptureMouse();

          // A fresh drag becomes a translation when translation is enabled. Its start point goes
          // into a MoveAction whose end point the mouse-up handler fills in.
          if (_state == ObjectTransformState.None && this._layoutEditor.IsTranslationEnabled)
          {
            _state = ObjectTransformState.Translate;

            MoveAction action = new MoveAction();
            action.LayoutComponent = this._selectedComponent;
            action.StartPoint = new Point(this._mouseOldPositionX, this._mouseOldPositionY);
            this.AddAction(action);

            Mouse.OverrideCursor = Cursors.SizeAll;
          }
          else if (_state == ObjectTransformState.Translate && this._layoutEditor.IsTranslationEnabled)
          {
            // A translation already started by the translate overlay only gets the move cursor.
            Mouse.OverrideCursor = Cursors.SizeAll;
          }

          // Rotation and scale undo entries are recorded by the overlay handlers, so only the
          // cursor changes here.
          if (_state == ObjectTransformState.Rotate || _state == ObjectTransformState.None)
          {
            if (this._layoutEditor.IsRotationEnabled)
            {
              Mouse.OverrideCursor = Cursors.UpArrow;
            }
          }

          if (_state == ObjectTransformState.Scale)
          {
            if (this._layoutEditor.IsScaleEnabled)
            {
              Mouse.OverrideCursor = this._scaleEllipse.Cursor;
            }
          }
        }
      }
    }

    /// <summary>
    /// the mouse move event handler of the selected object.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The event arguments.
    /// </param>
    private void SelectedObjectMouseMove(object sender, MouseEventArgs e)
    {
      // Applies one step of the current drag, in Transform mode only.
      if (this._selectedObject != null && _operationMode == OperationMode.Transform && _state != ObjectTransformState.None)
      {
        // Changes made during a drag are not recorded by Redraw; the mouse-up handler finalises a
        // single entry instead.
        this._selectedComponent._modifyInWorkspace = true;
        this._mouseNewPositionX = e.GetPosition(this.Page).X;
        this._mouseNewPositionY = e.GetPosition(this.Page).Y;
        if (_state == ObjectTransformState.Translate && this._layoutEditor.IsTranslationEnabled)
        {
          Utils.Translate(this._selectedComponent, ref this._mouseOldPositionX, ref this._mouseOldPositionY, this._mouseNewPositionX, this._mouseNewPositionY);
        }
        else if (_state == ObjectTransformState.Rotate && this._layoutEditor.IsRotationEnabled)
        {
          Utils.Rotate(this._selectedComponent, this._mouseNewPositionX, this._mouseNewPositionY, this._mouseOldPositionX, this._mouseOldPositionY, PageWidth, PageHeight, HorizontalAnchorTypeView, VerticalAnchorTypeView);
        }
        else if (_state == ObjectTransformState.Scale && this._layoutEditor.IsScaleEnabled)
        {
          // Page y grows downward while object positions count from the bottom, so the vertical
          // increment is negated. Example: moving the mouse 10 DIPs up gives incrementY = +10.
          double incrementX = this._mouseNewPositionX - this._mouseOldPositionX;
          double incrementY = -(this._mouseNewPositionY - this._mouseOldPositionY);
          string ellipseName = _scaleEllipse.Name;
          Utils.Scale(this._selectedComponent, ellipseName, incrementX, incrementY, this.Page.Width, this.Page.Height, this);
          this.DrawRectangle(this._selectedComponent.BoundingRectangleWidthView, this._selectedComponent.BoundingRectangleHeightView);
        }

        // Each move is measured from the previous one, not from the start of the drag.
        this._mouseOldPositionX = this._mouseNewPositionX;
        this._mouseOldPositionY = this._mouseNewPositionY;
        this._selectedComponent._modifyInWorkspace = false;
      }
    }

    /// <summary>
    /// the mouse up event handler of the selected object.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The event arguments.
    /// </param>
    private void SelectedObjectMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      // Ends a drag. It completes or discards the last undo entry if that entry matches the drag
      // type, then releases capture and resets the drag state. Only the last entry is examined.
      if (this._selectedObject != null)
      {
        Mouse.OverrideCursor = Cursors.Arrow;

        if (this.ActionList.Count > 0 && this.ActionList[this.ActionList.Count - 1] is MoveAction && _operationMode == OperationMode.Transform && this._layoutEditor.IsTranslationEnabled)
        {
          Point point = new Point(e.GetPosition(this.Page).X, e.GetPosition(this.Page).Y);
          // A translation with no travel at all is dropped from the history and the index is
          // stepped back.
          if (Math.Sqrt(Math.Pow(point.X - ((this.ActionList[this.ActionList.Count - 1] as MoveAction).StartPoint).X, 2) + Math.Pow(point.Y - ((this.ActionList[this.ActionList.Count - 1] as MoveAction).StartPoint).Y, 2)) > 0)
          {
            (this.ActionList[this.ActionList.Count - 1] as MoveAction).EndPoint = point;
          }
          else
          {
            this.ActionList.RemoveAt(this.ActionList.Count - 1);
            this.ActionIndex--;
          }
        }
        else if (this.ActionList.Count > 0 && this.ActionList[this.ActionList.Count - 1] is RotateAction && _operationMode == OperationMode.Transform && this._layoutEditor.IsRotationEnabled)
        {
          // The rotation recorded is the start angle minus the end angle around the object's
          // centre, in degrees. Example: start right of the centre (0°) and end straight below it
          // (90° with y pointing down) give -90.
          Point objectPositionOnPage = Utils.GetObjectPosition(this._selectedComponent, PageWidth, PageHeight, HorizontalAnchorTypeView, VerticalAnchorTypeView);
          Point objectCenter = new Point(objectPositionOnPage.X, this.Page.Height - (objectPositionOnPage.Y));
          Point point = new Point(e.GetPosition(this.Page).X, e.GetPosition(this.Page).Y);
          double startAngle = Math.Atan2(point.Y - objectCenter.Y, point.X - objectCenter.X);
          double rotation = (Math.Atan2(((this.ActionList[this.ActionList.Count - 1] as RotateAction).StartPoint).Y - objectCenter.Y, ((this.ActionList[this.ActionList.Count - 1] as RotateAction).StartPoint).X - objectCenter.X) * 180 / Math.PI) - (startAngle * 180 / Math.PI);

          // Rotations of 0.1° or less are dropped.
          if (Math.Abs(rotation) > 0.1)
          {
            (this.ActionList[this.ActionList.Count - 1] as RotateAction).Rotation = rotation;
          }
          else
          {
            this.ActionList.RemoveAt(this.ActionList.Count - 1);
            this.ActionIndex--;
          }
        }
        else if (this.ActionList.Count > 0 && this.ActionList[this.ActionList.Count - 1] is ScaleAction && _operationMode == OperationMode.Transform && this._layoutEditor.IsScaleEnabled)
        {
          Point point = new Point(e.GetPosition(this.Page).X, e.GetPosition(this.Page).Y);
          // A scale drag with travel gets its end point, and PreviousAspectRatio stays true only
          // if aspect ratio was on at the start and is off now.
          if (Math.Sqrt(Math.Pow(point.X - ((this.ActionList[this.ActionList.Count - 1] as ScaleAction).StartPoint).X, 2) + Math.Pow(point.Y - ((this.ActionList[this.ActionList.Count - 1] as ScaleAction).StartPoint).Y, 2)) > 0)
          {
            (this.ActionList[this.ActionList.Count - 1] as ScaleAction).EndPoint = point;
            (this.ActionList[this.ActionList.Count - 1] as ScaleAction).PreviousAspectRatio = (this.ActionList[this.ActionList.Count - 1] as ScaleAction).PreviousAspectRatio && !this._selectedComponent.AspectRatioView;
          }
          else
          {
            this.ActionList.RemoveAt(this.ActionList.Count - 1);
            this.ActionIndex--;
          }
        }

        // The editor re-checks its undo index after the history changed. Capture and state are
        // then reset so the next mouse-down starts clean.
        this._layoutEditor.CheckActionIndex();
        this._selectedObject.ReleaseMouseCapture();
        this._mouseOldPositionX = double.MinValue;
        this._mouseOldPositionY = double.MinValue;
        _state = ObjectTransformState.None;
        Mouse.Capture(null);
      }
    }

    /// <summary>
    /// rotation controls mouse down event hndler.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The event arguments.
    /// </param>
    private void OnRotateControlsMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // Starts a rotate drag from the rotate overlay. _state and the cursor are set even outside
      // Transform mode or with rotation disabled, but the RotateAction, whose angle the mouse-up
      // handler fills in, is recorded only when both allow it.
      if (this._selectedObject != null)
      {
        this._mouseOldPositionX = e.GetPosition(this.Page).X;
        this._mouseOldPositionY = e.GetPosition(this.Page).Y;
        this._selectedObject.CaptureMouse();

        _state = ObjectTransformState.Rotate;
        Mouse.OverrideCursor = Cursors.UpArrow;

        if (_operationMode == OperationMode.Transform && this._layoutEditor.IsRotationEnabled)
        {
          RotateAction action = new RotateAction();
          action.LayoutComponent = this._selectedComponent;
          action.StartPoint = new Point(this._mouseOldPositionX, this._mouseOldPositionY);
          this.AddAction(action);
        }
      }
    }

    /// <summary>
    /// Starts a translate drag from the translate overlay; no undo entry is recorded here.
    /// </summary>
    private void OnTranslateControlsMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      if (this._selectedObject != null)
      {
        this._mouseOldPositionX = e.GetPosition(this.Page).X;
        this._mouseOldPositionY = e.GetPosition(this.Page).Y;
        this._selectedObject.CaptureMouse();
        _state = ObjectTransformState.Translate;
      }
    }

    /// <summary>
    /// Starts a scale drag from a handle. In Transform mode with scaling enabled, it records a
    /// ScaleAction with the handle's name, the page size and the aspect-ratio state at the start.
    /// </summary>
    private void OnScaleControlsMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      if (this._selectedObject != null)
      {
        this._mouseOldPositionX = e.GetPosition(this.Page).X;
        this._mouseOldPositionY = e.GetPosition(this.Page).Y;
        this._selectedObject.CaptureMouse();

        _state = ObjectTransformState.Scale;
        this._scaleEllipse = sender as Ellipse;
        Mouse.OverrideCursor = this._scaleEllipse.Cursor;

        // Whatever the branches below choose, the scale overlay ends up shown by the unconditional
        // call after them.
        this._rotateVisualControl.HideTransformControl();
        this._scaleVisualControl.HideTransformControl();

        if (this._layoutEditor.IsRotationEnabled && _operationMode == OperationMode.Transform)
        {
          this._rotateVisualControl.ShowTransformControl();
        }
        else if (!this._layoutEditor.IsRotationEnabled && _operationMode == OperationMode.Transform)
        {
          this._scaleVisualControl.ShowTransformControl();
        }

        this._scaleVisualControl.ShowTransformControl();

        if (_operationMode == OperationMode.Transform && this._layoutEditor.IsScaleEnabled)
        {
          ScaleAction action = new ScaleAction();
          action.Workspace = this;
          action.LayoutComponent = this._selectedComponent;
          action.StartPoint = new Point(this._mouseOldPositionX, this._mouseOldPositionY);
          action.SenderName = this._scaleEllipse.Name;
          action.PageWidth = this.Page.Width;
          action.PageHeight = this.Page.Height;
          action.PreviousAspectRatio = this._selectedComponent.AspectRatioView;
          this.AddAction(action);
        }
      }
    }

    /// <summary>
    /// The select object.
    /// </summary>
    /// <param name="selected">
    /// The selected.
    /// </param>
    public void SelectObject(LayoutComponent selected)
    {
      // Makes a component the current selection and syncs the editor with it. A component without
      // a grid is ignored apart from the log entry.
      ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "SelectObject: start");
      this._selectedObject = this.GetPreviewGrid(selected);

      if (this._selectedObject != null)
      {
        ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "SelectObject: not null object");
        this._selectedComponent = selected;

        // The editor's list selection follows the workspace selection.
        int selectedObjectIndex = this._layoutEditor.GetIndexOfComponent(selected);
        this._layoutEditor.selectedLayoutObjects.SelectedIndex = selectedObjectIndex;
        this._layoutEditor.selectedLayoutObjects.SelectedItem = this._layoutEditor.LayoutEditorComponents[selectedObjectIndex];
        this._layoutEditor.LayoutAtomsPanel.DataContext = this._selectedComponent;
        this.AddVisualControls();
        // The outline is drawn first, then the dash timer restarts, since it stops itself whenever
        // nothing is selected.
        this.DrawRectangle(this._selectedComponent.BoundingRectangleWidthView, this._selectedComponent.BoundingRectangleHeightView);

        if (this._rectTimer != null)
        {
          this._rectTimer.Start();
        }

        if (this._selectedComponent.UseBorderView)
        {
          // The component's first border reference is selected in the border list.
          var border = (this._selectedComponent.CurrentPreset.References[Semantics.BORDER][0] as BordersPreset);
          this._layoutEditor.BorderComponent.SelectedPreset = Util.SelectPresetInList(this._layoutEditor.BorderComponent.Presets, border);
        }

        this._layoutEditor.BorderContainer.DataContext = this._selectedComponent;

        this._layoutEditor.EnableSideButtons(selectedObjectIndex);
        // Restrictions and info text depend on the preset type. Content presets then force
        // percentage sizes and disallow sizes in units.
        if (this._layoutEditor.LayoutEditorComponents[selectedObjectIndex].ActualPreset is ImageWatermarksPreset)
        {
          this._layoutEditor.ApplyObjectRestrictions(DropDownItemsType.ImageWatermark);
          this._layoutEditor.AdditionalInfo = "ImageWatermark";
        }
        else if (this._layoutEditor.LayoutEditorComponents[selectedObjectIndex].ActualPreset is TextWatermarksPreset)
        {
          this._layoutEditor.ApplyObjectRestrictions(DropDownItemsType.TextWatermark);
          this._layoutEditor.AdditionalInfo = "TextWatermark";
        }
        else if (this._layoutEditor.LayoutEditorComponents[selectedObjectIndex].ActualPreset is OverlaysPreset)
        {
          this._layoutEditor.ApplyObjectRestrictions(DropDownItemsType.Overlay);
          this._layoutEditor.AdditionalInfo = "Overlay";
        }
        else if (this._layoutEditor.LayoutEditorComponents[selectedObjectIndex].ActualPreset is SignaturesPreset)
        {
          this._layoutEditor.ApplyObjectRestrictions(DropDownItemsType.Signature);
          this._layoutEditor.AdditionalInfo = "Signature";
        }
        else
        {
          this._layoutEditor.ApplyObjectRestrictions(DropDownItemsType.None);
        }

        if (this._layoutEditor.LayoutEditorComponents[selectedObjectIndex].ActualPreset is ContentPreset)
        {
          this._selectedComponent.WidthPercentageCheckView = true;
          this._selectedComponent.HeightPercentageCheckView = true;
          this._selectedComponent.AllowSizeInUnits = false;
          this._layoutEditor.AdditionalInfo = "Content";
        }

        // Must follow the list selection above, since it reads SelectedIndex.
        this.EnablePagesDistributionAtom();

        // Snapshot of the border and page settings, used as the before values of the next undo
        // entries of those kinds.
        this.SetComponentPreviousValues();
      }
      else
      {
        ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "SelectObject: null object");
      }
    }

    private void SetComponentPreviousValues()
    {
      this.SelectedComponentPreviousUseBorder = this._selectedComponent.UseBorderView;
      this._selectedComponentPreviousBorderPosition = this._selectedComponent.BorderPositionView;
      this.SetPreviousPageSelection(this._selectedComponent);
    }

    /// <summary>
    /// Stores the page type, the ranges text and the combo that matches the type. That is the form
    /// combo for form pages, the orientation combo for portrait or landscape pages, and the page
    /// combo otherwise.
    /// </summary>
    private void SetPreviousPageSelection(LayoutComponent selectedComponent)
    {
      this._selectedComponentPreviousPageSelection = selectedComponent.PagesView;
      this._selectedComponentPreviousPagesRanges = selectedComponent.RangePagesView;

      if (selectedComponent.PagesView == PagesType.OnFormPage)
      {
        this._selectedComponentPreviousComboData = selectedComponent.SelectedShowOnFormView;
      }
      else if (selectedComponent.PagesView == PagesType.OnPortraitPages || selectedComponent.PagesView == PagesType.OnLandscapePages)
      {
        this._selectedComponentPreviousComboData = selectedComponent.SelectedShowOnOrientationView;
      }
      else
      {
        this._selectedComponentPreviousComboData = selectedComponent.SelectedShowOnPageView;
      }
    }

    /// <summary>
    /// Re-points undo entries at the current component instances after the editor's list is
    /// rebuilt. Add/delete entries are re-pointed at the current preset with the same Id. Entries
    /// for components no longer listed keep their old reference.
    /// </summary>
    public void RefreshActionList(Collection<LayoutItemTemplate> LayoutEditorComponents)
    {
      if (this.ActionList != null && this.ActionList.Count > 0)
      {
        foreach (Action action in this.ActionList)
        {
          // i can have actions for objects that are deleted so that's why i check (in case of undo)
          if (this._layoutEditor.GetIndexOfComponent(action.LayoutComponent) > -1)
          {
            action.LayoutComponent = this._layoutEditor.LayoutEditorComponents[this._layoutEditor.GetIndexOfComponent(action.LayoutComponent)].LayoutComponent;
          }
        }

        foreach (Action action in this.ActionList)
        {
          if (action is AddDeleteAction)
          {
            foreach (LayoutItemTemplate newItem in LayoutEditorComponents)
            {
              // Every matching item is assigned, so with duplicate Ids the last one wins.
              if ((action as AddDeleteAction).ObjectPreset.Id == newItem.ActualPreset.Id)
              {
                (action as AddDeleteAction).ObjectPreset = newItem.ActualPreset;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Enables the pages field for the selected preset and sets the static validation pattern.
    /// Content has no page choice; signatures accept one page number such as 3; others accept a
    /// list of numbers and ranges such as 1,3-5.
    /// </summary>
    private void EnablePagesDistributionAtom()
    {
      Preset preset = this._layoutEditor.LayoutEditorComponents[this._layoutEditor.selectedLayoutObjects.SelectedIndex].ActualPreset;

      if (preset is ContentPreset)
      {
        this._layoutEditor.PagesAtom.Enable(false);
      }
      else if (preset is SignaturesPreset)
      {
        PagesValidationRule.Pattern = "^[0-9]+$";
        this._layoutEditor.PagesAtom.Enable(true);
      }
      else
      {
        this._layoutEditor.PagesAtom.Enable(true);
        PagesValidationRule.Pattern = "^([0-9]+|[0-9]+-[0-9]+)(,([0-9]+|[0-9]+-[0-9]+))*$";
      }
    }

    /// <summary>
    /// Appends an undo entry. If entries exist past ActionIndex and the new one differs from the
    /// next of them, that redo tail is discarded; when it equals the next entry the tail is kept.
    /// Once MaxActionCount is reached the oldest entry is dropped. Example: [A,B,C,D] at index 1
    /// plus E gives [A,B,E] at index 2; with a maximum of 3, [A,B,C] plus D gives [B,C,D].
    /// </summary>
    public void AddAction(Action action)
    {
      if (this.ActionIndex >= -1 && this.ActionIndex + 1 < this.ActionList.Count && !action.IsEqualTo(this.ActionList[this.ActionIndex + 1]))
      {
        this.ActionList.RemoveRange(this.ActionIndex + 1, this.ActionList.Count - this.ActionIndex - 1);
      }

      if (this.ActionList.Count >= 1 && this.ActionList.Count >= this._layoutEditor.MaxActionCount)
      {
        this.ActionList.RemoveAt(0);
      }

      this.ActionList.Add(action);
      this.ActionIndex = this.ActionList.Count - 1;
    }

    /// <summary>
    /// redraw the selected object and the bounding rectangle
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="info"></param>
    public void Redraw(object sender, string info)
    {
      // Handles a property notification from a component. Most branches record an undo entry only
      // outside undo and redo, and only when the change did not come from the workspace itself
      // (_modifyInWorkspace). Many also require _finishedUpdate, an idle _state and the enabled
      // transforms, then let the editor re-check its undo index. Finally the selected component's
      // bounding box and outline are refreshed.
      if (info.Equals("RotationView"))
      {
        // Rotation is recorded only while no drag runs; a drag's rotation goes into the
        // RotateAction started by the rotate overlay.
        if (this._layoutEditor.undo == false && this._layoutEditor.redo == false && (sender as LayoutComponent)._modifyInWorkspace == false && _state == ObjectTransformState.None && this._layoutEditor.IsRotationEnabled)
        {
          RotateAction action = new RotateAction();
          action.LayoutComponent = sender as LayoutComponent;
          // Stores the rotation change since PreviousAngle.
          action.Rotation = (sender as LayoutComponent).RotationView - (sender as LayoutComponent).PreviousAngle;

          this.AddAction(action);
        }

        this._layoutEditor.CheckActionIndex();
      }
      else if (info.Equals("WidthView"))
      {
        // Width changes are recorded only after the component has finished updating, with no drag
        // running and scaling enabled.
        if ((sender as LayoutComponent)._finishedUpdate == true && _state == ObjectTransformState.None && this._layoutEditor.IsScaleEnabled)
        {
          if (this._layoutEditor.undo == false && this._layoutEditor.redo == false && (sender as LayoutComponent)._modifyInWorkspace == false)
          {
            // Non-stretchable objects store the width change; stretchable ones store the full
            // stretch factors from before and after.
            if ((sender as LayoutComponent).AllowStretchingView == false)
            {
              ResizeAction action = new ResizeAction();
              action.LayoutComponent = sender as LayoutComponent;
              action.ResizeProperty = ResizeProperty.Width;
              action.ResizeValue = (sender as LayoutComponent).WidthView - (sender as LayoutComponent).PreviousWidth;

              this.AddAction(action);
            }
            else
            {
              ResizeAction action = new ResizeAction
              {
                LayoutComponent = sender as LayoutComponent,
                UndoStretchingValues = new double[] {(sender as LayoutComponent).PreviousRotationXStretching, (sender as LayoutComponent).PreviousRotationYStretching, (sender as LayoutComponent).PreviousResizeXStretching, (sender as LayoutComponent).PreviousResizeYStretching },
                RedoStretchingValues = new double[] { (sender as LayoutComponent).RotationXStretchingView, (sender as LayoutComponent).RotationYStretchingView, (sender as LayoutComponent).XStretchingView, (sender as LayoutComponent).YStretchingView },
                ResizeProperty = ResizeProperty.Stretching
              };
              
              this.AddAction(action);
            }
          }

          this._layoutEditor.CheckActionIndex();
        }
      }
      else if (info.Equals("HeightView"))
      {
        // Height changes of stretchable objects are not recorded here; the width branch covers
        // them.
        if ((sender as LayoutComponent)._finishedUpdate == true && _state == ObjectTransformState.None && this._layoutEditor.IsScaleEnabled && ((sender as LayoutComponent).AllowStretchingView == false))
        {
          if (this._layoutEditor.undo == false && this._layoutEditor.redo == false && (sender as LayoutComponent)._modifyInWorkspace == false)
          {
            ResizeAction action = new ResizeAction();
            action.LayoutComponent = sender as LayoutComponent;
            action.ResizeProperty = ResizeProperty.Height;
            action.ResizeValue = (sender as LayoutComponent).HeightView - (sender as LayoutComponent).PreviousHeight;

            this.AddAction(action);
          }

          this._layoutEditor.CheckActionIndex();
        }
      }
      else if (info.Equals("UnitView"))
      {
        if ((sender as LayoutComponent).PreviousUnit != (sender as LayoutComponent).UnitView)
        {
          if (this._layoutEditor.undo == false && this._layoutEditor.redo == false && (sender as LayoutComponent)._modifyInWorkspace == false)
          {
            ChangeUnitAction action = new ChangeUnitAction();
            action.LayoutComponent = sender as LayoutComponent;
            // The entry keeps the unit to go back to.
            action.NewUnit = (sender as LayoutComponent).PreviousUnit;
            this.AddAction(action);

            this._layoutEditor.LayoutEditorData.SetPredefinedSelectedValue((sender as LayoutComponent).PredefinedSelectedValue);
          }

          this._layoutEditor.CheckActionIndex();
        }
      }
      else if (info.Equals("LeftAnchorCheckView"))
      {
        // Anchor toggles are recorded only when both scaling and translation are enabled.
        if ((sender as LayoutComponent)._finishedUpdate == true && this._layoutEditor.IsScaleEnabled && this._layoutEditor.IsTranslationEnabled)
        {
          if (this._layoutEditor.undo == false && this._layoutEditor.redo == false && (sender as LayoutComponent)._modifyInWorkspace == false)
          {
            ChangeAnchorAction action = new ChangeAnchorAction();
            action.LayoutComponent = sender as LayoutComponent;
            action.Anchor = AnchorType.Left;
            action.ChangeType = ChangeType.CheckUncheckAnchorUsage;

            this.AddAction(action);
          }

          this._layoutEditor.CheckActionIndex();
        }
      }
      else if (info.Equals("LeftAnchorValueView"))
      {
        // Value changes are skipped during drags, whose movement is recorded as a MoveAction or
        // ScaleAction instead.
        if ((sender as LayoutComponent)._finishedUpdate == true && _state == ObjectTransformState.None && this._layoutEditor.IsScaleEnabled && this._layoutEditor.IsTranslationEnabled)
        {
          if (this._layoutEditor.undo == false && this._layoutEditor.redo == false && (sender as LayoutComponent)._modifyInWorkspace == false)
          {
            ChangeAnchorAction action = new ChangeAnchorAction();
            action.LayoutComponent = sender as LayoutComponent;
            action.Anchor = AnchorType.Left;
            action.ChangeType = ChangeType.ChangeAnchorValue;
            // Stores the change of the anchor value since the stored previous value.
            action.AnchorValue = (sender as LayoutComponent).LeftAnchorValueView - (sender as LayoutComponent).PreviousLeftAnchorValue;

            this.AddAction(action);
          }

          this._layoutEditor.CheckActionIndex();
        }
      }
      else if (info.Equals("LeftAnchorPercentView"))
      {
        // Percent toggles need no _finishedUpdate, only the undo/redo, workspace and
        // enabled-transform checks.
        if (this._layoutEditor.undo == false && this._layoutEditor.redo == false && (sender as LayoutComponent)._modifyInWorkspace == false && this._layoutEditor.IsScaleEnabled && this._layoutEditor.IsTranslationEnabled)
        {
          ChangeAnchorAction action = new ChangeAnchorAction();
          action.LayoutComponent = sender as LayoutComponent;
          action.Anchor = AnchorType.Left;
          action.ChangeType = ChangeType.CheckUncheckPercentageUsage;

          this.AddAction(action);
        }

        this._layoutEditor.CheckActionIndex();
      }
      else if (info.Equals("RightAnchorCheckView"))
      {
        if ((sender as LayoutComponent)._finishedUpdate == true && this._layoutEditor.IsScaleEnabled && this._layoutEditor.IsTranslationEnabled)
        {
          if (this._layoutEditor.undo == false && this._layoutEditor.redo == false && (sender as LayoutComponent)._modifyInWorkspace == false)
          {
            ChangeAnchorAction action = new ChangeAnchorAction();
            action.LayoutComponent = sender as LayoutComponent;
            action.Anchor = AnchorType.Right;
            action.ChangeType = ChangeType.CheckUncheckAnchorUsage;

            this.AddAction(action);
          }

          this._layoutEditor.CheckActionIndex();
        }
      }
      else if (info.Equals("RightAnchorValueView"))
      {
        if ((sender as LayoutComponent)._finishedUpdate == true && _state == ObjectTransformState.None && this._layoutEditor.IsScaleEnabled && this._layoutEditor.IsTranslationEnabled)
        {
          if (this._layoutEditor.undo == false && this._layoutEditor.redo == false && (sender as LayoutComponent)._modifyInWorkspace == false)
          {
            ChangeAnchorAction action = new ChangeAnchorAction();
            action.LayoutComponent = sender as LayoutComponent;
            action.Anchor = AnchorType.Right;
            action.ChangeType = ChangeType.ChangeAnchorValue;
            action.AnchorValue = (sender as LayoutComponent).RightAnchorValueView - (sender as LayoutComponent).PreviousRightAnchorValue;

            this.AddAction(action);
          }

          this._layoutEditor.CheckActionIndex();
        }
      }
      else if (info.Equals("RightAnchorPercentView"))
      {
        if (this._layoutEditor.undo == false && this._layoutEditor.redo == false && (sender as LayoutComponent)._modifyInWorkspace == false && this._layoutEditor.IsScaleEnabled && this._layoutEditor.IsTranslationEnabled)
        {
          ChangeAnchorAction action = new ChangeAnchorAction();
          action.LayoutComponent = sender as LayoutComponent;
          action.Anchor = AnchorType.Right;
          action.ChangeType = ChangeType.CheckUncheckPercentageUsage;

          this.AddAction(action);
        }

        this._layoutEditor.CheckActionIndex();
      }
      else if (info.Equals("TopAnchorCheckView"))
      {
        // Top and bottom toggles test the enabled transforms in the inner condition, so
        // CheckActionIndex still runs whenever the update is finished.
        if ((sender as LayoutComponent)._finishedUpdate == true)
        {
          if (this._layoutEditor.undo == false && this._layoutEditor.redo == false && (sender as LayoutComponent)._modifyInWorkspace == false && this._layoutEditor.IsScaleEnabled && this._layoutEditor.IsTranslationEnabled)
          {
            ChangeAnchorAction action = new ChangeAnchorAction();
            action.LayoutComponent = sender as LayoutComponent;
            action.Anchor = AnchorType.Top;
            action.ChangeType = ChangeType.CheckUncheckAnchorUsage;

            this.AddAction(action);
          }

          this._layoutEditor.CheckActionIndex();
        }
      }
      else if (info.Equals("TopAnchorValueView"))
      {
        if ((sender as LayoutComponent)._finishedUpdate == true && _state == ObjectTransformState.None)
        {
          if (this._layoutEditor.undo == false && this._layoutEditor.redo == false && (sender as LayoutComponent)._modifyInWorkspace == false && this._layoutEditor.IsScaleEnabled && this._layoutEditor.IsTranslationEnabled)
          {
            ChangeAnchorAction action = new ChangeAnchorAction();
            action.LayoutComponent = sender as LayoutComponent;
            action.Anchor = AnchorType.Top;
            action.ChangeType = ChangeType.ChangeAnchorValue;
            action.AnchorValue = (sender as LayoutComponent).TopAnchorValueView - (sender as LayoutComponent).PreviousTopAnchorValue;

            this.AddAction(action);
          }

          this._layoutEditor.CheckActionIndex();
        }
      }
      else if (info.Equals("TopAnchorPercentView"))
      {
        if (this._layoutEditor.undo == false && this._layoutEditor.redo == false && (sender as LayoutComponent)._modifyInWorkspace == false && this._layoutEditor.IsScaleEnabled && this._layoutEditor.IsTranslationEnabled)
        {
          ChangeAnchorAction action = new ChangeAnchorAction();
          action.LayoutComponent = sender as LayoutComponent;
          action.Anchor = AnchorType.Top;
          action.ChangeType = ChangeType.CheckUncheckPercentageUsage;

          this.AddAction(action);
        }

        this._layoutEditor.CheckActionIndex();
      }
      else if (info.Equals("BottomAnchorCheckView"))
      {
        if ((sender as LayoutComponent)._finishedUpdate == true)
        {
          if (this._layoutEditor.undo == false && this._layoutEditor.redo == false && (sender as LayoutComponent)._modifyInWorkspace == false && this._layoutEditor.IsScaleEnabled && this._layoutEditor.IsTranslationEnabled)
          {
            ChangeAnchorAction action = new ChangeAnchorAction();
            action.LayoutComponent = sender as LayoutComponent;
            action.Anchor = AnchorType.Bottom;
            action.ChangeType = ChangeType.CheckUncheckAnchorUsage;

            this.AddAction(action);
          }

          this._layoutEditor.CheckActionIndex();
        }
      }
      else if (info.Equals("BottomAnchorValueView"))
      {
        if ((sender as LayoutComponent)._finishedUpdate == true && _state == ObjectTransformState.None)
        {
          if (this._layoutEditor.undo == false && this._layoutEditor.redo == false && (sender as LayoutComponent)._modifyInWorkspace == false && this._layoutEditor.IsScaleEnabled && this._layoutEditor.IsTranslationEnabled)
          {
            ChangeAnchorAction action = new ChangeAnchorAction();
            action.LayoutComponent = sender as LayoutComponent;
            action.Anchor = AnchorType.Bottom;
            action.ChangeType = ChangeType.ChangeAnchorValue;
            action.AnchorValue = (sender as LayoutComponent).BottomAnchorValueView - (sender as LayoutComponent).PreviousBottomAnchorValue;

            this.AddAction(action);
          }

          this._layoutEditor.CheckActionIndex();
        }
      }
      else if (info.Equals("BottomAnchorPercentView"))
      {
        if (this._layoutEditor.undo == false && this._layoutEditor.redo == false && (sender as LayoutComponent)._modifyInWorkspace == false && this._layoutEditor.IsScaleEnabled && this._layoutEditor.IsTranslationEnabled)
        {
          ChangeAnchorAction action = new ChangeAnchorAction();
          action.LayoutComponent = sender as LayoutComponent;
          action.Anchor = AnchorType.Bottom;
          action.ChangeType = ChangeType.CheckUncheckPercentageUsage;

          this.AddAction(action);
        }

        this._layoutEditor.CheckActionIndex();
      }
      else if (info.Equals("VerticalAnchorValueView"))
      {
        // Vertical and horizontal anchor values follow the same pattern as the side anchors,
        // recording the difference from the stored previous value.
        if ((sender as LayoutComponent)._finishedUpdate == true && _state == ObjectTransformState.None)
        {
          if (this._layoutEditor.undo == false && this._layoutEditor.redo == false && (sender as LayoutComponent)._modifyInWorkspace == false && this._layoutEditor.IsScaleEnabled && this._layoutEditor.IsTranslationEnabled)
          {
            ChangeAnchorAction action = new ChangeAnchorAction();
            action.LayoutComponent = sender as LayoutComponent;
            action.Anchor = AnchorType.Vertical;
            action.ChangeType = ChangeType.ChangeAnchorValue;
            action.AnchorValue = (sender as LayoutComponent).VerticalAnchorValueView - (sender as LayoutComponent).PreviousVerticalAnchorValue;

            this.AddAction(action);
          }

          this._layoutEditor.CheckActionIndex();
        }
      }
      else if (info.Equals("VerticalAnchorPercentView"))
      {
        if (this._layoutEditor.undo == false && this._layoutEditor.redo == false && (sender as LayoutComponent)._modifyInWorkspace == false && this._layoutEditor.IsScaleEnabled && this._layoutEditor.IsTranslationEnabled)
        {
          ChangeAnchorAction action = new ChangeAnchorAction();
          action.LayoutComponent = sender as LayoutComponent;
          action.Anchor = AnchorType.Vertical;
          action.ChangeType = ChangeType.CheckUncheckPercentageUsage;

          this.AddAction(action);
        }

        this._layoutEditor.CheckActionIndex();
      }
      else if (info.Equals("HorizontalAnchorValueView"))
      {
        if ((sender as LayoutComponent)._finishedUpdate == true && _state == ObjectTransformState.None)
        {
          if (this._layoutEditor.undo == false && this._layoutEditor.redo == false && (sender as LayoutComponent)._modifyInWorkspace == false && this._layoutEditor.IsScaleEnabled && this._layoutEditor.IsTranslationEnabled)
          {
            ChangeAnchorAction action = new ChangeAnchorAction();
            action.LayoutComponent = sender as LayoutComponent;
            action.Anchor = AnchorType.Horizontal;
            action.ChangeType = ChangeType.ChangeAnchorValue;
            action.AnchorValue = (sender as LayoutComponent).HorizontalAnchorValueView - (sender as LayoutComponent).PreviousHorizontalAnchorValue;

            this.AddAction(action);
          }

          this._layoutEditor.CheckActionIndex();
        }
      }
      else if (info.Equals("HorizontalAnchorPercentView"))
      {
        if (this._layoutEditor.undo == false && this._layoutEditor.redo == false && (sender as LayoutComponent)._modifyInWorkspace == false && this._layoutEditor.IsScaleEnabled && this._layoutEditor.IsTranslationEnabled)
        {
          ChangeAnchorAction action = new ChangeAnchorAction();
          action.LayoutComponent = sender as LayoutComponent;
          action.Anchor = AnchorType.Horizontal;
          action.ChangeType = ChangeType.CheckUncheckPercentageUsage;

          this.AddAction(action);
        }

        this._layoutEditor.CheckActionIndex();
      }
      else if (info.Equals("UseBorderView"))
      {
        // The before state comes from the snapshot taken at selection, and once a change is
        // recorded while it was false it is set to true. The border reference is switched and the
        // rectangle rebuilt whether or not an entry is recorded.
        if ((sender as LayoutComponent)._finishedUpdate == true)
        {
          if (this._layoutEditor.undo == false && this._layoutEditor.redo == false && (sender as LayoutComponent)._modifyInWorkspace == false)
          {
            ChangeBorderAction action = new ChangeBorderAction();
            action.LayoutEditor = this._layoutEditor;
            action.LayoutComponent = sender as LayoutComponent;
            action.PreviousUseBorder = this.SelectedComponentPreviousUseBorder;
            action.UseBorder = (sender as LayoutComponent).UseBorderView;
            // The previous border is kept when the border is being turned off, and the new one is
            // taken from the border list when it is turned on.
            action.PreviousBorder = (sender as LayoutComponent).UseBorderView == false ? (sender as LayoutComponent).CurrentPreset.References[Semantics.BORDER][0] as BordersPreset : null;
            action.Border = (sender as LayoutComponent).UseBorderView == true ? this._layoutEditor.BorderComponent.SelectedPreset as BordersPreset : null;

            if (this.SelectedComponentPreviousUseBorder == false)
            {
              this.SelectedComponentPreviousUseBorder = true;
            }

            this.AddAction(action);
            this._layoutEditor.CheckActionIndex();
            this._layoutEditor.ChangeBorderReference(action.Border, sender as LayoutComponent);
            this.AddBorder(sender as LayoutComponent);
          }
          else
          {
            this._layoutEditor.ChangeBorderReference(this._layoutEditor.BorderComponent.SelectedPreset as BordersPreset, sender as LayoutComponent);
            this.AddBorder(sender as LayoutComponent);
          }
        }
      }
      else if (info.Equals("BorderPositionView"))
      {
        if ((sender as LayoutComponent)._finishedUpdate == true)
        {
          if (this._layoutEditor.undo == false && this._layoutEditor.redo == false && (sender as LayoutComponent)._modifyInWorkspace == false)
          {
            ChangeBorderPositionAction action = new ChangeBorderPositionAction();
            action.LayoutComponent = sender as LayoutComponent;
            // The before value comes from the snapshot, which then moves on to the new position.
            action.PreviousBorderPosition = this._selectedComponentPreviousBorderPosition;
            action.BorderPosition = (sender as LayoutComponent).BorderPositionView;
            this._selectedComponentPreviousBorderPosition = (sender as LayoutComponent).BorderPositionView;
            this.AddAction(action);
            this._layoutEditor.CheckActionIndex();

            this._layoutEditor.LayoutEditorData.SetPredefinedSelectedValue((sender as LayoutComponent).PredefinedSelectedValue);
          }
        }
      }
      else if (info.Equals("AspectRatioView"))
      {
        if ((sender as LayoutComponent)._finishedUpdate == true)
        {
          // Turning aspect ratio on shrinks the side that breaks the target ratio through an
          // animation and records the change.
          if ((sender as LayoutComponent).AspectRatioView == true && this._layoutEditor.undo == false && this._layoutEditor.redo == false)
          {
            double oldGreatestRatio;
            double newGreatestRatio;

            int selectedIndex = this._layoutEditor.GetIndexOfComponent(sender as LayoutComponent);
            // Content uses the form ratio, and a full-form component (1 x 1) gets that same ratio,
            // so it does not change. Other objects use their natural ratio.
            if (this._layoutEditor.LayoutEditorComponents[selectedIndex].ActualPreset is ContentPreset)
            {
              oldGreatestRatio = _formWidth / _formHeight;

              if ((sender as LayoutComponent).WidthView == 1 && (sender as LayoutComponent).HeightView == 1)
              {
                newGreatestRatio = _formWidth / _formHeight;
              }
              else
              {
                newGreatestRatio = (sender as LayoutComponent).WidthView / (sender as LayoutComponent).HeightView;
              }
            }
            else
            {
              oldGreatestRatio = (sender as LayoutComponent).OriginalWidthView / (sender as LayoutComponent).OriginalHeightView;
              newGreatestRatio = (sender as LayoutComponent).WidthView / (sender as LayoutComponent).HeightView;
            }

            double initialWidth = (sender as LayoutComponent).WidthView;
            double newWidth = (sender as LayoutComponent).WidthView;
            double initialHeight = (sender as LayoutComponent).HeightView;
            double newHeight = (sender as LayoutComponent).HeightView;
            // Picks the side to shrink: too wide shrinks the width, too tall the height. Example:
            // natural ratio 2, current 0.8 x 0.2 (ratio 4), so the width goes to 0.2 * 2 = 0.4.
            if (oldGreatestRatio < newGreatestRatio)
            {
              newWidth = (sender as LayoutComponent).HeightView * oldGreatestRatio;
              this._propertyToModify = 0;
            }
            else if (oldGreatestRatio > newGreatestRatio)
            {
              newHeight = (sender as LayoutComponent).WidthView / oldGreatestRatio;
              this._propertyToModify = 1;
            }

            if (this._propertyToModify >= 0)
            {
              // Ticks every 25 ms. The duration is the change in DIPs, e.g. 0.4 of a 600-DIP page
              // gives 240.
              int period = 25;
              double from = this._propertyToModify == 0 ? initialWidth : initialHeight;
              double to = this._propertyToModify == 0 ? newWidth : newHeight;
              this._animation = new AnimationData();
              this._animation.FromValue = from;
              this._animation.ToValue = to;
              this._animation.Period = period;
              this._animation.Duration = this._propertyToModify == 0 ? Convert.ToInt32(Math.Abs((from - to)) * this.Page.Width) : Convert.ToInt32(Math.Abs((from - to)) * this.Page.Height);
              this._animation.CallIndex = 0;
              this._animation.PropertyToModify = this._propertyToModify;

              // if offsets are used i save the previous ones
              double[] previousAnchorsValues = null;
              // Anchor values are saved when an opposite pair is set; the tick handler later
              // stores the values after the change next to them.
              if ((sender as LayoutComponent).LeftAnchorCheckView == true && (sender as LayoutComponent).RightAnchorCheckView == true || (sender as LayoutComponent).TopAnchorCheckView == true && (sender as LayoutComponent).BottomAnchorCheckView == true)
              {
                previousAnchorsValues = new double[] { (sender as LayoutComponent).LeftAnchorValueView, (sender as LayoutComponent).RightAnchorValueView, (sender as LayoutComponent).TopAnchorValueView, (sender as LayoutComponent).BottomAnchorValueView };
              }

              this._timer.Interval = new TimeSpan(0, 0, 0, 0,this._animation.Period);
              this._timer.Start();
              info = string.Empty; 
              if (this._layoutEditor.undo == false && this._layoutEditor.redo == false && (sender as LayoutComponent)._modifyInWorkspace == false && ((sender as LayoutComponent).OKToAddUndoRedoAspectRatioAction))
              {
                ChangeAspectRatioAction action = new ChangeAspectRatioAction
                {
                  LayoutComponent = sender as LayoutComponent,
                  PreviousUseAspectRatio = false,
                  ResizeProperty = this._propertyToModify == 0 ? ResizeProperty.Width : ResizeProperty.Height,
                  ResizeValue = Math.Abs(this._animation.ToValue - this._animation.FromValue),
                  PreviousAnchorsValues = previousAnchorsValues
                };

                this.AddAction(action);
              }

              this._layoutEditor.CheckActionIndex();
              this._propertyToModify = -1;
            }
            else
            {
              // The ratio is already right, but an entry with zero change and the current anchors
              // is still recorded.
              if (this._layoutEditor.undo == false && this._layoutEditor.redo == false && (sender as LayoutComponent)._modifyInWorkspace == false && ((sender as LayoutComponent).OKToAddUndoRedoAspectRatioAction))
              {
                ChangeAspectRatioAction action = new ChangeAspectRatioAction
                {
                  LayoutComponent = sender as LayoutComponent,
                  PreviousUseAspectRatio = false,
                  ResizeProperty = this._propertyToModify == 0 ? ResizeProperty.Width : ResizeProperty.Height,
                  ResizeValue = 0,
                  PreviousAnchorsValues = new double[] { (sender as LayoutComponent).LeftAnchorValueView, (sender as LayoutComponent).RightAnchorValueView, (sender as LayoutComponent).TopAnchorValueView, (sender as LayoutComponent).BottomAnchorValueView }
                };


                this.AddAction(action);
              }

              this._layoutEditor.CheckActionIndex();
            }
          }
          else if ((sender as LayoutComponent).AspectRatioView == false && this._layoutEditor.undo == false && this._layoutEditor.redo == false && (sender as LayoutComponent)._modifyInWorkspace == false && ((sender as LayoutComponent).OKToAddUndoRedoAspectRatioAction))
          {
            // Turning aspect ratio off changes no size, so only the toggle is recorded.
            ChangeAspectRatioAction action = new ChangeAspectRatioAction();
            action.LayoutComponent = sender as LayoutComponent;
            action.PreviousUseAspectRatio = true;

            this.AddAction(action);
          }

          this._layoutEditor.CheckActionIndex();
        }
      }
      else if (info.Equals("AllowStretchingView"))
      {
        // Any change of the stretch mode drops the scale overlay's bindings. Switching stretching
        // off rebinds them to the component; switching it on leaves placement to DrawRectangle.
        // The entry stores the mode being left, the previous aspect flag, the previous stretch
        // factors and the previous initial bounding box.
        if ((sender as LayoutComponent)._finishedUpdate == true)
        {
          try
          {
            BindingOperations.ClearBinding(this._scaleVisualControl, FrameworkElement.WidthProperty);
            BindingOperations.ClearBinding(this._scaleVisualControl, FrameworkElement.HeightProperty);
            BindingOperations.ClearBinding(this._scaleVisualControl, FrameworkElement.RenderTransformProperty);
          }
          catch (Exception)
          {
          }
          if ((sender as LayoutComponent).AllowStretchingView == false)
          {
            this.SetNonStretchingBinding();

            if (this._layoutEditor.undo == false && this._layoutEditor.redo == false && (sender as LayoutComponent)._modifyInWorkspace == false && ((sender as LayoutComponent).OKToAddUndoRedoStretchingAction))
            {
              ChangeStretchingAction action = new ChangeStretchingAction();
              action.LayoutComponent = sender as LayoutComponent;
              action.PreviousStretchingMode = true;
              action.PreviousAspectRatio = (sender as LayoutComponent).PreviousAspectRatio;
              action.StretchingValues = new double[] { (sender as LayoutComponent).PreviousRotationXStretching, (sender as LayoutComponent).PreviousRotationYStretching, (sender as LayoutComponent).PreviousXStretching, (sender as LayoutComponent).PreviousYStretching };
              action.InitialBoundingRectangleWidth = (sender as LayoutComponent).PreviousInitialBoundingRectangleWidth;
              action.InitialBoundingRectangleHeight = (sender as LayoutComponent).PreviousInitialBoundingRectangleHeight;
              this.AddAction(action);
            }
          }
          else
          {
            if (this._layoutEditor.undo == false && this._layoutEditor.redo == false && (sender as LayoutComponent)._modifyInWorkspace == false && ((sender as LayoutComponent).OKToAddUndoRedoStretchingAction))
            {
              ChangeStretchingAction action = new ChangeStretchingAction();
              action.LayoutComponent = sender as LayoutComponent;
              action.PreviousStretchingMode = false;
              action.PreviousAspectRatio = (sender as LayoutComponent).PreviousAspectRatio;
              action.StretchingValues = new double[] { (sender as LayoutComponent).PreviousRotationXStretching, (sender as LayoutComponent).PreviousRotationYStretching, (sender as LayoutComponent).PreviousXStretching, (sender as LayoutComponent).PreviousYStretching };
              action.InitialBoundingRectangleWidth = (sender as LayoutComponent).PreviousInitialBoundingRectangleWidth;
              action.InitialBoundingRectangleHeight = (sender as LayoutComponent).PreviousInitialBoundingRectangleHeight;
              this.AddAction(action);
            }
          }

          this._layoutEditor.CheckActionIndex();
        }
      }
      else if (info.Equals("AddResizeAction"))
      {
        // Records the differences between the previous and current stretch factors.
        if ((sender as LayoutComponent)._finishedUpdate == true && _state == ObjectTransformState.None && this._layoutEditor.IsScaleEnabled)
        {
          if (this._layoutEditor.undo == false && this._layoutEditor.redo == false && (sender as LayoutComponent)._modifyInWorkspace == false)
          {
            ResizeAction action = new ResizeAction
            {
              LayoutComponent = sender as LayoutComponent,
              UndoStretchingValues = new double[] {(sender as LayoutComponent).PreviousRotationXStretching - (sender as LayoutComponent).RotationXStretchingView, (sender as LayoutComponent).PreviousRotationYStretching - (sender as LayoutComponent).RotationYStretchingView, (sender as LayoutComponent).PreviousXStretching - (sender as LayoutComponent).XStretchingView, (sender as LayoutComponent).PreviousYStretching - (sender as LayoutComponent).YStretchingView }
            };

            this.AddAction(action);
          }

          this._layoutEditor.CheckActionIndex();
        }
      }
      else if (info.Equals("PagesDistribution"))
      {
        if ((sender as LayoutComponent)._finishedUpdate == true)
        {
          // The snapshot is the before state. SetPreviousPageSelection then refreshes it to the
          // current values, which become the after state.
          if (this._layoutEditor.undo == false && this._layoutEditor.redo == false && (sender as LayoutComponent)._modifyInWorkspace == false)
          {
            ChangePagesAction action = new ChangePagesAction();
            action.LayoutComponent = sender as LayoutComponent;
            action.PreviousPageSelection = this._selectedComponentPreviousPageSelection;
            action.PreviousPagesRanges = this._selectedComponentPreviousPagesRanges;
            action.PreviousComboSelection = this._selectedComponentPreviousComboData;

            this.SetPreviousPageSelection(sender as LayoutComponent);

            action.PageSelection = this._selectedComponentPreviousPageSelection;
            action.PagesRanges = this._selectedComponentPreviousPagesRanges;
            action.ComboSelection = this._selectedComponentPreviousComboData;
            this.AddAction(action);
          }

          this._layoutEditor.CheckActionIndex();
        }
      }
      else if (info.Equals("Top"))
      {
        // Assigns the anchor value to itself once the update is finished, so the component's
        // setter runs again with the current value. ModifySize passes "Right" and "Bottom" after
        // refitting, and an empty info string does the same for the top anchor.
        if ((sender as LayoutComponent)._finishedUpdate == true)
        {
          (sender as LayoutComponent).TopAnchorValueView = (sender as LayoutComponent).TopAnchorValueView;
        }
      }
      else if (info.Equals("Left"))
      {
        if ((sender as LayoutComponent)._finishedUpdate == true)
        {
          (sender as LayoutComponent).LeftAnchorValueView = (sender as LayoutComponent).LeftAnchorValueView;
        }
      }
      else if (info.Equals("Right"))
      {
        if ((sender as LayoutComponent)._finishedUpdate == true)
        {
          (sender as LayoutComponent).RightAnchorValueView = (sender as LayoutComponent).RightAnchorValueView;
        }
      }
      else if (info.Equals("Bottom"))
      {
        if ((sender as LayoutComponent)._finishedUpdate == true)
        {
          (sender as LayoutComponent).BottomAnchorValueView = (sender as LayoutComponent).BottomAnchorValueView;
        }
      }
      else if (info.Equals(""))
      {
        if ((sender as LayoutComponent)._finishedUpdate == true)
        {
          (sender as LayoutComponent).TopAnchorValueView = (sender as LayoutComponent).TopAnchorValueView;
        }
      }

      // Uses the selected component, not the sender, so any notification refreshes the outline of
      // the current selection.
      if (this._layoutEditor.selectedLayoutObjects.SelectedItem != null)
      {
        this._selectedComponent.BoundingRectangleWidthView = Utils.GetBoundingRectangleWidth(this._selectedComponent.WidthView * this.Page.Width, this._selectedComponent.HeightView * this.Page.Height, this._selectedComponent.RotationView);
        this._selectedComponent.BoundingRectangleHeightView = Utils.GetBoundingRectangleHeight(this._selectedComponent.WidthView * this.Page.Width, this._selectedComponent.HeightView * this.Page.Height, this._selectedComponent.RotationView);
        this.DrawRectangle(this._selectedComponent.BoundingRectangleWidthView, this._selectedComponent.BoundingRectangleHeightView);
      }
    }

    /// <summary>
    /// One animation step. The chosen side takes the next value and stops at the target, and
    /// anchors are updated by half of this tick's change. The last entry, if it is the aspect-ratio
    /// change with saved anchors, receives the current anchor values.
    /// </summary>
    private void AspectRatioAnimationTimer_Tick(object sender, EventArgs e)
    {
      this._selectedComponent._modifyInWorkspace = true;

      double initialBoundingRectangleWidth = this._selectedComponent.BoundingRectangleWidthView;
      double initialBoundingRectangleHeight = this._selectedComponent.BoundingRectangleHeightView;
      // The step counter advances before the next value is read.
      this._animation.CallIndex++;

      // A negative value leaves the size unchanged for this tick.
      if (this._animation.GetNextValue() >= 0)
      {
        if (this._animation.PropertyToModify == 0)
        {
          this._selectedComponent.WidthView = this._animation.GetNextValue();

          // The animated side always shrinks, so reaching or passing the target ends the animation
          // and the exact target is set.
          if (this._selectedComponent.WidthView <= this._animation.ToValue)
          {
            this._timer.Stop();
            if (this._selectedComponent.WidthView < this._animation.ToValue)
            {
              this._selectedComponent.WidthView = this._animation.ToValue;
            }
          }
        }
        else
        {
          this._selectedComponent.HeightView = this._animation.GetNextValue();

          if (this._selectedComponent.HeightView <= this._animation.ToValue)
          {
            this._timer.Stop();
            if (this._selectedComponent.HeightView < this._animation.ToValue)
            {
              this._selectedComponent.HeightView = this._animation.ToValue;
            }
          }
        }

        this._selectedComponent.BoundingRectangleWidthView = Utils.GetBoundingRectangleWidth(this._selectedComponent.WidthView * this.Page.Width, this._selectedComponent.HeightView * this.Page.Height, this._selectedComponent.RotationView);
        this._selectedComponent.BoundingRectangleHeightView = Utils.GetBoundingRectangleHeight(this._selectedComponent.WidthView * this.Page.Width, this._selectedComponent.HeightView * this.Page.Height, this._selectedComponent.RotationView);
        this.DrawRectangle(this._selectedComponent.BoundingRectangleWidthView, this._selectedComponent.BoundingRectangleHeightView);
        // Half of this tick's shrink in each direction is handed to
        // Utils.UpdateAnchorsValuesByPairs with the form size. Example: a bounding width going
        // from 300 to 280 passes 10.
        Utils.UpdateAnchorsValuesByPairs(this._selectedComponent, (initialBoundingRectangleWidth - this._selectedComponent.BoundingRectangleWidthView) / 2, (initialBoundingRectangleHeight - this._selectedComponent.BoundingRectangleHeightView) / 2, this.FormWidth, this.FormHeight);
      }

      if (this.ActionList.Count > 0 && this.ActionList[this.ActionList.Count - 1] is ChangeAspectRatioAction)
      {
        if ((this.ActionList[this.ActionList.Count - 1] as ChangeAspectRatioAction).PreviousAnchorsValues != null)
        {
          (this.ActionList[this.ActionList.Count - 1] as ChangeAspectRatioAction).AnchorsValues = new double[] { this._selectedComponent.LeftAnchorValueView, this._selectedComponent.RightAnchorValueView, this._selectedComponent.TopAnchorValueView, this._selectedComponent.BottomAnchorValueView };
        }
      }

      this._selectedComponent._modifyInWorkspace = false;
    }

    /// <summary>
    /// Computes the object's transform straight from the component's current values, without a live
    /// binding, and stores it in ObjectTransformGroupView. The 43 values are in exactly the order
    /// that CreateBinding feeds TransformConvertor, so both lists must change together.
    /// </summary>
    public void SaveTransformsInComponents(LayoutComponent _selectedComponent)
    {
      object[] newData = new object[] { _selectedComponent.RotationView, _selectedComponent.WidthView, _selectedComponent.HeightView, _selectedComponent.OriginalWidthView, _selectedComponent.OriginalHeightView, _selectedComponent.PageWidthView, _selectedComponent.PageHeightView, _selectedComponent.FormWidthView, _selectedComponent.FormHeightView, _selectedComponent.UnitView, _selectedComponent.LeftAnchorCheckView, _selectedComponent.LeftAnchorPercentView, _selectedComponent.LeftAnchorValueView, _selectedComponent.RightAnchorCheckView, _selectedComponent.RightAnchorPercentView, _selectedComponent.RightAnchorValueView, _selectedComponent.TopAnchorCheckView, _selectedComponent.TopAnchorPercentView, _selectedComponent.TopAnchorValueView, _selectedComponent.BottomAnchorCheckView, _selectedComponent.BottomAnchorPercentView, _selectedComponent.BottomAnchorValueView, _selectedComponent.VerticalAnchorCheckView, _selectedComponent.VerticalAnchorPercentView, _selectedComponent.VerticalAnchorValueView, _selectedComponent.HorizontalAnchorCheckView, _selectedComponent.HorizontalAnchorPercentView, _selectedComponent.HorizontalAnchorValueView, _selectedComponent.AspectRatioView, _selectedComponent.BoundingRectangleWidthView, _selectedComponent.BoundingRectangleHeightView, this.HorizontalAnchorTypeView, this.VerticalAnchorTypeView, _selectedComponent.UseBorderView, _selectedComponent.BorderPositionView, this.SelectedBorderWidth, _selectedComponent.InitialFormWidthView, _selectedComponent.InitialFormHeightView, _selectedComponent.AllowStretchingView, _selectedComponent.XStretchingView, _selectedComponent.YStretchingView, _selectedComponent.RotationXStretchingView, _selectedComponent.RotationYStretchingView};
      // The parameter is created once and refilled for each component.
      if (this._saveTransformInComponentParameter == null)
      {
        this._saveTransformInComponentParameter = new ConvertorParameter();
        this._saveTransformInComponentParameter.Target = UserControlType.Object;
        this._saveTransformInComponentParameter.TransformGroupData = _selectedComponent.ObjectTransformGroupView;
      }
      else
      {
        this._saveTransformInComponentParameter.Target = UserControlType.Object;
        this._saveTransformInComponentParameter.TransformGroupData = _selectedComponent.ObjectTransformGroupView;
      }

      object newTransform = TransformGroupComponents.GenerateTransform(newData, this._saveTransformInComponentParameter);
      _selectedComponent.ObjectTransformGroupView = (newTransform as ConvertorParameter).TransformGroupData;
    }

    /// <summary>
    /// searches for the bordering rectangle of grid.
    /// </summary>
    /// <param name="grid">
    /// The grid.
    /// </param>
    /// <returns>
    /// The bordering rectangle.
    /// </returns>
    private Rectangle GetPreviewBorder(Grid grid)
    {
      // Finds the border for a grid: the first match, or null.
      foreach (PreviewData component in this.PreviewData)
      {
        if (component.PreviewGrid.Equals(grid))
        {
          return component.PreviewBorder;
        }
      }

      return null;
    }

    /// <summary>
    /// Sets the border of the first entry for the component, and does nothing when there is none.
    /// </summary>
    private void SetPreviewBorder(LayoutComponent component, Rectangle border)
    {
      foreach (PreviewData currentComponent in this.PreviewData)
      {
        if (currentComponent.PreviewComponent.Equals(component))
        {
          currentComponent.PreviewBorder = border;
          break;
        }
      }
    }

    /// <summary>
    /// gets a layout component based on the preview.
    /// </summary>
    /// <param name="grid">
    /// The grid.
    /// </param>
    /// <returns>
    /// The layout component.
    /// </returns>
    private LayoutComponent GetPreviewComponent(Grid grid)
    {
      // Finds the component for a grid, or null when the grid is not registered.
      foreach (PreviewData component in this.PreviewData)
      {
        if (component.PreviewGrid.Equals(grid))
        {
          return component.PreviewComponent;
        }
      }

      return null;
    }

    /// <summary>
    /// Finds the grid for a component, or null when the component is not registered.
    /// </summary>
    public GridContainer GetPreviewGrid(LayoutComponent component)
    {
      foreach (PreviewData previewComponent in this.PreviewData)
      {
        if (previewComponent.PreviewComponent.Equals(component))
        {
          return previewComponent.PreviewGrid;
        }
      }

      return null;
    }

    public Rectangle GetPreviewBorder(LayoutComponent component)
    {
      foreach (PreviewData previewComponent in this.PreviewData)
      {
        if (previewComponent.PreviewComponent.Equals(component))
        {
          return previewComponent.PreviewBorder;
        }
      }

      return null;
    }

    /// <summary>
    /// Returns the whole entry for a component, or null.
    /// </summary>
    public PreviewData GetPreviewData(LayoutComponent component)
    {
      foreach (PreviewData previewComponent in this.PreviewData)
      {
        if (previewComponent.PreviewComponent.Equals(component))
        {
          return previewComponent;
        }
      }

      return null;
    }

    /// <summary>
    /// creates the binding for an object.
    /// </summary>
    /// <param name="layoutComponent">
    /// The selected layout component.
    /// </param>
    /// <returns>
    /// The binding.
    /// </returns>
    private MultiBinding CreateBinding(LayoutComponent layoutComponent, Workspace workspace)
    {
      // Builds the MultiBinding that TransformConvertor turns into a render transform. Values are
      // read by position, so the order here must match SaveTransformsInComponents. Most inputs
      // come from the component; the anchor types and the border width come from the workspace.
      MultiBinding renderTransformBinding = new MultiBinding { Converter = new TransformConvertor(), Mode = BindingMode.TwoWay };
      Binding rotationBinding = new Binding();
      rotationBinding.Source = layoutComponent;
      rotationBinding.Path = new PropertyPath("RotationView");
      rotationBinding.Mode = BindingMode.TwoWay;
      renderTransformBinding.Bindings.Add(rotationBinding);

      Binding widthBinding = new Binding();
      widthBinding.Source = layoutComponent;
      widthBinding.Path = new PropertyPath("WidthView");
      widthBinding.Mode = BindingMode.TwoWay;
      renderTransformBinding.Bindings.Add(widthBinding);

      Binding heightBinding = new Binding();
      heightBinding.Source = layoutComponent;
      heightBinding.Path = new PropertyPath("HeightView");
      heightBinding.Mode = BindingMode.TwoWay;
      renderTransformBinding.Bindings.Add(heightBinding);

      Binding originalWidthBinding = new Binding();
      originalWidthBinding.Source = layoutComponent;
      originalWidthBinding.Path = new PropertyPath("OriginalWidthView");
      originalWidthBinding.Mode = BindingMode.TwoWay;
      renderTransformBinding.Bindings.Add(originalWidthBinding);

      Binding originalHeightBinding = new Binding();
      originalHeightBinding.Source = layoutComponent;
      originalHeightBinding.Path = new PropertyPath("OriginalHeightView");
      originalHeightBinding.Mode = BindingMode.TwoWay;
      renderTransformBinding.Bindings.Add(originalHeightBinding);

      Binding pageWidthBinding = new Binding();
      pageWidthBinding.Source = layoutComponent;
      pageWidthBinding.Path = new PropertyPath("PageWidthView");
      pageWidthBinding.Mode = BindingMode.TwoWay;
      renderTransformBinding.Bindings.Add(pageWidthBinding);

      Binding pageHeightBinding = new Binding();
      pageHeightBinding.Source = layoutComponent;
      pageHeightBinding.Path = new PropertyPath("PageHeightView");
      pageHeightBinding.Mode = BindingMode.TwoWay;
      renderTransformBinding.Bindings.Add(pageHeightBinding);

      Binding formWidthBinding = new Binding();
      formWidthBinding.Source = layoutComponent;
      formWidthBinding.Path = new PropertyPath("FormWidthView");
      formWidthBinding.Mode = BindingMode.TwoWay;
      renderTransformBinding.Bindings.Add(formWidthBinding);

      Binding formHeightBinding = new Binding();
      formHeightBinding.Source = layoutComponent;
      formHeightBinding.Path = new PropertyPath("FormHeightView");
      formHeightBinding.Mode = BindingMode.TwoWay;
      renderTransformBinding.Bindings.Add(formHeightBinding);

      Binding unitsBinding = new Binding();
      unitsBinding.Source = layoutComponent;
      unitsBinding.Path = new PropertyPath("UnitView");
      unitsBinding.Mode = BindingMode.TwoWay;
      renderTransformBinding.Bindings.Add(unitsBinding);

      // Each anchor contributes three inputs in the order check, percent, value, for left, right,
      // top, bottom, vertical and horizontal.
      Binding leftAnchorCheckBinding = new Binding();
      leftAnchorCheckBinding.Source = layoutComponent;
      leftAnchorCheckBinding.Path = new PropertyPath("LeftAnchorCheckView");
      leftAnchorCheckBinding.Mode = BindingMode.TwoWay;
      renderTransformBinding.Bindings.Add(leftAnchorCheckBinding);

      Binding leftAnchorPercentBinding = new Binding();
      leftAnchorPercentBinding.Source = layoutComponent;
      leftAnchorPercentBinding.Path = new PropertyPath("LeftAnchorPercentView");
      leftAnchorPercentBinding.Mode = BindingMode.TwoWay;
      renderTransformBinding.Bindings.Add(leftAnchorPercentBinding);

      Binding leftAnchorValueBinding = new Binding();
      leftAnchorValueBinding.Source = layoutComponent;
      leftAnchorValueBinding.Path = new PropertyPath("LeftAnchorValueView");
      leftAnchorValueBinding.Mode = BindingMode.TwoWay;
      renderTransformBinding.Bindings.Add(leftAnchorValueBinding);

      Binding rightAnchorCheckBinding = new Binding();
      rightAnchorCheckBinding.Source = layoutComponent;
      rightAnchorCheckBinding.Path = new PropertyPath("RightAnchorCheckView");
      rightAnchorCheckBinding.Mode = BindingMode.TwoWay;
      renderTransformBinding.Bindings.Add(rightAnchorCheckBinding);

      Binding rightAnchorPercentBinding = new Binding();
      rightAnchorPercentBinding.Source = layoutComponent;
      rightAnchorPercentBinding.Path = new PropertyPath("RightAnchorPercentView");
      rightAnchorPercentBinding.Mode = BindingMode.TwoWay;
      renderTransformBinding.Bindings.Add(rightAnchorPercentBinding);

      Binding rightAnchorValueBinding = new Binding();
      rightAnchorValueBinding.Source = layoutComponent;
      rightAnchorValueBinding.Path = new PropertyPath("RightAnchorValueView");
      rightAnchorValueBinding.Mode = BindingMode.TwoWay;
      renderTransformBinding.Bindings.Add(rightAnchorValueBinding);

      Binding topAnchorCheckBinding = new Binding();
      topAnchorCheckBinding.Source = layoutComponent;
      topAnchorCheckBinding.Path = new PropertyPath("TopAnchorCheckView");
      topAnchorCheckBinding.Mode = BindingMode.TwoWay;
      renderTransformBinding.Bindings.Add(topAnchorCheckBinding);

      Binding topAnchorPercentBinding = new Binding();
      topAnchorPercentBinding.Source = layoutComponent;
      topAnchorPercentBinding.Path = new PropertyPath("TopAnchorPercentView");
      topAnchorPercentBinding.Mode = BindingMode.TwoWay;
      renderTransformBinding.Bindings.Add(topAnchorPercentBinding);

      Binding topAnchorValueBinding = new Binding();
      topAnchorValueBinding.Source = layoutComponent;
      topAnchorValueBinding.Path = new PropertyPath("TopAnchorValueView");
      topAnchorValueBinding.Mode = BindingMode.TwoWay;
      renderTransformBinding.Bindings.Add(topAnchorValueBinding);

      Binding bottomAnchorCheckBinding = new Binding();
      bottomAnchorCheckBinding.Source = layoutComponent;
      bottomAnchorCheckBinding.Path = new PropertyPath("BottomAnchorCheckView");
      bottomAnchorCheckBinding.Mode = BindingMode.TwoWay;
      renderTransformBinding.Bindings.Add(bottomAnchorCheckBinding);

      Binding bottomAnchorPercentBinding = new Binding();
      bottomAnchorPercentBinding.Source = layoutComponent;
      bottomAnchorPercentBinding.Path = new PropertyPath("BottomAnchorPercentView");
      bottomAnchorPercentBinding.Mode = BindingMode.TwoWay;
      renderTransformBinding.Bindings.Add(bottomAnchorPercentBinding);

      Binding bottomAnchorValueBinding = new Binding();
      bottomAnchorValueBinding.Source = layoutComponent;
      bottomAnchorValueBinding.Path = new PropertyPath("BottomAnchorValueView");
      bottomAnchorValueBinding.Mode = BindingMode.TwoWay;
      renderTransformBinding.Bindings.Add(bottomAnchorValueBinding);

      Binding verticalAnchorCheckBinding = new Binding();
      verticalAnchorCheckBinding.Source = layoutComponent;
      verticalAnchorCheckBinding.Path = new PropertyPath("VerticalAnchorCheckView");
      verticalAnchorCheckBinding.Mode = BindingMode.TwoWay;
      renderTransformBinding.Bindings.Add(verticalAnchorCheckBinding);

      Binding verticalAnchorPercentBinding = new Binding();
      verticalAnchorPercentBinding.Source = layoutComponent;
      verticalAnchorPercentBinding.Path = new PropertyPath("VerticalAnchorPercentView");
      verticalAnchorPercentBinding.Mode = BindingMode.TwoWay;
      renderTransformBinding.Bindings.Add(verticalAnchorPercentBinding);

      Binding verticalAnchorValueBinding = new Binding();
      verticalAnchorValueBinding.Source = layoutComponent;
      verticalAnchorValueBinding.Path = new PropertyPath("VerticalAnchorValueView");
      verticalAnchorValueBinding.Mode = BindingMode.TwoWay;
      renderTransformBinding.Bindings.Add(verticalAnchorValueBinding);

      Binding horizontalAnchorCheckBinding = new Binding();
      horizontalAnchorCheckBinding.Source = layoutComponent;
      horizontalAnchorCheckBinding.Path = new PropertyPath("HorizontalAnchorCheckView");
      horizontalAnchorCheckBinding.Mode = BindingMode.TwoWay;
      renderTransformBinding.Bindings.Add(horizontalAnchorCheckBinding);

      Binding horizontalAnchorPercentBinding = new Binding();
      horizontalAnchorPercentBinding.Source = layoutComponent;
      horizontalAnchorPercentBinding.Path = new PropertyPath("HorizontalAnchorPercentView");
      horizontalAnchorPercentBinding.Mode = BindingMode.TwoWay;
      renderTransformBinding.Bindings.Add(horizontalAnchorPercentBinding);

      Binding horizontalAnchorValueBinding = new Binding();
      horizontalAnchorValueBinding.Source = layoutComponent;
      horizontalAnchorValueBinding.Path = new PropertyPath("HorizontalAnchorValueView");
      horizontalAnchorValueBinding.Mode = BindingMode.TwoWay;
      renderTransformBinding.Bindings.Add(horizontalAnchorValueBinding);

      Binding aspectRatioBinding = new Binding();
      aspectRatioBinding.Source = layoutComponent;
      aspectRatioBinding.Path = new PropertyPath("AspectRatioView");
      aspectRatioBinding.Mode = BindingMode.TwoWay;
      renderTransformBinding.Bindings.Add(aspectRatioBinding);

      Binding boundingRectangleWidthBinding = new Binding();
      boundingRectangleWidthBinding.Source = layoutComponent;
      boundingRectangleWidthBinding.Path = new PropertyPath("BoundingRectangleWidthView");
      boundingRectangleWidthBinding.Mode = BindingMode.TwoWay;
      renderTransformBinding.Bindings.Add(boundingRectangleWidthBinding);

      Binding boundingRectangleHeightBinding = new Binding();
      boundingRectangleHeightBinding.Source = layoutComponent;
      boundingRectangleHeightBinding.Path = new PropertyPath("BoundingRectangleHeightView");
      boundingRectangleHeightBinding.Mode = BindingMode.TwoWay;
      renderTransformBinding.Bindings.Add(boundingRectangleHeightBinding);

      // These two inputs come from the workspace, not the component.
      Binding horizontalAnchorBinding = new Binding();
      horizontalAnchorBinding.Source = workspace;
      horizontalAnchorBinding.Path = new PropertyPath("HorizontalAnchorTypeView");
      horizontalAnchorBinding.Mode = BindingMode.TwoWay;
      renderTransformBinding.Bindings.Add(horizontalAnchorBinding);

      Binding verticalAnchorBinding = new Binding();
      verticalAnchorBinding.Source = workspace;
      verticalAnchorBinding.Path = new PropertyPath("VerticalAnchorTypeView");
      verticalAnchorBinding.Mode = BindingMode.TwoWay;
      renderTransformBinding.Bindings.Add(verticalAnchorBinding);

      Binding useBorderBinding = new Binding();
      useBorderBinding.Source = layoutComponent;
      useBorderBinding.Path = new PropertyPath("UseBorderView");
      useBorderBinding.Mode = BindingMode.TwoWay;
      renderTransformBinding.Bindings.Add(useBorderBinding);

      Binding borderPositionBinding = new Binding();
      borderPositionBinding.Source = layoutComponent;
      borderPositionBinding.Path = new PropertyPath("BorderPositionView");
      borderPositionBinding.Mode = BindingMode.TwoWay;
      renderTransformBinding.Bindings.Add(borderPositionBinding);

      // The border width and the inputs after it set no mode of their own, unlike the TwoWay
      // inputs above.
      Binding borderBinding = new Binding();
      borderBinding.Source = workspace;
      borderBinding.Path = new PropertyPath("SelectedBorderWidth");
      renderTransformBinding.Bindings.Add(borderBinding);

      Binding initialFormWidthBinding = new Binding();
      initialFormWidthBinding.Source = layoutComponent;
      initialFormWidthBinding.Path = new PropertyPath("InitialFormWidthView");
      renderTransformBinding.Bindings.Add(initialFormWidthBinding);

      Binding initialFormHeightBinding = new Binding();
      initialFormHeightBinding.Source = layoutComponent;
      initialFormHeightBinding.Path = new PropertyPath("InitialFormHeightView");
      renderTransformBinding.Bindings.Add(initialFormHeightBinding);

      Binding allowStretchingBinding = new Binding();
      allowStretchingBinding.Source = layoutComponent;
      allowStretchingBinding.Path = new PropertyPath("AllowStretchingView");
      renderTransformBinding.Bindings.Add(allowStretchingBinding);

      Binding xStretchingBinding = new Binding();
      xStretchingBinding.Source = layoutComponent;
      xStretchingBinding.Path = new PropertyPath("XStretchingView");
      renderTransformBinding.Bindings.Add(xStretchingBinding);

      Binding yStretchingBinding = new Binding();
      yStretchingBinding.Source = layoutComponent;
      yStretchingBinding.Path = new PropertyPath("YStretchingView");
      renderTransformBinding.Bindings.Add(yStretchingBinding);

      Binding rotXStretchingBinding = new Binding();
      rotXStretchingBinding.Source = layoutComponent;
      rotXStretchingBinding.Path = new PropertyPath("RotationXStretchingView");
      renderTransformBinding.Bindings.Add(rotXStretchingBinding);

      Binding rotYStretchingBinding = new Binding();
      rotYStretchingBinding.Source = layoutComponent;
      rotYStretchingBinding.Path = new PropertyPath("RotationYStretchingView");
      renderTransformBinding.Bindings.Add(rotYStretchingBinding);

      return renderTransformBinding;
    }

    /// <summary>
    /// Binds the transform and z-order of _selectedObject to the component. The caller must first
    /// set _selectedObject to that component's grid, as ReplaceObject does.
    /// </summary>
    public void SetBinding(LayoutComponent component)
    {
      MultiBinding renderTransformBinding = this.CreateBinding(component, this);
      ConvertorParameter target = new ConvertorParameter();
      target.Target = UserControlType.Object;
      target.TransformGroupData = component.ObjectTransformGroupView;
      renderTransformBinding.ConverterParameter = target;
      renderTransformBinding.Mode = BindingMode.TwoWay;
      this._selectedObject.SetBinding(Canvas.RenderTransformProperty, renderTransformBinding);

      Binding zIndexBinding = new Binding();
      zIndexBinding.Source = component;
      zIndexBinding.Path = new PropertyPath("ZIndexView");
      this._selectedObject.SetBinding(Panel.ZIndexProperty, zIndexBinding);
    }

    /// <summary>
    /// Swaps a component's grid on the page for a new preview at the same child index, keeping its
    /// place in the page's child order. The new grid gets mouse handlers and becomes the selected
    /// grid and the PreviewData grid, then is re-measured and rebound. The component must already
    /// have a grid on the page; otherwise the index is -1 and the removal throws.
    /// </summary>
    public void ReplaceObject(LayoutComponent component, object preview)
    {
      ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "ReplaceObject: start");
      var oldGrid = this.GetPreviewGrid(component);
      ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "ReplaceObject: after GetPreviewGrid");
      int index = this.Page.Children.IndexOf(oldGrid);
      var currentGrid = preview as GridContainer;
      this.Page.Children.RemoveAt(index);
      // A preview still held by another canvas is detached first, since a WPF element can have
      // only one parent.
      if (currentGrid.Parent != null)
      {
        (currentGrid.Parent as Canvas).Children.Remove(currentGrid);
      }
      this.Page.Children.Insert(index, currentGrid);
      ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "ReplaceObject: after adding in page");
      currentGrid.MouseLeftButtonDown += this.SelectedObjectMouseLeftButtonDown;
      currentGrid.MouseMove += this.SelectedObjectMouseMove;
      currentGrid.MouseLeftButtonUp += this.SelectedObjectMouseLeftButtonUp;
      this._selectedObject = currentGrid;
      ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "ReplaceObject: after adding mouse event handlers");

      var previewData = this.GetPreviewData(component);
      ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "ReplaceObject: after getting preview data");
      previewData.PreviewGrid = currentGrid;
      ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "ReplaceObject: after setting preview grid");
      this.SetObjectInitialDimensions(currentGrid);
      ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "ReplaceObject: after settting dimmensions");

      this.SetBinding(component);
      ServiceClient.Utils.WriteLog(LayoutEditorControl.LogMonitor.LogModules, LayoutEditorControl.LogMonitor.ModuleID, LayoutEditorControl.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "ReplaceObject: end");
    }

    /// <summary>
    /// Removes a component's grid and border from the page and drops its PreviewData entry,
    /// returning the grid. The component must be registered, or the lookup returns null and the
    /// next line throws.
    /// </summary>
    public object RemoveObject(LayoutComponent selectedComponent, int selectedIndex)
    {
      var previewData = this.GetPreviewData(selectedComponent);
      var removedData = previewData.PreviewGrid;
      this.Page.Children.Remove(previewData.PreviewGrid);
      this.Page.Children.Remove(previewData.PreviewBorder);
      this.PreviewData.Remove(previewData);
      return removedData;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// The property changed handler.
    /// </summary>
    /// <param name="propertyName">
    /// The property name.
    /// </param>
    protected void OnPropertyChanged(string propertyName)
    {
      // Raises PropertyChanged for the workspace property named by the caller.
      if (this.PropertyChanged != null)
      {
        this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    /// <summary>
    /// Fits the page once layout has sized the control, since ZoomOutPage does nothing while
    /// RenderSize is zero.
    /// </summary>
    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      this.ZoomOutPage();
    }
  }
}
