/*
 * Sets up the layout editor control and reloads its presets. The constructor creates the static
 * event definitions and subscribes them to this instance's handlers. It also binds the item list
 * and the selection list and resets the selection, orientation and form indexes.
 * RefreshPresetsLists either creates the watermark, overlay, signature, content and border
 * components on first use or empties their presets, then refills each one from LayoutEditorData.
 * It also finds or creates the current profile's action history, hands it to the workspace and
 * clears the cached preview grids. Events raised through the static definitions come back to the
 * handlers here, which add a layout for a preset or report whether the selected item finished
 * updating.
 */
namespace LayoutEditor
{    
    using Microsoft.Win32;
    using NovaPDFComponent;
    using NovaPDFComponent.BordersComponentNamespace;
    using NovaPDFComponent.ContentComponentNamespace;
    using NovaPDFComponent.DocumentOptionsComponentNamespace;
    using NovaPDFComponent.FontsManagerComponentNamespace;
    using NovaPDFComponent.ImageWatermarksComponentNamespace;
    using NovaPDFComponent.LayoutComponentNamespace;
    using NovaPDFComponent.OverlaysComponentNamespace;
    using NovaPDFComponent.SignaturesComponentNamespace;
    using NovaPDFComponent.TextWatermarksComponentNamespace;
    using NovaPDFComponent.TransformationComponentNamespace;
    using ServiceClient;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Markup;
    using System.Windows.Threading;
    using WAFramework;

    public partial class LayoutEditorControl : UserControl, INotifyPropertyChanged
    {

        /// <summary>
        /// Static, so every instance shares it, and each constructor replaces it with a new
        /// monitor. Its LogModules, ModuleID and IsEnabled values are passed to every WriteLog call
        /// in this file.
        /// </summary>
        public static ServiceClient.LogRegistryMonitor LogMonitor;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached. Setting a bound property before
        /// any binding exists, as the constructor does, does nothing.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public static ResourceDictionary _resources;
        /// <summary>
        /// Set to false when the constructor starts and to true as its last setup step.
        /// </summary>
        private bool shouldZoom;
        public int FormIndex { set; get; }
        public Orientation Orientation { set; get; }
        public int OrientationIndex { set; get; }
        public bool IsRotationEnabled { set; get; }
        public bool IsScaleEnabled { set; get; }
        public bool IsTranslationEnabled { set; get; }
        private DropDownItemsType _toBeAdded;
        private Form _form;
        /// <summary>
        /// Static and shared by every instance; each constructor resets it to OperationType.None.
        /// </summary>
        public static OperationType Operation;
        private bool addedSignature = false;
        /// <summary>
        /// The constructor recreates these static event definitions and subscribes them to that
        /// instance's handlers. A later instance replaces them, so raising them reaches the
        /// handlers of the most recently constructed control.
        /// </summary>
        public static RefreshListsEventDef ListsRefresher;
        public static AddLayoutEventDef AddLayoutEv;
        public static ClearActionsEventDef ActionsCleaner;
        public static SaveTransformsEventDef SaveTransformsForLayouts;
        public static CheckZIndexesEventDef CheckZIndexesEvent;
        public readonly int Z_INDEX_INCREMENT = 5;
        public Preset CurrentProfile { get; set; }
        public Collection<Preset> ComponentPresets { get; set; }
        public Collection<Form> Forms { get; set; }
        public ILayoutEditorData LayoutEditorData { get; set; }
        public OverlaysComponent OverlaysComponent { get; set; }
        public SignaturesComponent SignaturesComponent { get; set; }
        public ImageWatermarksComponent ImageWTMsComponent { get; set; }
        public TextWatermarksComponent TextWTMsComponent { get; set; }
        public ContentComponent ContentComponent { get; set; }
        public BordersComponent BorderComponent { get; set; }
        /// <summary>
        /// Holds one entry per profile Id, found through ExistProfileActionsList.
        /// RefreshPresetsLists adds an entry the first time it sees a profile.
        /// </summary>
        public List<ProfileActions> ProfilesActions { get; set; }
        public bool undo = false;
        public bool redo = false;
        private bool _appSelection = false;
        public bool _refresh = false;
        public int MaxActionCount;
        private int count = 0;
        public WAFramework.Component.PreModifyEventHandler PreModifyHandler { get; set; }
        public Collection<DropDownItemTemplate> ListBoxPresets { get; set; }
        private LayoutComponent ContentLayoutComponent { get; set; }
        private int formID;
        public static FinishedUpdateEventDef FinishedUpdateEvent;
        private SignaturesComponent _comboSignatureComponent;
        private Grid _previewComboContainer;

        private ObservableCollection<LayoutItemTemplate> _layoutEditorComponents;
        /// <summary>
        /// The setter raises a change notification so bindings pick up a replaced collection, not
        /// only changes to its items.
        /// </summary>
        public ObservableCollection<LayoutItemTemplate> LayoutEditorComponents
        {
            get
            {
                return _layoutEditorComponents;
            }
            set
            {
                _layoutEditorComponents = value;
                this.OnPropertyChanged("LayoutEditorComponents");
            }
        }

        private Dictionary<string, AtomBehavior> _layoutEditorBehaviors;
        private Dictionary<string, AtomBehavior> _objectBehaviors;
        /// <summary>
        /// Preview grids keyed by Guid. RefreshPresetsLists empties each one that exists and leaves
        /// a null dictionary null.
        /// </summary>
        private Dictionary<Guid, Grid> _textWTMsPreviews;
        private Dictionary<Guid, Grid> _imageWTMsPreviews;
        private Dictionary<Guid, Grid> _signaturesPreviews;
        private Dictionary<Guid, Grid> _overlaysPreviews;

        /// <summary>
        /// Static, so one page size is shared by every instance.
        /// </summary>
        public static double PageWidth;
        public static double PageHeight;
        public int hiddenZIndexCount = 0;
        public string AdditionalInfo;
        public string SecondaryAdditionalInfo;

        public bool FinishedUpdate = false;

        /// <summary>
        /// The order of steps matters. LayoutEditorComponents is created before InitializeComponent
        /// and before the panel bindings that use it. Every static event definition is created and
        /// subscribed before the constructor returns.
        /// </summary>
        public LayoutEditorControl()
        {

            LogMonitor = new ServiceClient.LogRegistryMonitor();
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "LayoutEditorControl: start");
            shouldZoom = false;
            ActionsCleaner = new ClearActionsEventDef();
            ActionsCleaner.ClearActionsEvent += new ClearActionsEventDef.ClearActionsDelegate(LayoutEditor_ClearActionsEvent);
            SaveTransformsForLayouts = new SaveTransformsEventDef();
            SaveTransformsForLayouts.SaveTransformsEvent += new SaveTransformsEventDef.SaveTransformsDelegate(SaveTransformsForLayouts_SaveTransformsEvent);
            CheckZIndexesEvent = new CheckZIndexesEventDef();
            CheckZIndexesEvent.CheckZIndexesEvent += new CheckZIndexesEventDef.CheckZIndexesDelegate(CheckZIndexes_CheckZIndexesEvent);
            FinishedUpdateEvent = new FinishedUpdateEventDef();
            FinishedUpdateEvent.FinishedUpdateEvent += new FinishedUpdateEventDef.FinishedUpdateDelegate(FinishedUpdateEvent_FinishedUpdateEvent);

            this.LayoutEditorComponents = new ObservableCollection<LayoutItemTemplate>();

            InitializeComponent();
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "LayoutEditorControl: after comp initialization");
            this.ButtonImageWTM.SetCenterContainerStyle();
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "LayoutEditorControl: after SetCenterContainerStyle");
            // Gives the workspace a reference back to this control.
            this.workspace._layoutEditor = this;
            // The atoms panel binds directly to the item collection. The selection list binds to
            // the control itself and starts with no selection (-1).
            this.LayoutAtomsPanel.DataContext = this.LayoutEditorComponents;
            this.selectedLayoutObjects.DataContext = this;
            this.selectedLayoutObjects.SelectedIndex = -1;
            // Runs once here, before any profile's action history has been handed to the
            // workspace, and again at the end of RefreshPresetsLists.
            CheckActionIndex();
            ListsRefresher = new RefreshListsEventDef();
            ListsRefresher.RefreshListEvent += new RefreshListsEventDef.RefreshListsDelegate(LayoutEditor_RefreshListEvent);
            _refresh = false;
            AddLayoutEv = new AddLayoutEventDef();
            AddLayoutEv.AddLayoutEvent += new AddLayoutEventDef.AddLayoutDelegate(AddLayoutEv_AddLayoutEvent);
            Operation = OperationType.None;
            // ShowSDKValues decides whether the LayoutValues panel is shown; Collapsed also frees
            // the space the panel would take.
            if (ShowSDKValues)
            {
                this.LayoutValues.Visibility = Visibility.Visible;
            }
            else
            {
                this.LayoutValues.Visibility = Visibility.Collapsed;
            }
            ProfilesActions = new List<ProfileActions>();

            shouldZoom = true;

            // Both indexes start at -1, the same no-selection value given to the selection list.
            this.OrientationIndex = -1;
            this.FormIndex = -1;
            this._appSelection = false;
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "LayoutEditorControl: ending");
        }

        /// <summary>
        /// Returns the _finishedUpdate flag of the LayoutEditorComponents item at the selected
        /// index. For example, with three items and SelectedIndex 2, the third item's flag is
        /// returned. The result is false when nothing is selected or the index is negative. It is
        /// also false when any exception is thrown, such as an index past the end of the
        /// collection.
        /// </summary>
        private bool FinishedUpdateEvent_FinishedUpdateEvent(object sender, System.EventArgs e)
        {
            try
            {
                if ((this.selectedLayoutObjects.SelectedItems != null) && (this.selectedLayoutObjects.SelectedItems.Count > 0) && (this.selectedLayoutObjects.SelectedIndex >= 0))
                {
                    return LayoutEditorComponents[this.selectedLayoutObjects.SelectedIndex].LayoutComponent._finishedUpdate;
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Picks the add method by the preset's runtime type, testing text watermark, image
        /// watermark, signature and overlay in that order. The first match wins, and any other
        /// preset type is ignored. The two remaining arguments are always passed as null.
        /// </summary>
        private void AddLayoutEv_AddLayoutEvent(object sender, Preset objectPreset)
        {
            if (objectPreset is TextWatermarksPreset)
            {
                AddTextWTMLayout(objectPreset, null, null);
            }
            else if (objectPreset is ImageWatermarksPreset)
            {
                AddImageWTMPreset(objectPreset, null, null);
            }
            else

                if (objectPreset is SignaturesPreset)
            {
                AddSignatureLayout(objectPreset, null, null);
            }
            else

                    if (objectPreset is OverlaysPreset)
            {
                AddOverlayLayout(objectPreset, null, null);
            }


        }

        /// <summary>
        /// Appends presets to the component's existing Presets without clearing it first, so
        /// callers clear beforehand. A null list adds nothing.
        /// </summary>
        private void CopyPresetsInComponent(Collection<Preset> presets, WAFramework.Component component, bool ignoreDefaults)
        {
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "CopyPresetsInComponent: start");
            if (presets != null)
            {
                foreach (Preset preset in presets)
                {
                    if (ignoreDefaults)
                    {
                        // Defaults are skipped only when the list holds more than one preset. For
                        // example, a list of three with one default adds two presets. A list
                        // holding a single default preset still adds it, so the component never
                        // ends up empty because of this rule.
                        if (!(preset.IsDefault && presets.Count > 1))
                        {
                            component.Presets.Add(preset);
                        }
                    }
                    else
                    {
                        component.Presets.Add(preset);
                    }
                }
            }
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "CopyPresetsInComponent: end");
        }

        /// <summary>
        /// Rebuilds the editor's preset state for the profile LayoutEditorData reports as current.
        /// After this call, each component holds that profile's presets, the border atom is bound
        /// and the workspace points at the profile's action history.
        /// </summary>
        public void RefreshPresetsLists()
        {
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshPresetsLists: start");
            if (this.workspace == null)
            {
                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "RefreshPresetsLists: null workspace");
            }
            // Clears the workspace's selected component before the components are rebuilt or
            // emptied.
            this.workspace._selectedComponent = null;
            // A null TextWTMsComponent marks the first load. All six components are created in
            // this branch, so later refreshes take the else branch, which clears all six.
            if (this.TextWTMsComponent == null)
            {
                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshPresetsLists: first time load so init components");

                // Each component gets its own try, so a failure in one still lets the rest be
                // created. If a constructor throws, its property keeps its previous value. If
                // InitView throws, the new component stays assigned without a finished view.
                try
                {
                    TextWTMsComponent = new TextWatermarksComponent();
                    TextWTMsComponent.InitView();
                }
                catch (Exception exc)
                {
                    ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "RefreshPresetsLists: exception initializing text watermark component " + exc.Message);
                }

                try
                {
                    ImageWTMsComponent = new ImageWatermarksComponent();
                    ImageWTMsComponent.InitView();
                }
                catch (Exception exc)
                {
                    ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "RefreshPresetsLists: exception initializing image watermark component " + exc.Message);
                }

                try
                {
                    OverlaysComponent = new OverlaysComponent();
                    OverlaysComponent.InitView();
                }
                catch (Exception exc)
                {
                    ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "RefreshPresetsLists: exception initializing overlay component " + exc.Message);
                }

                try
                {
                    SignaturesComponent = new SignaturesComponent();
                    SignaturesComponent.InitView();
                }
                catch (Exception exc)
                {
                    ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "RefreshPresetsLists: exception initializing signatures component " + exc.Message);
                }
                try
                {
                    ContentComponent = new ContentComponent();
                    ContentComponent.InitView();
                }
                catch (Exception exc)
                {
                    ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "RefreshPresetsLists: exception initializing content component " + exc.Message);
                }
                try
                {
                    BorderComponent = new BordersComponent();
                    BorderComponent.InitView();
                }
                catch (Exception exc)
                {
                    ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "RefreshPresetsLists: exception initializing borders component " + exc.Message);
                }

                // Only the text watermark, image watermark, signatures and overlays components are
                // registered here, each in its own try. The content and borders components are not
                // registered in this method.
                try
                {
                    LayoutEditorData.RegisterComponentToGlobal(this.TextWTMsComponent);
                }
                catch (Exception exc)
                {
                    ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "RefreshPresetsLists: exception registering text wtm component " + exc.Message);
                }
                try
                {
                    LayoutEditorData.RegisterComponentToGlobal(this.ImageWTMsComponent);
                }
                catch (Exception exc)
                {
                    ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "RefreshPresetsLists: exception registering image wtm component " + exc.Message);
                }
                try
                {
                    LayoutEditorData.RegisterComponentToGlobal(this.SignaturesComponent);
                }
                catch (Exception exc)
                {
                    ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "RefreshPresetsLists: exception registering signatures component " + exc.Message);
                }
                try
                {
                    LayoutEditorData.RegisterComponentToGlobal(this.OverlaysComponent);
                }
                catch (Exception exc)
                {
                    ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "RefreshPresetsLists: exception registering overlays component " + exc.Message);
                }
            }
            else
            {
                // All six clears share one try, so an exception from one skips the clears that
                // follow it and is only logged.
                try
                {
                    this.TextWTMsComponent.Presets.Clear();
                    this.ImageWTMsComponent.Presets.Clear();
                    this.OverlaysComponent.Presets.Clear();
                    this.SignaturesComponent.Presets.Clear();
                    this.ContentComponent.Presets.Clear();
                    this.BorderComponent.Presets.Clear();
                }
                catch (Exception exc)
                {
                    ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "RefreshPresetsLists: exception clearing presets list " + exc.Message);
                }
            }
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshPresetsLists: after init components");
            // Only logs which case holds; the steps below run in either case.
            if (this.LayoutEditorData == null)
            {
                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshPresetsLists: layout editor data is null");
            }
            else
            {
                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshPresetsLists: layout editor data is NOT null");
            }
            // SetProfileActions receives the profile held before this refresh, and only afterwards
            // is CurrentProfile replaced. Swapping these two lines would pass the new profile
            // instead. On the first refresh, CurrentProfile has not been set by this file.
            SetProfileActions(this.CurrentProfile);
            this.CurrentProfile = this.LayoutEditorData.GetCurrentProfile();
            // Each component's presets are fetched with a fixed Guid. ComponentPresets is
            // overwritten at each step and ends up holding the border presets.
            this.ComponentPresets = LayoutEditorData.GetPresetsForComponent(new Guid("fc4a8291e1c94448b8d8152445009d12"));
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshPresetsLists: after getting text watermarks");
            // The watermark, overlay and signature components are filled with ignoreDefaults true,
            // so a default preset is dropped whenever others come with it.
            this.CopyPresetsInComponent(this.ComponentPresets, this.TextWTMsComponent, true);
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshPresetsLists: after copying text watermarks");
            this.ComponentPresets = LayoutEditorData.GetPresetsForComponent(new Guid("6a75c3ba38b04ed497b18610cfe74bac"));
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshPresetsLists: after getting image watermarks");
            this.CopyPresetsInComponent(this.ComponentPresets, this.ImageWTMsComponent, true);
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshPresetsLists: after copying image watermarks");
            this.ComponentPresets = LayoutEditorData.GetPresetsForComponent(new Guid("19065584fe214478a84b4b92f8732e4e"));
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshPresetsLists: after getting overlays");
            this.CopyPresetsInComponent(this.ComponentPresets, this.OverlaysComponent, true);
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshPresetsLists: after copying overlays");
            this.ComponentPresets = LayoutEditorData.GetPresetsForComponent(new Guid("b031158d12e74a5482d595420e73a321"));
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshPresetsLists: after getting signatures");
            this.CopyPresetsInComponent(this.ComponentPresets, this.SignaturesComponent, true);
            // This count is taken from the full fetched signature list, not from what was copied,
            // so a single default still counts. Only an empty list turns off ChangePopupOffset on
            // ButtonSignatures.
            if (this.ComponentPresets.Count == 0)
            {
                this.ButtonSignatures.ChangePopupOffset = false;
            }
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshPresetsLists: after copying signatures");
            this.ComponentPresets = LayoutEditorData.GetPresetsForComponent(new Guid("11A38B979DAC4220807B107F3B313ACE"));
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshPresetsLists: after getting borders");
            // Borders are copied with ignoreDefaults false, so defaults are kept. The first border
            // preset then becomes the selection when there is one.
            this.CopyPresetsInComponent(this.ComponentPresets, this.BorderComponent, false);
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshPresetsLists: after copying borders");
            if (this.BorderComponent.Presets.Count > 0)
            {
                this.BorderComponent.SelectedPreset = this.BorderComponent.Presets[0];
            }
            // The border atom binds to the component itself, so it sees the refilled presets and
            // the selected preset.
            this.BordersSelectionsAtom.DataContext = this.BorderComponent;
            // Runs only after all component presets have been reloaded.
            ApplyEditorRestrictions();

            // ExistProfileActionsList returns the matching index in ProfilesActions or -1 when the
            // profile has no history yet.
            int checkExisted = ExistProfileActionsList(CurrentProfile.Id);
            if (checkExisted == -1)
            {
                // A new history starts with an empty action list and ActionsIndex -1, then is
                // appended. The entry's list and index are read back from the last position, which
                // is the one just added.
                ProfileActions profileAction = new ProfileActions();
                profileAction.Profile = CurrentProfile.Id;
                profileAction.ActionsList = new List<Action>();
                profileAction.ActionsIndex = -1;
                this.ProfilesActions.Add(profileAction);
                // The workspace gets the same List instance, so actions it records go into the
                // profile's entry. ActionIndex is an int, so only its current value is copied.
                this.workspace.ActionList = this.ProfilesActions[this.ProfilesActions.Count - 1].ActionsList;
                this.workspace.ActionIndex = this.ProfilesActions[this.ProfilesActions.Count - 1].ActionsIndex;
            }
            else
            {
                // Switching back to a known profile restores its earlier list and the index stored
                // in its entry.
                this.workspace.ActionList = this.ProfilesActions[checkExisted].ActionsList;
                this.workspace.ActionIndex = this.ProfilesActions[checkExisted].ActionsIndex;
            }
            // Runs after the workspace has received this profile's list and index.
            CheckActionIndex();
            // Cached preview grids are dropped because they were built for the presets that were
            // just replaced.
            if (_textWTMsPreviews != null)
            {
                _textWTMsPreviews.Clear();
            }
            if (_imageWTMsPreviews != null)
            {
                _imageWTMsPreviews.Clear();
            }
            if (_signaturesPreviews != null)
            {
                _signaturesPreviews.Clear();
            }
            if (_overlaysPreviews != null)
            {
                _overlaysPreviews.Clear();
            }
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshPresetsLists: end");
        }


    }
}
