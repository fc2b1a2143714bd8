/*
 * Runs the editor's drop-down buttons and adds overlay, text watermark and signature presets to
 * the current profile. One handler toggles a popup with the selected layout component's numeric
 * values. Another fills a button's list with presets, paper forms or orientations, and records in
 * _toBeAdded which kind of item a later pick will add. The Add…Layout methods put a preset
 * reference on CurrentProfile, create a layout component and link its LayoutsPreset back to the
 * matching profile reference. When no undo or redo is in progress, they also push an action onto
 * the workspace and enable the undo button.
 */
using NovaPDF.Common.Model;
using NovaPDFComponent.BordersComponentNamespace;
using NovaPDFComponent.LayoutComponentNamespace;
using NovaPDFComponent.OverlaysComponentNamespace;
using NovaPDFComponent.SignaturesComponentNamespace;
using NovaPDFComponent.TextWatermarksComponentNamespace;
using ServiceClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using WAFramework;

namespace LayoutEditor
{
    public partial class LayoutEditorControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Opens the popup on even values of count and closes it on odd ones, so clicks alternate
        /// between open and closed. For example, count 0 opens and becomes 1, and the next click
        /// closes and makes it 2. StaysOpen is set so that the popup does not close by itself on an
        /// outside click, which would put the parity out of step.
        /// </summary>
        private void LayoutDropDownButtonClick(object sender, RoutedEventArgs e)
        {
            if (count % 2 == 0)
            {
                LayoutValues.popup.IsOpen = true;
                LayoutValues.popup.StaysOpen = true;
            }
            else
            {
                LayoutValues.popup.IsOpen = false;
            }
            count++;
            // The text is rebuilt only when the popup has just opened and a list item is selected;
            // a SelectedIndex of -1 means no selection.
            if (LayoutValues.popup.IsOpen && selectedLayoutObjects.SelectedIndex >= 0)
            {
                // The list's selected index is used directly as an index into
                // LayoutEditorComponents, so the list and that collection must be in the same
                // order.
                LayoutComponent lc = LayoutEditorComponents[selectedLayoutObjects.SelectedIndex].LayoutComponent;
                // Collects one line for each enabled anchor. These lines are placed between the
                // rotation and Z index lines of the final text.
                string s = String.Empty;
                // An absolute anchor value goes through ConvertValueInUnit with the component's
                // unit and Millimeter, then is multiplied by 1000. A percent anchor is shown as
                // stored. Replace turns a comma decimal separator into a dot, so cultures that use
                // commas still show dots.
                if (lc.LeftAnchorCheckView)
                {
                    if (!lc.LeftAnchorPercentView)
                        s += "Left anchor: " + (1000 * Convertors.ConvertValueInUnit((MeasurementUnit)(lc.UnitView.Index), MeasurementUnit.Millimeter, lc.LeftAnchorValueView)).ToString().Replace(',', '.') + "\n";
                    else
                        s += "Left anchor(%): " + lc.LeftAnchorValueView.ToString().Replace(',', '.') + "\n";
                }
                // Right anchor, handled the same way as the left one.
                if (lc.RightAnchorCheckView)
                {
                    if (!lc.RightAnchorPercentView)
                        s += "Right anchor: " + (1000 * Convertors.ConvertValueInUnit((MeasurementUnit)(lc.UnitView.Index), MeasurementUnit.Millimeter, lc.RightAnchorValueView)).ToString().Replace(',', '.') + "\n";
                    else
                        s += "Right anchor(%): " + lc.RightAnchorValueView.ToString().Replace(',', '.') + "\n";
                }
                // Top anchor, with the same absolute-or-percent choice.
                if (lc.TopAnchorCheckView)
                {
                    if (!lc.TopAnchorPercentView)
                        s += "Top anchor: " + (1000 * Convertors.ConvertValueInUnit((MeasurementUnit)(lc.UnitView.Index), MeasurementUnit.Millimeter, lc.TopAnchorValueView)).ToString().Replace(',', '.') + "\n";
                    else
                        s += "Top anchor(%): " + lc.TopAnchorValueView.ToString().Replace(',', '.') + "\n";
                }
                // Bottom anchor, with the same absolute-or-percent choice.
                if (lc.BottomAnchorCheckView)
                {
                    if (!lc.BottomAnchorPercentView)
                        s += "Bottom anchor: " + (1000 * Convertors.ConvertValueInUnit((MeasurementUnit)(lc.UnitView.Index), MeasurementUnit.Millimeter, lc.BottomAnchorValueView)).ToString().Replace(',', '.') + "\n";
                    else
                        s += "Bottom anchor(%): " + lc.BottomAnchorValueView.ToString().Replace(',', '.') + "\n";
                }
                // Horizontal anchor, with the same absolute-or-percent choice.
                if (lc.HorizontalAnchorCheckView)
                {
                    if (!lc.HorizontalAnchorPercentView)
                        s += "Horizontal anchor: " + (1000 * Convertors.ConvertValueInUnit((MeasurementUnit)(lc.UnitView.Index), MeasurementUnit.Millimeter, lc.HorizontalAnchorValueView)).ToString().Replace(',', '.') + "\n";
                    else
                        s += "Horizontal anchor(%): " + lc.HorizontalAnchorValueView.ToString().Replace(',', '.') + "\n";
                }
                // Vertical anchor, with the same absolute-or-percent choice.
                if (lc.VerticalAnchorCheckView)
                {
                    if (!lc.VerticalAnchorPercentView)
                        s += "Vertical anchor: " + (1000 * Convertors.ConvertValueInUnit((MeasurementUnit)(lc.UnitView.Index), MeasurementUnit.Millimeter, lc.VerticalAnchorValueView)).ToString().Replace(',', '.') + "\n";
                    else
                        s += "Vertical anchor(%): " + lc.VerticalAnchorValueView.ToString().Replace(',', '.') + "\n";
                }

                // Some values are derived rather than shown raw. Rotation is stored in degrees and
                // shown in radians, so 90 becomes about 1.5708. The bounding rectangle sizes are
                // converted from DIP to millimeters, multiplied by 1000 and divided by the form
                // size. The original sizes are multiplied by the form size. A form size of zero
                // would make the bounding rectangle lines infinite or NaN.
                LayoutValues.LayoutText.Text = "Width: " + lc.WidthView.ToString().Replace(',', '.') + 
                    "\nHeigth: " + lc.HeightView.ToString().Replace(',', '.') + 
                    "\nX Scale: " + lc.ObjectTransformGroupView.ResizeTransformView.ScaleX.ToString().Replace(',', '.') +
                    "\nY Scale: " + lc.ObjectTransformGroupView.ResizeTransformView.ScaleY.ToString().Replace(',', '.') + 
                    "\nRotation(rad): " + (lc.RotationView * Math.PI / 180).ToString().Replace(',', '.') +
                    "\n"+s+"Z Index: " + lc.ZIndexView.ToString().Replace(',', '.') +
                    "\nForm Width: " + lc.FormWidthView.ToString().Replace(',', '.') + 
                    "\nForm Height: " + lc.FormHeightView.ToString().Replace(',', '.') +
                    "\nBounding Rectangle Width: " + (1000 * Convertors.DIPToMillimeters(lc.BoundingRectangleWidthView) / lc.FormWidthView).ToString().Replace(',', '.') +
                    "\nBounding Rectangle Height: " + (1000 * Convertors.DIPToMillimeters(lc.BoundingRectangleHeightView) / lc.FormHeightView).ToString().Replace(',', '.') +
                    "\nOriginal Width: " + (lc.OriginalWidthView * lc.FormWidthView).ToString().Replace(',', '.') +
                    "\nOriginal Height: " + (lc.OriginalHeightView * lc.FormHeightView).ToString().Replace(',', '.') +
                    "\nX Stretching: " + lc.XStretchingView.ToString().Replace(',', '.') + 
                    "\nY Stretching: " + lc.YStretchingView.ToString().Replace(',', '.') +
                    "\nRotation X Stretching: " + lc.RotationXStretchingView.ToString().Replace(',', '.') +
                    "\nRotation Y Stretching: " + lc.RotationYStretchingView.ToString().Replace(',', '.');
                // Only a text watermark preset appends its text correction and underline values;
                // other preset types show just the general block.
                if (LayoutEditorComponents[selectedLayoutObjects.SelectedIndex].ActualPreset is TextWatermarksPreset)
                    LayoutValues.LayoutText.Text += "\nText Correction: " + (LayoutEditorComponents[selectedLayoutObjects.SelectedIndex].ActualPreset as TextWatermarksPreset).TextCorrection.ToString().Replace(',', '.') +
                        "\nUnderline Position: " + (LayoutEditorComponents[selectedLayoutObjects.SelectedIndex].ActualPreset as TextWatermarksPreset).UnderlinePosition.ToString().Replace(',', '.') +
                        "\nUnderline Thickness: " + (LayoutEditorComponents[selectedLayoutObjects.SelectedIndex].ActualPreset as TextWatermarksPreset).UnderlineThickness.ToString().Replace(',', '.');
            }
        }
        /// <summary>
        /// Handler for click event
        /// </summary>
        private void DropDownButtonClick(object sender, RoutedEventArgs e)
        {
            // Any exception in the handler is logged at ERROR level with its message and then
            // swallowed. The list being filled can then stay part-built, and _toBeAdded keeps its
            // earlier value.
            try
            {
                // The file name and line number in each log entry come from a new StackFrame
                // created with file information.
                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient,
    System.IO.Path.GetFileName(new StackFrame(true).GetFileName()),
    new StackFrame(true).GetFileLineNumber(),
    "TRACE",
    "DropDownButtonClick: start");
                // With no current profile nothing happens: the event stays unhandled and
                // _toBeAdded keeps its earlier value.
                if (CurrentProfile != null)
                {
                    // Marking the routed event handled stops it from bubbling on to parent
                    // elements.
                    e.Handled = true;
                    
                    ((sender as DropDownButton)).SetLinkVisibility(true);
                    // One ListBoxPresets collection is reused for all three preset buttons and
                    // cleared on each click. Refilling it for one button therefore also changes
                    // the list given to a button earlier.
                    if (ListBoxPresets == null)
                        ListBoxPresets = new ObservableCollection<DropDownItemTemplate>();
                    else
                        ListBoxPresets.Clear();
                    // The signature component is created, initialised and registered globally only
                    // once, on the first click that reaches this point.
                    if (_comboSignatureComponent == null)
                    {
                        _comboSignatureComponent = new SignaturesComponent();
                        _comboSignatureComponent.InitView();
                        LayoutEditorData.RegisterComponentToGlobal(_comboSignatureComponent);
                    }

                    // Its presets are taken again from SignaturesComponent.Presets on every click.
                    _comboSignatureComponent.Presets = SignaturesComponent.Presets;

                    // The caller name is used only for the trace message. A cast failure here
                    // lands in the catch block.
                    string caller = ((ToggleButton)e.OriginalSource).Name;
                    ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "DropDownButtonClick: button is " + caller);
                    // The branch is chosen by the name of the DropDownButton that raised the
                    // event, not the inner element that was clicked.
                    if (((DropDownButton)e.Source).Name == "ButtonTextWTM")
                    {
                        // If there are no text watermark presets, the button still gets the
                        // cleared, empty list.
                        if (TextWTMsComponent.Presets != null)
                        {
                            // Previews are keyed by preset Id and generated only while the
                            // dictionary is empty, so after the first fill later clicks reuse
                            // them.
                            if (_textWTMsPreviews == null)
                                _textWTMsPreviews = new Dictionary<Guid, Grid>();
                            if (_textWTMsPreviews.Count == 0)
                                _textWTMsPreviews = GeneratePreviewsForTextWTMsPresets();

                            foreach (Preset p in TextWTMsComponent.Presets)
                            {
                                ItemTemplate it;
                                // A name shared by more than one preset gets the author appended
                                // in parentheses. For example, two presets named "Draft" show as
                                // "Draft(A)" and "Draft(B)", while a unique name appears alone.
                                if (GetNumberOfOccurencesByName(p, TextWTMsComponent.Presets) > 1)
                                    it = new ItemTemplate(GetPreviewContainer(_textWTMsPreviews, p.Id), p.Metadata.Name.ToString() + "(" + p.Metadata.Author.ToString() + ")");
                                else
                                    it = new ItemTemplate(GetPreviewContainer(_textWTMsPreviews, p.Id), p.Metadata.Name.ToString());

                                // Items are added in the order of the preset collection, so list
                                // positions match preset positions.
                                ListBoxPresets.Add(it);
                            }
                        }
                        // The text watermark button receives the shared collection filled above.
                        ButtonTextWTM.ItemsList = ListBoxPresets;
                        // Records that a pick from this list adds a text watermark.
                        _toBeAdded = DropDownItemsType.TextWatermark;
                    }
                    else if (((DropDownButton)e.Source).Name == "ButtonOverlays")
                    {
                        // Overlay items are built from the name and description only; no preview
                        // container is passed to them.
                        if (OverlaysComponent.Presets != null)
                        {
                            // As with text watermarks, overlay previews are generated only while
                            // the dictionary is empty.
                            if (_overlaysPreviews == null)
                                _overlaysPreviews = new Dictionary<Guid, Grid>();
                            if (_overlaysPreviews.Count == 0)
                                _overlaysPreviews = GeneratePreviewsForOverlaysPresets();

                            foreach (Preset p in OverlaysComponent.Presets)
                            {
                                OverlayItemTemplate it;
                                // The same duplicate-name rule adds the author in parentheses.
                                if (GetNumberOfOccurencesByName(p, OverlaysComponent.Presets) > 1)
                                    it = new OverlayItemTemplate(p.Metadata.Name.ToString() + "(" + p.Metadata.Author.ToString() + ")", p.Metadata.Description);
                                else
                                    it = new OverlayItemTemplate(p.Metadata.Name.ToString(), p.Metadata.Description);
                                ListBoxPresets.Add(it);
                            }
                        }
                        ButtonOverlays.ItemsList = ListBoxPresets;
                        // Records that a pick from this list adds an overlay.
                        _toBeAdded = DropDownItemsType.Overlay;
                    }
                    else if (((DropDownButton)e.Source).Name == "ButtonSignatures")
                    {
                        // Signature items are read from the combo signature component set up
                        // above.
                        if (_comboSignatureComponent.Presets != null)
                        {
                            if (_signaturesPreviews == null)
                                _signaturesPreviews = new Dictionary<Guid, Grid>();
                            if (_signaturesPreviews.Count == 0)
                                _signaturesPreviews = GeneratePreviewsForSignaturesPresets();

                            // w holds the preview width of the last item added, so the popup is
                            // sized from that item. For example, a 200 wide preview gives a popup
                            // width of 224. With no presets, w stays 0 and the width becomes 24.
                            double w = 0;
                            foreach (Preset p in _comboSignatureComponent.Presets)
                            {
                                ItemTemplate it;
                                // Duplicate names are counted against SignaturesComponent.Presets,
                                // while the loop walks the combo component's presets.
                                if (GetNumberOfOccurencesByName(p, SignaturesComponent.Presets) > 1)
                                    it = new ItemTemplate(GetPreviewContainer(_signaturesPreviews, p.Id), p.Metadata.Name.ToString() + "(" + p.Metadata.Author.ToString() + ")");
                                else
                                    it = new ItemTemplate(GetPreviewContainer(_signaturesPreviews, p.Id), p.Metadata.Name.ToString());
                                w = it.Preview.Width;
                                ListBoxPresets.Add(it);
                            }
                            ButtonSignatures.PopupWidth = w + 24;
                        }
                        ButtonSignatures.ItemsList = ListBoxPresets;
                        // Records that a pick from this list adds a signature.
                        _toBeAdded = DropDownItemsType.Signature;
                    }
                    else if (((DropDownButton)e.Source).Name == "ButtonForms")
                    {
                        // Available forms are loaded once and cached in Forms for later clicks.
                        if (Forms == null)
                            Forms = Form.GetAvailableForms(LayoutEditorData);
                        var formsSizes = new ObservableCollection<DropDownItemTemplate>();
                        ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "DropDownButtonClick: befoore adding forms");
                        foreach (Form form in Forms)
                        {
                            // The icon is chosen by case-insensitive form name; any name not
                            // listed falls back to the empty icon.
                            BitmapImage bi = null;
                            if (form.Name.ToLower() == "letter")
                                bi = new BitmapImage(new Uri("pack://application:,,,/LayoutEditor;component/Images/2-forms-letter-24x24.png"));
                            else if (form.Name.ToLower() == "tabloid")
                                bi = new BitmapImage(new Uri("pack://application:,,,/LayoutEditor;component/Images/3-forms-tabloid-24x24.png"));
                            else if (form.Name.ToLower() == "a3")
                                bi = new BitmapImage(new Uri("pack://application:,,,/LayoutEditor;component/Images/6-forms-a3-24x24.png"));
                            else if (form.Name.ToLower() == "legal")
                                bi = new BitmapImage(new Uri("pack://application:,,,/LayoutEditor;component/Images/4-forms-legal-24x24.png"));
                            else if (form.Name.ToLower() == "executive")
                                bi = new BitmapImage(new Uri("pack://application:,,,/LayoutEditor;component/Images/5-forms-executive-24x24.png"));
                            else if (form.Name.ToLower() == "a4")
                                bi = new BitmapImage(new Uri("pack://application:,,,/LayoutEditor;component/Images/7-forms-a4-24x24.png"));
                            else if (form.Name.ToLower() == "a5")
                                bi = new BitmapImage(new Uri("pack://application:,,,/LayoutEditor;component/Images/8-forms-a5-24x24.png"));
                            else
                                bi = new BitmapImage(new Uri("pack://application:,,,/LayoutEditor;component/Images/6-empty-24x24.png"));
                            // Form.Dimension is divided by 1000 for millimeters and by 10000 for
                            // centimeters. A width of 210000 therefore shows as 210.00 mm or 21.00
                            // cm, and for inches the millimeter value is converted. A unit with no
                            // case here leaves the text empty. The unit comes from the workspace's
                            // selected component, and string.Format applies the current culture's
                            // decimal separator.
                            string dimensions = "";
                            switch (workspace._selectedComponent.UnitView.Index)
                            {
                                case (int)MeasurementUnit.Millimeter:
                                    dimensions = string.Format("{0:0.00} mm x {1:0.00} mm", form.Dimension.Width / 1000, form.Dimension.Height / 1000);
                                    break;
                                case (int)MeasurementUnit.Centimeter:
                                    dimensions = string.Format("{0:0.00} cm x {1:0.00} cm", form.Dimension.Width / 10000, form.Dimension.Height / 10000);
                                    break;
                                case (int)MeasurementUnit.Inch:
                                    dimensions = string.Format("{0:0.00} in x {1:0.00} in", Convertors.MillimeterToInch(form.Dimension.Width / 1000), Convertors.MillimeterToInch(form.Dimension.Height / 1000));
                                    break;
                                default:
                                    break;
                            }
                            // Each form becomes a FormTemplate with its icon, name and dimension
                            // text, in the order of Forms.
                            formsSizes.Add(new FormTemplate(bi, form.Name, dimensions));
                        }
                        // Forms get a new collection on every click, unlike the shared presets
                        // collection.
                        ButtonForms.ItemsList = formsSizes;
                        _toBeAdded = DropDownItemsType.Form;
                        (e.Source as DropDownButton).ManagementGrid.Visibility = System.Windows.Visibility.Collapsed;
                        // _appSelection is true only across this code's own change of
                        // SelectedIndex.
                        _appSelection = true;
                        // -1 means the form index is not yet known, so it is looked up from formID
                        // once. If it is still negative after that, the first form is selected.
                        if (FormIndex == -1)
                        {
                            FormIndex = GetFormIndex(formID);
                        }
                        ButtonForms.list.SelectedIndex = FormIndex >= 0 ? FormIndex : 0;
                        _appSelection = false;
                    }
                    else if (((DropDownButton)e.Source).Name == "ButtonOrientation")
                    {
                        ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient,
    System.IO.Path.GetFileName(new StackFrame(true).GetFileName()),
    new StackFrame(true).GetFileLineNumber(),
    "TRACE",
    "DropDownButtonClick: befoore adding orientation");
                        // The list always holds two fixed entries, portrait first and landscape
                        // second, labelled with the ToString text of the Orientation values.
                        var orientations = new ObservableCollection<DropDownItemTemplate>();
                        orientations.Add(new OrientationTemplate(new BitmapImage(new Uri("pack://application:,,,/LayoutEditor;component/Images/2-orientation-portrait-24x24.png")), Orientation.Portrait.ToString()));
                        orientations.Add(new OrientationTemplate(new BitmapImage(new Uri("pack://application:,,,/LayoutEditor;component/Images/3-orientation-landscape-24x24.png")), Orientation.Landscape.ToString()));
                        // The same _appSelection bracket surrounds the programmatic selection for
                        // orientations.
                        _appSelection = true;
                        ButtonOrientation.ItemsList = orientations;
                        // A negative OrientationIndex selects the first entry, which is portrait.
                        ButtonOrientation.list.SelectedIndex = OrientationIndex >= 0 ? OrientationIndex : 0;
                        _toBeAdded = DropDownItemsType.Orientation;
                        (e.Source as DropDownButton).ManagementGrid.Visibility = System.Windows.Visibility.Collapsed;
                        _appSelection = false;
                        ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient,
    System.IO.Path.GetFileName(new StackFrame(true).GetFileName()),
    new StackFrame(true).GetFileLineNumber(),
    "TRACE",
    "DropDownButtonClick: after adding orientation");
                    }
                    else
                        _toBeAdded = DropDownItemsType.None;
                }
            }
            catch (Exception ex)
            {
                // The error entry records only the exception message.
                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient,
    System.IO.Path.GetFileName(new StackFrame(true).GetFileName()),
    new StackFrame(true).GetFileLineNumber(),
    "ERROR",
    "DropDownButtonClick: exception " + ex.Message);
            }
        }

        /// <summary>
        /// Empties any existing border list of the component's current preset but keeps the key.
        /// The given border is added back only when the component uses a border, so switching the
        /// border off leaves an empty list.
        /// </summary>
        public void ChangeBorderReference(BordersPreset border, LayoutComponent layoutComponent)
        {
            Preset CurrentPreset = layoutComponent.CurrentPreset;
            if (CurrentPreset.References.ContainsKey(Semantics.BORDER))
                CurrentPreset.References[Semantics.BORDER].Clear();
            if (layoutComponent.UseBorderView)
                CurrentPreset.AddReference(Semantics.BORDER, border);
        }

        /// <summary>
        /// Adds a placement of an overlay preset. The profile holds a single reference per preset,
        /// and each placement adds a layout reference to it.
        /// </summary>
        public void AddOverlayLayout(Preset selectedPreset, LayoutComponent layoutComponent, object image)
        {
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient,
    System.IO.Path.GetFileName(new StackFrame(true).GetFileName()),
    new StackFrame(true).GetFileLineNumber(),
    "TRACE",
    "AddOverlayLayout: start");
            // The profile reference is added only when no existing layout component uses this
            // preset Id. This count is taken before the new component is created, so a second
            // placement of the same overlay reuses the reference.
            if (GetNumberOfOccurencesById(selectedPreset, LayoutEditorComponents) == 0)
                CurrentProfile.AddReference(Semantics.OVERLAY, selectedPreset);
            // Creates the layout component for the overlay and returns its LayoutsPreset, which is
            // linked below.
            LayoutsPreset lp = AddNewLayoutComponent(DropDownItemsType.Overlay, selectedPreset, layoutComponent, image);
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient,
    System.IO.Path.GetFileName(new StackFrame(true).GetFileName()),
    new StackFrame(true).GetFileLineNumber(),
    "TRACE",
    "AddOverlayLayout: after AddNewLayoutComponent");
            // Each overlay reference whose Id matches gets the new layout. The foreach casts every
            // entry under OVERLAY to OverlaysPreset.
            foreach (OverlaysPreset op in CurrentProfile.References[Semantics.OVERLAY])
                if (op.Id == selectedPreset.Id)
                    op.AddReference(Semantics.LAYOUT, lp);

            // An action is recorded only for a fresh add; during undo or redo replay nothing new
            // is pushed.
            if (!undo && !redo)
            {
                // The action is built from the last entry of LayoutEditorComponents, so this
                // relies on the new component having been appended at the end.
                AddDeleteAction addAction = new AddDeleteAction
                {
                    LayoutComponent = LayoutEditorComponents[LayoutEditorComponents.Count - 1].LayoutComponent,
                    LayoutEditorControl = this,
                    ObjectPreset = LayoutEditorComponents[LayoutEditorComponents.Count - 1].ActualPreset,
                    ObjectPreview = workspace.GetPreviewGrid(LayoutEditorComponents[LayoutEditorComponents.Count - 1].LayoutComponent),
                    AddDeleteType = AddDeleteType.Add
                };
                workspace.AddAction(addAction);
                // CheckActionIndex runs after the action is pushed and before the undo button is
                // enabled.
                CheckActionIndex();
                undoButton.IsEnabled = true;
            }
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient,
    System.IO.Path.GetFileName(new StackFrame(true).GetFileName()),
    new StackFrame(true).GetFileLineNumber(),
    "TRACE",
    "AddOverlayLayout: end");
        }

        /// <summary>
        /// Same flow as the overlay case, but for text watermark presets under the TEXT_WATERMARK
        /// reference.
        /// </summary>
        public void AddTextWTMLayout(Preset selectedPreset, LayoutComponent layoutComponent, object image)
        {
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient,
    System.IO.Path.GetFileName(new StackFrame(true).GetFileName()),
    new StackFrame(true).GetFileLineNumber(),
    "TRACE",
    "AddTextWTMLayout: start");
            // The profile reference is added only for the first component using this preset Id,
            // counted before the new one is created.
            if (GetNumberOfOccurencesById(selectedPreset, LayoutEditorComponents) == 0)
                CurrentProfile.AddReference(Semantics.TEXT_WATERMARK, selectedPreset);
            LayoutsPreset lp = AddNewLayoutComponent(DropDownItemsType.TextWatermark, selectedPreset, layoutComponent, image);
            // Each matching text watermark reference in the profile receives the new layout.
            foreach (TextWatermarksPreset tp in CurrentProfile.References[Semantics.TEXT_WATERMARK])
                if (tp.Id == selectedPreset.Id)
                    tp.AddReference(Semantics.LAYOUT, lp);
            if (!undo && !redo)
            {
                // As with overlays, the add action takes its data from the last component in
                // LayoutEditorComponents.
                AddDeleteAction addAction = new AddDeleteAction
                {
                    LayoutComponent = LayoutEditorComponents[LayoutEditorComponents.Count - 1].LayoutComponent,
                    LayoutEditorControl = this,
                    ObjectPreset = LayoutEditorComponents[LayoutEditorComponents.Count - 1].ActualPreset,
                    ObjectPreview = workspace.GetPreviewGrid(LayoutEditorComponents[LayoutEditorComponents.Count - 1].LayoutComponent),
                    AddDeleteType = AddDeleteType.Add
                };
                workspace.AddAction(addAction);
                CheckActionIndex();
                undoButton.IsEnabled = true;
            }
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient,
    System.IO.Path.GetFileName(new StackFrame(true).GetFileName()),
    new StackFrame(true).GetFileLineNumber(),
    "TRACE",
    "AddTextWTMLayout: end");
        }

        /// <summary>
        /// Only one signature is placed. The first call adds it, and later calls offer to replace
        /// the existing one after a yes/no confirmation.
        /// </summary>
        public void AddSignatureLayout(Preset selectedPreset, LayoutComponent layoutComponent, object image)
        {
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient,
    System.IO.Path.GetFileName(new StackFrame(true).GetFileName()),
    new StackFrame(true).GetFileLineNumber(),
    "TRACE",
    "AddSignatureLayout: start");
            // addedSignature is set before anything else, and the profile reference is added
            // without the per-Id count used for the other types.
            if (!addedSignature)
            {
                addedSignature = true;
                CurrentProfile.AddReference(Semantics.SIGNATURE, selectedPreset);
                LayoutsPreset lp = AddNewLayoutComponent(DropDownItemsType.Signature, selectedPreset, layoutComponent, image);
                // Each signature reference in the profile with a matching Id receives the new
                // layout.
                foreach (SignaturesPreset sp in CurrentProfile.References[Semantics.SIGNATURE])
                    if (sp.Id == selectedPreset.Id)
                        sp.AddReference(Semantics.LAYOUT, lp);

                if (!undo && !redo)
                {
                    // As with the other types, the add action is built from the last component in
                    // LayoutEditorComponents.
                    AddDeleteAction addAction = new AddDeleteAction
                    {
                        LayoutComponent = LayoutEditorComponents[LayoutEditorComponents.Count - 1].LayoutComponent,
                        LayoutEditorControl = this,
                        ObjectPreset = LayoutEditorComponents[LayoutEditorComponents.Count - 1].ActualPreset,
                        ObjectPreview = workspace.GetPreviewGrid(LayoutEditorComponents[LayoutEditorComponents.Count - 1].LayoutComponent),
                        AddDeleteType = AddDeleteType.Add
                    };
                    workspace.AddAction(addAction);
                    CheckActionIndex();
                    undoButton.IsEnabled = true;
                }
            }
            else
            {
                // Both message texts come from the layout component's resource table; answering No
                // leaves the existing signature unchanged.
                if (MessageBox.Show(LayoutComponent._resources["ReplaceSignatureConfirmation"].ToString(), LayoutComponent._resources["ConfirmReplacement"].ToString(), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // The first component whose preset is a SignaturesPreset is replaced; a
                    // negative index means none was found and nothing happens.
                    int signatureToReplace = GetPresetIndexByType(LayoutEditorComponents, typeof(SignaturesPreset));
                    if (signatureToReplace > -1)
                    {
                        // The action is created only outside undo and redo, so ra stays null
                        // during replay, and the later check uses the same condition.
                        ReplaceAction ra = null;
                        if (!undo && !redo)
                        {
                            // The previous preset and preview are captured before ReplaceSignature
                            // changes the component.
                            ra = new ReplaceAction
                            {
                                LayoutComponent = LayoutEditorComponents[signatureToReplace].LayoutComponent,
                                ObjectIndex = signatureToReplace,
                                ObjectType = DropDownItemsType.Signature,
                                LayoutEditorControl = this,
                                PreviousObjectPreset = LayoutEditorComponents[signatureToReplace].ActualPreset,
                                PreviousObjectPreview = workspace.GetPreviewGrid(LayoutEditorComponents[signatureToReplace].LayoutComponent),
                                CurrentObjectPreset = selectedPreset
                            };
                            workspace.AddAction(ra);
                            CheckActionIndex();
                            undoButton.IsEnabled = true;
                        }
                        // The new preview exists only after the replacement, so the action's
                        // current preview is filled in afterwards.
                        ReplaceSignature(selectedPreset, signatureToReplace, true, null);
                        if (!undo && !redo)
                            ra.CurrentObjectPreview = workspace.GetPreviewGrid(LayoutEditorComponents[signatureToReplace].LayoutComponent);
                    }
                }
            }
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient,
    System.IO.Path.GetFileName(new StackFrame(true).GetFileName()),
    new StackFrame(true).GetFileLineNumber(),
    "TRACE",
    "AddSignatureLayout: end");
        }
    }
}
