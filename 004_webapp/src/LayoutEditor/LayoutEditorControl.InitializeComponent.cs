/*
 * Builds the layout editor's whole interface in code, handles editing and the image watermark
 * drop-down, and adds small helpers used with it. InitializeComponent creates every panel, button
 * and atom, stores them in the control's fields and attaches the handlers, so it must run before
 * anything reads those fields. The edit button and the image watermark handlers read the selected
 * or focused entry and forward the work to the layout data or the drop-down. The remaining classes
 * are two value converters and one-event publishers that raise their event with themselves as
 * sender and null arguments.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using NovaPDFComponent;
using NovaPDFComponent.BordersComponentNamespace;
using NovaPDFComponent.ImageWatermarksComponentNamespace;
using NovaPDFComponent.LayoutComponentNamespace;
using NovaPDFComponent.OverlaysComponentNamespace;
using NovaPDFComponent.SignaturesComponentNamespace;
using NovaPDFComponent.TextWatermarksComponentNamespace;
using NovaPDFUtils.NovaUtil;
using System.ComponentModel;
using ServiceClient.ServiceClientNamespace;
using System.Windows.Controls.Primitives;
using WAFramework;

namespace LayoutEditor
{
    public partial class LayoutEditorControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so a single value is shared by every instance of the control.
        /// </summary>
        public static bool ShowSDKValues = false;

        /// <summary>
        /// Registered once when the class is first used, with BorderSelectionAtom as owner; the
        /// event bubbles up from where it is raised. A second registration with the same name and
        /// owner would throw.
        /// </summary>
        public static readonly RoutedEvent BorderNewButtonClickEvent = EventManager.RegisterRoutedEvent ("BorderNewButtonClick", RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (BorderSelectionAtom));

        /// <summary>
        /// The root is a 2 by 2 grid: row 0 holds the toolbar, row 1 column 0 the object list and
        /// value panels, and row 1 column 1 the workspace. The auto-sized row and column take their
        /// content's size and the others take the rest.
        /// </summary>
        public void InitializeComponent ()
        {
            Grid root = new Grid ();
            root.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
            root.RowDefinitions.Add (new RowDefinition ());
            root.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });
            root.ColumnDefinitions.Add (new ColumnDefinition ());

            // view, watermarks and other groups
            StackPanel groupsPanel = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
            // Spanning both columns puts the toolbar above both the object panels and the
            // workspace.
            Grid.SetColumnSpan (groupsPanel, 2);

            ButtonForms = new DropDownButton { Name = "ButtonForms" };
            ButtonOrientation = new DropDownButton { Name = "ButtonOrientation" };
            ViewGroupLabel = new Label { Name = "ViewGroupLabel", Content = "View" };
            ViewGroupSeparator = new Separator { Name = "ViewGroupSeparator" };
            ButtonTextWTM = new DropDownButton { Name = "ButtonTextWTM" };
            ButtonImageWTM = new ImageDropDownButton { Name = "ButtonImageWTM" };
            WatermarksGroupLabel = new Label { Name = "WatermarksGroupLabel", Content = "Watermarks" };
            WatermarksGroupSeparator = new Separator { Name = "WatermarksGroupSeparator" };
            ButtonOverlays = new DropDownButton { Name = "ButtonOverlays" };
            ButtonSignatures = new DropDownButton { Name = "ButtonSignatures" };
            OtherGroupLabel = new Label { Name = "OtherGroupLabel", Content = "Other" };
            OtherGroupSeparator = new Separator { Name = "OtherGroupSeparator" };
            // Five drop-down buttons share the same click and selection handlers. ButtonImageWTM
            // is not in this array; it gets its own click and focus handlers below and shares only
            // the selection handler.
            foreach (DropDownButton button in new DropDownButton[] { ButtonForms, ButtonOrientation, ButtonTextWTM, ButtonOverlays, ButtonSignatures })
            {
                button.DropDownButtonClick += DropDownButtonClick;
                button.DropDownListSelectionChanged += ComboBoxListSelectionChanged;
            }
            ButtonTextWTM.NewButtonClick += ButtonTextWTM_NewButtonClick;
            ButtonTextWTM.ManageButtonClick += ButtonTextWTM_ManageButtonClick;
            ButtonOverlays.NewButtonClick += ButtonOverlays_NewButtonClick;
            ButtonOverlays.ManageButtonClick += ButtonOverlays_ManageButtonClick;
            ButtonSignatures.NewButtonClick += ButtonSignatures_NewButtonClick;
            ButtonSignatures.ManageButtonClick += ButtonSignatures_ManageButtonClick;
            ButtonImageWTM.ImageDropDownButtonClick += ButtonImageWTM_ImageDropDownButtonClick;
            ButtonImageWTM.FocusedItemChanged += ButtonImageWTM_FocusedItemChanged;
            ButtonImageWTM.DropDownListSelectionChanged += ComboBoxListSelectionChanged;
            ButtonImageWTM.NewButtonClick += ButtonImageWTM_NewButtonClick;
            ButtonImageWTM.ManageButtonClick += ButtonImageWTM_ManageButtonClick;
            undoButton = new Button { Name = "undoButton", Content = "Undo" };
            undoButton.Click += UndoButton_Click;
            redoButton = new Button { Name = "redoButton", Content = "Redo" };
            redoButton.Click += RedoButton_Click;

            // The horizontal panel lays children out left to right in this order, so each group's
            // label and separator come after its buttons, and undo and redo end the toolbar.
            groupsPanel.Children.Add (ButtonForms);
            groupsPanel.Children.Add (ButtonOrientation);
            groupsPanel.Children.Add (ViewGroupLabel);
            groupsPanel.Children.Add (ViewGroupSeparator);
            groupsPanel.Children.Add (ButtonTextWTM);
            groupsPanel.Children.Add (ButtonImageWTM);
            groupsPanel.Children.Add (WatermarksGroupLabel);
            groupsPanel.Children.Add (WatermarksGroupSeparator);
            groupsPanel.Children.Add (ButtonOverlays);
            groupsPanel.Children.Add (ButtonSignatures);
            groupsPanel.Children.Add (OtherGroupLabel);
            groupsPanel.Children.Add (OtherGroupSeparator);
            groupsPanel.Children.Add (undoButton);
            groupsPanel.Children.Add (redoButton);
            root.Children.Add (groupsPanel);

            // layout objects and their values
            LayoutAtomsPanel = new Grid { Name = "LayoutAtomsPanel" };
            // Row 1, column 0: below the toolbar and left of the workspace.
            Grid.SetRow (LayoutAtomsPanel, 1);
            // The first row is star-sized and takes the space left after the three auto-sized rows
            // below it, which hold the name, the layout values and the value tabs.
            MyGrid = new RowDefinition ();
            LayoutAtomsPanel.RowDefinitions.Add (MyGrid);
            LayoutAtomsPanel.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
            LayoutAtomsPanel.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
            LayoutAtomsPanel.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });

            LayoutsListBoxGrid = new Grid { Name = "LayoutsListBoxGrid" };
            LayoutsListBoxGrid.ColumnDefinitions.Add (new ColumnDefinition ());
            LayoutsListBoxGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });

            // Each item's text comes from LayoutComponent.PresetNameView, so the items are
            // expected to be LayoutItemTemplate objects; RenameAction writes that same property.
            selectedLayoutObjects = new ListBox { Name = "selectedLayoutObjects", DisplayMemberPath = "LayoutComponent.PresetNameView" };
            selectedLayoutObjects.SelectionChanged += SelectedLayoutObjects_SelectionChanged;
            LayoutsListBoxGrid.Children.Add (selectedLayoutObjects);

            StackPanel objectButtonsPanel = new StackPanel ();
            Grid.SetColumn (objectButtonsPanel, 1);
            upButton = new Button { Name = "upButton", Content = "Up" };
            upButton.Click += UpButton_Click;
            downButton = new Button { Name = "downButton", Content = "Down" };
            downButton.Click += DownButton_Click;
            ButtonLock = new LockButton { Name = "ButtonLock" };
            ButtonLock.LockButtonClick += LockButton_Click;
            deleteButton = new Button { Name = "deleteButton", Content = "Delete" };
            deleteButton.Click += DeleteButton_Click;
            editButton = new Button { Name = "editButton", Content = "Edit" };
            editButton.Click += editButton_Click;
            objectButtonsPanel.Children.Add (upButton);
            objectButtonsPanel.Children.Add (downButton);
            objectButtonsPanel.Children.Add (ButtonLock);
            objectButtonsPanel.Children.Add (deleteButton);
            objectButtonsPanel.Children.Add (editButton);
            LayoutsListBoxGrid.Children.Add (objectButtonsPanel);
            LayoutAtomsPanel.Children.Add (LayoutsListBoxGrid);

            // Rows 1 to 3 go below the list grid, which sits in row 0 because it sets no row.
            NameAtom = new NameAtom { Name = "NameAtom" };
            Grid.SetRow (NameAtom, 1);
            NameAtom.SourceUpdated += NameAtom_SourceUpdated;
            NameAtom.LostFocus += NameAtom_LostFocus;
            LayoutAtomsPanel.Children.Add (NameAtom);

            this.LayoutValues = new LayoutValues { Name = "LayoutValues" };
            this.LayoutValues.LayoutDropDownButtonClick += LayoutDropDownButtonClick;
            Grid.SetRow (this.LayoutValues, 2);
            LayoutAtomsPanel.Children.Add (this.LayoutValues);

            TabControl valuesTabs = new TabControl ();
            Grid.SetRow (valuesTabs, 3);

            ObjectValuesTab = new TabItem { Name = "ObjectValuesTab", Header = "Object" };
            StackPanel objectValuesPanel = new StackPanel ();
            MeasurementUnitAtom = new MeasurementUnitAtom { Name = "MeasurementUnitAtom" };
            AnchorsAtom = new AnchorsAtom { Name = "AnchorsAtom" };
            SizeAtom = new SizeAtom { Name = "SizeAtom" };
            AspectRatioAtom = new AspectRatioAtom { Name = "AspectRatioAtom" };
            StretchingAtom = new StretchingAtom { Name = "StretchingAtom" };
            RotationAtom = new RotationAtom { Name = "RotationAtom" };
            objectValuesPanel.Children.Add (MeasurementUnitAtom);
            objectValuesPanel.Children.Add (AnchorsAtom);
            objectValuesPanel.Children.Add (SizeAtom);
            objectValuesPanel.Children.Add (AspectRatioAtom);
            objectValuesPanel.Children.Add (StretchingAtom);
            objectValuesPanel.Children.Add (RotationAtom);
            ObjectValuesTab.Content = objectValuesPanel;
            valuesTabs.Items.Add (ObjectValuesTab);

            PageValuesTab = new TabItem { Name = "PageValuesTab", Header = "Page" };
            StackPanel pageValuesPanel = new StackPanel ();
            UseBordersAtom = new BordersAtom { Name = "UseBordersAtom" };
            BorderContainer = new Grid { Name = "BorderContainer" };
            BordersSelectionsAtom = new BorderSelectionAtom2 { Name = "BordersSelectionsAtom" };
            BordersSelectionsAtom.PresetSelectionChanged += BordersSelectionsAtom_PresetSelectionChanged;
            // Two handlers are attached to the same event, so each New click runs both.
            BordersSelectionsAtom.NewButtonClick += BordersSelectionsAtom_NewButtonClick_1;
            BordersSelectionsAtom.NewButtonClick += BordersSelectionsAtom_NewButtonClick;
            BordersSelectionsAtom.ManageButtonClick += BordersSelectionsAtom_ManageButtonClick;
            BorderContainer.Children.Add (BordersSelectionsAtom);
            PagesAtom = new PagesAtom { Name = "PagesAtom" };
            pageValuesPanel.Children.Add (UseBordersAtom);
            pageValuesPanel.Children.Add (BorderContainer);
            pageValuesPanel.Children.Add (PagesAtom);
            PageValuesTab.Content = pageValuesPanel;
            valuesTabs.Items.Add (PageValuesTab);

            LayoutAtomsPanel.Children.Add (valuesTabs);
            root.Children.Add (LayoutAtomsPanel);

            // workspace with its modes and zoom
            workspaceGrid = new Grid { Name = "workspaceGrid" };
            // Row 1, column 1: the workspace fills the space to the right of the object panels.
            Grid.SetRow (workspaceGrid, 1);
            Grid.SetColumn (workspaceGrid, 1);
            workspaceGrid.RowDefinitions.Add (new RowDefinition ());
            workspaceGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });

            // ClipToBounds keeps zoomed or panned content from drawing outside the workspace area.
            workspace = new Workspace { Name = "workspace", ClipToBounds = true };
            workspaceGrid.Children.Add (workspace);

            selectRoot = new StackPanel { Name = "selectRoot", Orientation = System.Windows.Controls.Orientation.Horizontal };
            Grid.SetRow (selectRoot, 1);
            buttonSelect = new ToggleButton { Name = "buttonSelect", Content = "Select" };
            buttonSelect.Click += buttonSelect_Click;
            buttonTransform = new ToggleButton { Name = "buttonTransform", Content = "Transform" };
            buttonTransform.Click += buttonTransform_Click;
            buttonPanMode = new ToggleButton { Name = "buttonPanMode", Content = "Pan" };
            buttonPanMode.Click += ButtonPanMode_Click;
            // Zoom in percent from 10 to 500, starting at 100; the label next to it shows the
            // value through doubleToString, for example 100 as "100.0 %".
            sliderZoom = new Slider { Name = "sliderZoom", Minimum = 10, Maximum = 500, Value = 100 };
            sliderZoom.ValueChanged += SliderZoom_ValueChanged;
            sliderZoomValue = new Label { Name = "sliderZoomValue" };
            sliderZoomValue.SetBinding (ContentControl.ContentProperty, new Binding ("Value") { Source = sliderZoom, Converter = new doubleToString () });
            buttonResetMode = new Button { Name = "buttonResetMode", Content = "Fit" };
            buttonResetMode.Click += ButtonResetMode_Click;
            buttonSelect.KeyDown += buttonShow_KeyDown;
            buttonTransform.KeyDown += buttonShow_KeyDown;
            buttonPanMode.KeyDown += buttonShow_KeyDown;
            selectRoot.Children.Add (buttonSelect);
            selectRoot.Children.Add (buttonTransform);
            selectRoot.Children.Add (buttonPanMode);
            selectRoot.Children.Add (sliderZoom);
            selectRoot.Children.Add (sliderZoomValue);
            selectRoot.Children.Add (buttonResetMode);
            workspaceGrid.Children.Add (selectRoot);

            root.Children.Add (workspaceGrid);
            // Setting Content makes root the control's only child.
            Content = root;
        }

        /// <summary>
        /// Needs a selected item: with no selection, reading ActualPreset throws. The preset's type
        /// picks the semantic and the component GUID the request goes to. The checks are separate
        /// ifs, so a preset of none of the four types is sent with Guid.Empty and an empty
        /// semantic.
        /// </summary>
        private void editButton_Click (object sender, RoutedEventArgs e)
        {
            string semanticToUse = string.Empty;
            Guid componentGUIDToSendRequestTo = Guid.Empty;
            Preset presetToEdit = ((LayoutItemTemplate)selectedLayoutObjects.SelectedItem).ActualPreset;

            if (presetToEdit is TextWatermarksPreset)
            {
                semanticToUse = Semantics.TEXT_WATERMARK;
                componentGUIDToSendRequestTo = TextWTMsComponent.GUID;
            }

            if (presetToEdit is ImageWatermarksPreset)
            {
                semanticToUse = Semantics.IMAGE_WATERMARK;
                componentGUIDToSendRequestTo = ImageWTMsComponent.GUID;
            }

            if (presetToEdit is OverlaysPreset)
            {
                semanticToUse = Semantics.OVERLAY;
                componentGUIDToSendRequestTo = OverlaysComponent.GUID;
            }

            if (presetToEdit is SignaturesPreset)
            {
                semanticToUse = Semantics.SIGNATURE;
                componentGUIDToSendRequestTo = SignaturesComponent.GUID;
            }

            LayoutEditorData.SendObjectRequest (componentGUIDToSendRequestTo, presetToEdit, false, semanticToUse);
        }

        #region ItemSourceChanges

        /// <summary>
        /// Fills the image watermark drop-down each time it opens. Without a profile the event is
        /// only marked handled. Otherwise ListBoxPresets is cleared in place rather than replaced,
        /// so a control already bound to it sees the new entries. _toBeAdded records that the
        /// chosen entry is an image watermark only when the event came from ButtonImageWTM.
        /// </summary>
        void ButtonImageWTM_ImageDropDownButtonClick (object sender, RoutedEventArgs e)
        {
            if (CurrentProfile == null)
            {
                e.Handled = true;
                return;
            }
            
            e.Handled = true;
            // changing the state of the current button
            (sender as ImageDropDownButton).SetLinkVisibility (true);

            // updating the template data list
            if (ListBoxPresets == null) 
                ListBoxPresets = new ObservableCollection<DropDownItemTemplate> ();
            else
                ListBoxPresets.Clear ();

            string senderName = ((System.Windows.Controls.Primitives.ToggleButton)e.OriginalSource).Name;

            if (((ImageDropDownButton)e.Source).Name == "ButtonImageWTM")
            {
                if (ImageWTMsComponent.Presets != null)
                {
                    // Previews are built once, when the cache is empty, and are keyed by preset
                    // Id; later openings reuse them as long as the dictionary is not empty.
                    if (_imageWTMsPreviews == null)
                    {
                        _imageWTMsPreviews = new Dictionary<Guid, Grid>();
                    }

                    if (_imageWTMsPreviews.Count == 0)
                    {
                        _imageWTMsPreviews = GeneratePreviewsForImageWTMsPresets ();
                    }

                    foreach (Preset preset in ImageWTMsComponent.Presets)
                    {
                        ImageItemTemplate data;
                        // A name used by more than one preset gets its author added: two "Logo"
                        // presets by authors A and B show as "Logo(A)" and "Logo(B)", while a
                        // unique name is shown as is.
                        if (GetNumberOfOccurencesByName(preset, ImageWTMsComponent.Presets) > 1)
                        {
                            data = new ImageItemTemplate(GetPreviewContainer(_imageWTMsPreviews, preset.Id), preset.Metadata.Name.ToString() + "(" + preset.Metadata.Author.ToString() + ")", preset.Metadata.Description);
                        }
                        else
                        {
                            data = new ImageItemTemplate(GetPreviewContainer(_imageWTMsPreviews, preset.Id), preset.Metadata.Name.ToString(), preset.Metadata.Description);
                        }
                        // Entries are added in Presets order, which the focus handler relies on
                        // when it indexes Presets by list position.
                        ListBoxPresets.Add (data);
                    }
                }

                // setting the itemsource of the data
                ButtonImageWTM.ItemsList = ListBoxPresets;
                _toBeAdded = DropDownItemsType.ImageWatermark;
            }
            else
            {
                _toBeAdded = DropDownItemsType.None;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Shows the preview and description of the entry that has focus. The entry's position in
        /// ItemsList is reused as the index into ImageWTMsComponent.Presets, so both must be in the
        /// same order. The focused item must be in ItemsList, because IndexOf returns -1 otherwise
        /// and the indexer then throws.
        /// </summary>
        private void ButtonImageWTM_FocusedItemChanged (object sender, RoutedEventArgs e)
        {
            if (CurrentProfile == null)
            {
                e.Handled = true;
                return;
            }

            // getting the item that generated the event
            int itemNo = ButtonImageWTM.ItemsList.IndexOf (((ListBoxItem)e.OriginalSource).Content as ImageItemTemplate);
            DropDownItemTemplate item = ButtonImageWTM.ItemsList[itemNo];

            // updating the preview data
            ButtonImageWTM.PreviewImage.Content = ((ImageItemTemplate)ButtonImageWTM.ItemsList[itemNo]).Preview;
            // The description is read from the preset itself, not from the template's Description.
            ButtonImageWTM.PreviewDescription.Text = ((ImageWatermarksPreset)ImageWTMsComponent.Presets[itemNo]).Metadata.Description;
            e.Handled = true;
        }

        #endregion
    }

    /// <summary>
    /// Formats the zoom value with one decimal and a percent sign, for example 12.5 as "12.5 %";
    /// null gives UnsetValue, so the binding uses its fallback.
    /// </summary>
    public class doubleToString : IValueConverter
    {
        public object Convert (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value != null ? string.Format ("{0:0.0} %", value) : DependencyProperty.UnsetValue;
        }

        public object ConvertBack (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxes the value as an int before widening it to double, so it accepts only boxed
            // ints.
            return value != null ? System.Convert.ToDouble(((int) value)) : DependencyProperty.UnsetValue;
        }
    }

    /// <summary>
    /// Wraps one event so other code can trigger it through Refresh. With no subscribers nothing
    /// happens; otherwise handlers receive this object as sender and null arguments.
    /// </summary>
    public class RefreshListsEventDef
    {
        public delegate void RefreshListsDelegate (object sender, EventArgs e);
        public event RefreshListsDelegate RefreshListEvent;

        private void OnRefreshListEvent (object sender, EventArgs e)
        {
            if (RefreshListEvent != null)
                RefreshListEvent (sender, e);
        }

        public void Refresh ()
        {
            OnRefreshListEvent (this, null);
        }
    }

    /// <summary>
    /// Same pattern, except that the preset passed to AddLayout is handed to each handler.
    /// </summary>
    public class AddLayoutEventDef
    {
        public delegate void AddLayoutDelegate (object sender, Preset objPreset);
        public event AddLayoutDelegate AddLayoutEvent;

        private void OnAddLayoutEvent (object sender, Preset objPreset)
        {
            if (AddLayoutEvent != null)
                AddLayoutEvent (sender, objPreset);
        }

        public void AddLayout (Preset objPreset)
        {
            OnAddLayoutEvent (this, objPreset);
        }
    }


    /// <summary>
    /// Like RefreshListsEventDef, this class and the next two carry no payload; calling the public
    /// method runs every subscribed handler in turn.
    /// </summary>
    public class ClearActionsEventDef
    {
        public delegate void ClearActionsDelegate (object sender, EventArgs e);
        public event ClearActionsDelegate ClearActionsEvent;

        private void OnClearActionsEvent (object sender, EventArgs e)
        {
            if (ClearActionsEvent != null)
                ClearActionsEvent (sender, e);
        }

        public void ClearActions ()
        {
            OnClearActionsEvent (this, null);
        }
    }

    public class SaveTransformsEventDef
    {
        public delegate void SaveTransformsDelegate (object sender, EventArgs e);
        public event SaveTransformsDelegate SaveTransformsEvent;

        private void OnSaveTransformsEvent (object sender, EventArgs e)
        {
            if (SaveTransformsEvent != null)
                SaveTransformsEvent (sender, e);
        }

        public void SaveTransforms ()
        {
            OnSaveTransformsEvent (this, null);
        }
    }

    public class CheckZIndexesEventDef
    {
        public delegate void CheckZIndexesDelegate (object sender, EventArgs e);
        public event CheckZIndexesDelegate CheckZIndexesEvent;

        private void OnCheckZIndexesEvent (object sender, EventArgs e)
        {
            if (CheckZIndexesEvent != null)
                CheckZIndexesEvent (sender, e);
        }

        public void CheckZIndexes ()
        {
            OnCheckZIndexesEvent (this, null);
        }
    }

    /// <summary>
    /// With no handler, FinishedUpdate returns false; with several, the multicast delegate returns
    /// only the last handler's result.
    /// </summary>
    public class FinishedUpdateEventDef
    {
        public delegate bool FinishedUpdateDelegate (object sender, EventArgs e);
        public event FinishedUpdateDelegate FinishedUpdateEvent;

        private bool OnFinishedEvent (object sender, EventArgs e)
        {
            return (FinishedUpdateEvent != null) && FinishedUpdateEvent (sender, e);
        }

        public bool FinishedUpdate ()
        {
            return OnFinishedEvent (this, null);
        }
    }

    /// <summary>
    /// Pads text with two spaces on each side, for example "Logo" as "  Logo  ". Null or an empty
    /// string gives an empty string, and other objects are padded through ToString. ConvertBack
    /// always returns UnsetValue, so the converter works in one direction only.
    /// </summary>
    public class AddSpacesConverter : IValueConverter
    {
        public object Convert (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (value != null && (value as string) != string.Empty) ? "  " + (value != null ? value.ToString () : null) + "  " : string.Empty;
        }

        public object ConvertBack (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
