/*
 * Records which controls a user works in a WPF window and sends each action to a remote telemetry
 * service as a slash-separated path with a timestamp. The registry and the service supply a
 * per-user flag; recording and sending happen only while both that flag and the flag passed to the
 * constructor are true. AddWindowEventHandlers walks a window's logical tree and hooks each
 * supported control's events. Each handler passes the control and a short value to
 * AddControlChange, which queues AddChange on the thread pool; AddChange stores or updates a
 * ControlData entry in ChangedControls. The save, cancel and close events, and an optional
 * background loop, later turn those entries into paths and send them, all under a shared lock.
 */
using ServiceClient;
using ServiceClient.WAFService;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Telemetry
{
    public class ControlsManagement : Window
    {
        /// <summary>
        /// Name of the registry value holding the per-user "true"/"false" consent flag. The same
        /// name is also passed to the service when it reads the machine-wide settings.
        /// </summary>
        private readonly string SEND_TELEMETRY_FLAG = "SendTelemetry";
        /// <summary>
        /// Name of the registry value holding the "dd/MM/yyyy HH:mm:ss" timestamp that goes with
        /// the consent flag, used to decide whether the machine setting is newer.
        /// </summary>
        private readonly string LAST_INSTALL_SEND_TELEMETRY = "LastInstallSendTelemetry";

        /// <summary>
        /// Pending control changes not yet sent; read and changed under Lock from thread-pool
        /// threads, with the UI-bound parts run through the Dispatcher.
        /// </summary>
        private List<ControlData> ChangedControls;
        /// <summary>
        /// Context menus whose items already have a click handler, keyed by an optional id and the
        /// name of the placement target, so the same menu is not hooked twice.
        /// </summary>
        private List<ContextMenuInfo> OpenedContextMenus;

        private Version version = new Version();
        /// <summary>
        /// Set once sending has been switched off through SetSendingFlag(false); after that,
        /// AddWindowEventHandlers no longer hooks the main window's controls again.
        /// </summary>
        private bool alreadyAddedControls;
        private IAppData AppData;
        /// <summary>
        /// Serializes AddChange, SaveWindowData, CancelWindowData and SaveAllData so that adding,
        /// sending and removing entries in ChangedControls do not interleave.
        /// </summary>
        private object Lock = new object();
        /// <summary>
        /// Pause in milliseconds between the periodic sends of the main window's changes in
        /// sendDataWorker_DoWork.
        /// </summary>
        private readonly int SAVE_INTERVAL = 2000;
        private string oemID;
        private string appName;
        /// <summary>
        /// Consent passed in by the caller; without it the client, version and registry flag are
        /// never loaded and nothing is recorded.
        /// </summary>
        private bool licSendFlag;
        /// <summary>
        /// Consent read from the registry, possibly replaced by the machine setting, and changed
        /// later through SetSendingFlag; recording needs both this and licSendFlag.
        /// </summary>
        private bool regSendFlag;
        /// <summary>
        /// Owners raise these events to report that a window was saved, cancelled or closed; the
        /// constructor subscribes this class to each one.
        /// </summary>
        public SaveEventDef SaveHandler;
        public CancelEventDef CancelHandler;
        public CloseEventDef CloseHandler;
        /// <summary>
        /// Runs the periodic send loop for the main window when periodicallySave is set; replaced
        /// each time the main window is registered.
        /// </summary>
        private BackgroundWorker sendDataWorker;
        private Window mainWindow;
        private bool periodicallySave;

        private readonly string TIME_CHANGED = "TimeChanged";
        private readonly string DATE_CHANGED = "DateChanged";
        private readonly string NUMERIC_SPIN_CHANGED = "NumericSpinChanged";
        /// <summary>
        /// Values recorded for text and password boxes, so only whether the field is empty is sent,
        /// never its content.
        /// </summary>
        private readonly string EMPTY = "EMPTY";
        private readonly string NOT_EMPTY = "NOT_EMPTY";
        private readonly string CLICK = "Click";
        private readonly string SELECTION_CHANGED = "SelectionChanged";
        private readonly string DROPDOWN_BUTTON_SELECTION_CHANGED = "DropDownButtonSelectionChanged";
        private readonly string IMAGEDROPDOWN_BUTTON_SELECTION_CHANGED = "ImageDropDownButtonSelectionChanged";
        private readonly string TAB_SELECTED = "TabSelected";
        /// <summary>
        /// Static and therefore shared by every instance; SaveData, AddSpecial and the settings
        /// query all send through it.
        /// </summary>
        static WAFServiceContract client;
        
        /// <summary>
        /// Hooks the save, cancel and close events in every case, but only builds the service
        /// client and reads the consent flags when canSendFlag is true. With canSendFlag false,
        /// regSendFlag stays false and every recording path is disabled.
        /// </summary>
        public ControlsManagement(IAppData AppData, bool canSendFlag, bool periodicallySave)           
        {            
            this.AppData = AppData;
            this.periodicallySave = periodicallySave; 
            oemID = AppData.GetOemID();
            licSendFlag = canSendFlag;
            ChangedControls = new List<ControlData>();
            OpenedContextMenus = new List<ContextMenuInfo>();
            SaveHandler = new SaveEventDef();
            SaveHandler.SaveEvent += new SaveEventDef.SaveDelegate(SaveEvent_SaveEvent);
            CancelHandler = new CancelEventDef();
            CancelHandler.CancelEvent += new CancelEventDef.CancelDelegate(CancelHandler_CancelEvent);
            CloseHandler = new CloseEventDef();
            CloseHandler.CloseEvent += new CloseEventDef.CloseDelegate(CloseHandler_CloseEvent);

            if (licSendFlag)
            {
                appName = AppData.GetAppName();
                // The client must exist before TryOverwriteSendFlag, which asks the service for
                // the machine-wide settings.
                client = GetServiceClient(AppData.GetRemoteAddress());
                // The major version is part of the registry path, so it must be set before the
                // flags are read or written.
                version = AppData.GetAppVersion();
                TryOverwriteSendFlag();
            }
                     
        }

        /// <summary>
        /// Sets regSendFlag from the per-user registry flag and then lets the machine-wide setting
        /// from the service replace it when the machine's timestamp is newer. For example, a user
        /// flag of "false" and a machine flag of "True" with a later machine timestamp writes both
        /// machine values to the user key, and regSendFlag becomes true.
        /// </summary>
        private void TryOverwriteSendFlag()
        {
            Utils.WriteLog(Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()), (new StackFrame(true)).GetFileLineNumber(), "TRACE", "TryOverwriteSendFlag: start");

            string sendFlagRegistryValue = GetTelemetryFlag(Microsoft.Win32.Registry.CurrentUser, SEND_TELEMETRY_FLAG);

            Utils.WriteLog(Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()), (new StackFrame(true)).GetFileLineNumber(), "TRACE", "TryOverwriteSendFlag: existing user flag is : " + sendFlagRegistryValue);

            // Any value other than "true" in any letter case, including a missing one, leaves
            // consent off.
            regSendFlag = (!string.IsNullOrEmpty(sendFlagRegistryValue) && sendFlagRegistryValue.ToLower() == "true");

            string lastInstallTelemetry = GetTelemetryFlag(Microsoft.Win32.Registry.CurrentUser, LAST_INSTALL_SEND_TELEMETRY);

            Utils.WriteLog(Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()), (new StackFrame(true)).GetFileLineNumber(), "TRACE", "TryOverwriteSendFlag: last date for current user is : " + lastInstallTelemetry);

            string sendFlagLocalMachine = null;
            string lastInstallTelemetryMachine = null;

            // A null result, from a service error or a missing client, leaves both machine values
            // null, so the overwrite step below is skipped.
            var settings = GetServerLocalMachineTelemetrySettings();
            if (settings != null)
            {
                sendFlagLocalMachine = settings.Value.Key;
                lastInstallTelemetryMachine = settings.Value.Value;

                Utils.WriteLog(Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()), (new StackFrame(true)).GetFileLineNumber(), "TRACE", "TryOverwriteSendFlag: local machine flag is  : " + sendFlagLocalMachine + " and last date " + lastInstallTelemetryMachine);
            }
            try
            {
                bool newerDate = false;
                // An empty user timestamp counts as older without parsing the machine one.
                // Otherwise both are parsed with the same fixed format, and a null or malformed
                // value throws into the catch below, which leaves the flag as read from the user
                // key.
                if (string.IsNullOrEmpty(lastInstallTelemetry) ||
                    DateTime.ParseExact(lastInstallTelemetry, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture) < DateTime.ParseExact(lastInstallTelemetryMachine, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture))
                {
                    newerDate = true;
                    Utils.WriteLog(Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()), (new StackFrame(true)).GetFileLineNumber(), "TRACE", "TryOverwriteSendFlag: newer date ");
                }
                else
                {
                    Utils.WriteLog(Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()), (new StackFrame(true)).GetFileLineNumber(), "TRACE", "TryOverwriteSendFlag: no newer date ");
                }

                if (!string.IsNullOrEmpty(sendFlagLocalMachine))
                {
                    // The user key is written only when the machine timestamp is newer and the
                    // flag value actually differs. A newer timestamp with an equal flag leaves the
                    // user's older timestamp in place.
                    if (newerDate && (regSendFlag != (sendFlagLocalMachine.ToLower() == "true")))
                    {
                        Utils.WriteLog(Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()), (new StackFrame(true)).GetFileLineNumber(), "TRACE", "TryOverwriteSendFlag: will set new flag from local machine");

                        SetTelemetryFlag(Microsoft.Win32.Registry.CurrentUser, SEND_TELEMETRY_FLAG, sendFlagLocalMachine);
                        SetTelemetryFlag(Microsoft.Win32.Registry.CurrentUser, LAST_INSTALL_SEND_TELEMETRY, lastInstallTelemetryMachine);

                        regSendFlag = (sendFlagLocalMachine.ToLower() == "true");

                        Utils.WriteLog(Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()), (new StackFrame(true)).GetFileLineNumber(), "TRACE", "TryOverwriteSendFlag: new flag set");
                    }
                }
            }
            catch(Exception ex)
            {
                Utils.WriteLog(Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()), (new StackFrame(true)).GetFileLineNumber(), "TRACE", "TryOverwriteSendFlag: caught exception " + ex.Message);
            }
            
        }

        /// <summary>
        /// Reads one value from the per-user key for this version and OEM id and returns it as
        /// text. A missing key or value, or any registry error, makes the result null.
        /// </summary>
        private string GetTelemetryFlag(Microsoft.Win32.RegistryKey key, string valueName)
        {
            string flag = null;

            // The path combines a fixed vendor/product prefix, the application's major version and
            // the OEM id, so each major version and OEM id has its own settings.
            string registryPath = @"SOFTWARE\Prilaria\novaPDF " + version.Major + @"\" + oemID;
            try
            {
                var regkey = key.OpenSubKey(registryPath);
                if (regkey != null && regkey.GetValueNames().Contains(valueName))
                {
                    flag = regkey.GetValue(valueName).ToString();
                }

                regkey.Close();
            }
            catch
            {
            }

            return flag;
        }

        /// <summary>
        /// Creates the key if needed, writes the value, and keeps regSendFlag in line with the
        /// written flag. Registry failures are ignored and leave regSendFlag unchanged.
        /// </summary>
        private void SetTelemetryFlag(Microsoft.Win32.RegistryKey key, string valueName, string flag)
        {
            string registryPath = @"SOFTWARE\Prilaria\novaPDF " + version.Major + @"\" + oemID;
            try
            {
                var regkey = key.CreateSubKey(registryPath);                
                regkey.SetValue(valueName, flag);
                regkey.Close();

                regSendFlag = (flag.ToLower() == "true");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Asks the service for the machine's consent flag (Key) and timestamp (Value). Any
        /// exception is turned into null so that startup goes on with the user setting only.
        /// </summary>
        private KeyValuePair<string,string>? GetServerLocalMachineTelemetrySettings()
        {
            try
            {
                return client.GetLocalMachineTelemetrySettings(oemID, SEND_TELEMETRY_FLAG, LAST_INSTALL_SEND_TELEMETRY);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Queues a send of every pending change on the thread pool and then closes this window on
        /// its UI thread. The send runs on its own, so the close does not wait for it.
        /// </summary>
        void CloseHandler_CloseEvent(object sender, EventArgs e)
        {
            if (licSendFlag && regSendFlag)
                ThreadPool.QueueUserWorkItem(new WaitCallback(SaveAllData));
            Dispatcher.Invoke(new Action(() => Close()));
        }

        /// <summary>
        /// Pending changes for the window passed as info are dropped on a pool thread, without
        /// sending them.
        /// </summary>
        private void CancelHandler_CancelEvent(object sender, EventArgs e, object info)
        {
            if (licSendFlag && regSendFlag)
                ThreadPool.QueueUserWorkItem(new WaitCallback(CancelWindowData), info);
        }

        /// <summary>
        /// Sends the pending changes of the window passed as info on a pool thread.
        /// </summary>
        private void SaveEvent_SaveEvent(object sender, EventArgs e, object info)
        {
            if (licSendFlag && regSendFlag)
                ThreadPool.QueueUserWorkItem(new WaitCallback(SaveWindowData), info);
        }        
     
        /// <summary>
        /// Sends every pending change whose window name matches the info window's name, then
        /// removes those entries and the context menu records marked DeleteAtSave. Also called
        /// every SAVE_INTERVAL ms by the background loop for the main window.
        /// </summary>
        private void SaveWindowData(object info)
        {
            lock (Lock)
            {
                Collection<KeyValuePair<string, DateTime>> windowData = new Collection<KeyValuePair<string, DateTime>>();

                // Each entry is read through the Dispatcher because window and tab names are UI
                // properties. An exception for one entry only skips that entry.
                for (int index = 0; index < ChangedControls.Count; index++)
                {                    
                    try
                    {                        
                        Action action = new Action(() =>
                        {
                            // Windows are matched by Name, so two windows with the same name are
                            // saved and cleared together.
                            if (ChangedControls[index].Window.Name == (info as Window).Name)
                            {
                                string path = GeneratePath(ChangedControls[index]);
                                if (!String.IsNullOrEmpty(path))
                                    windowData.Add(new KeyValuePair<string, DateTime>(path, ChangedControls[index].ChangeTime));                                  
                            }
                        });
                        Dispatcher.Invoke(action);
                    }
                    catch (Exception ex)
                    {
                        string strerror = ex.Message;
                        
                    }
                }

                try
                {                    
                    // Matching entries are removed after the paths are built, so a change added
                    // between the two steps for the same window is dropped without being sent.
                    Dispatcher.Invoke(new Action(() => ChangedControls.RemoveAll(x => x.Window.Name == (info as Window).Name)));
                }
                catch (Exception ex)
                {
                    string strerror = ex.Message;
                   
                }

                SaveData(windowData,oemID);

                // These records are cleared so that a menu registered with deleteAtSave can be
                // hooked again by a later AddContextMenuEventHandler call.
                OpenedContextMenus.RemoveAll(x => x.DeleteAtSave == true);
            }
        }

        /// <summary>
        /// Drops the pending changes of the window given as info. The lock keeps this from
        /// interleaving with a save or add that is still running.
        /// </summary>
        private void CancelWindowData(object info)
        {
            lock (Lock)
            {                
                try
                {
                    Dispatcher.Invoke(new Action(()=>ChangedControls.RemoveAll(x => x.Window.Name == (info as Window).Name)));
                }
                catch(Exception ex)
                {
                    string strerror = ex.Message;
                }
            }
        }

        /// <summary>
        /// Sends the pending changes of every window in one batch, with no window filter. Entries
        /// whose path comes back empty are skipped, and the list is not cleared afterwards.
        /// </summary>
        private void SaveAllData(object info)
        {
            lock (Lock)
            {                
                Collection<KeyValuePair<string, DateTime>> windowData = new Collection<KeyValuePair<string, DateTime>>();
                
                for (int index = 0; index < ChangedControls.Count; index++)
                {
                    string path = GeneratePath(ChangedControls[index]);
                    if (!String.IsNullOrEmpty(path))
                    {
                        windowData.Add(new KeyValuePair<string, DateTime>(GeneratePath(ChangedControls[index]), ChangedControls[index].ChangeTime));
                    }
                }                
                SaveData(windowData,oemID);
            }

        }

        /// <summary>
        /// Builds a client from the named endpoint configuration, with the given address overriding
        /// the configured one when it is non-empty. Any construction failure returns null.
        /// </summary>
        private static WAFServiceContract GetServiceClient(string remoteAddress)
        {
            WAFServiceContract ret = null;

            try
            {
                if (!String.IsNullOrEmpty(remoteAddress))
                {
                    ret = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", remoteAddress);
                }
                else
                {
                    ret = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
                }
            }
            catch
            {
            }
            return ret;
        }

        /// <summary>
        /// Sends one batch of path/time pairs tagged with the OEM id. Every exception, including a
        /// null client, is swallowed, so a failed batch is lost.
        /// </summary>
        internal static void SaveData(Collection<KeyValuePair<string, DateTime>> windowData, string oemID)
        {
            try
            {
                client.AddTelemetryData(oemID, windowData);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Hooks every supported control under the given window when both consent flags are on. For
        /// the main window it also restarts the periodic send loop if periodicallySave was set.
        /// </summary>
        public void AddWindowEventHandlers(DependencyObject window, bool isMainWindow)
        {
            if (licSendFlag && regSendFlag)
            {
                // Non-main windows are always hooked. The main window is skipped once sending has
                // been switched off, because the handlers attached before that are still
                // subscribed.
                if ((!isMainWindow) || (isMainWindow && (!alreadyAddedControls)))
                {
                    AddEventHandlers(window);
                }

                if (isMainWindow && (periodicallySave))
                {
                    try
                    {
                        // Stops the previous worker when the main window is registered again; on
                        // the first call the worker is null and the exception is ignored.
                        sendDataWorker.CancelAsync();
                    }
                    catch { }

                    mainWindow = window as Window;
                    sendDataWorker = new BackgroundWorker();
                    sendDataWorker.DoWork += new DoWorkEventHandler(sendDataWorker_DoWork);
                    sendDataWorker.WorkerSupportsCancellation = true;
                    sendDataWorker.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Sends the main window's changes, then sleeps SAVE_INTERVAL ms, repeating; the loop ends
        /// once either consent flag turns false.
        /// </summary>
        void sendDataWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            while (licSendFlag && regSendFlag)
            {
                SaveWindowData(mainWindow);
                System.Threading.Thread.Sleep(SAVE_INTERVAL);
            }
        }

        /// <summary>
        /// Hooks the click of each direct MenuItem in the menu once per (id, placement-target name)
        /// pair. The placement target is read on the UI thread because this may be called from
        /// another thread.
        /// </summary>
        public void AddContextMenuEventHandler(ContextMenu contextMenu, string id = null, bool deleteAtSave = false)
        {
            if (licSendFlag && regSendFlag)
            {
                UIElement parentButton = null;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    parentButton = ContextMenuService.GetPlacementTarget(contextMenu);
                }));            

                // The placement target's name identifies the menu. If the target is null or of an
                // unsupported type, the name is empty, and all such menus share that key.
                string parentName = GetControlName(parentButton);
                if (!HasEventHandler(id, parentName))
                {
                    foreach (DependencyObject currentItem in contextMenu.Items)
                    {
                        if (currentItem is MenuItem)
                        {
                            (currentItem as MenuItem).Click += EventManagement_Click;
                        }
                    }
                    OpenedContextMenus.Add(new ContextMenuInfo() { Id = id, Parent = parentName, DeleteAtSave = deleteAtSave });
                }
            }
        }

        /// <summary>
        /// Reports whether a menu with this id and parent is already hooked. A record stored with a
        /// null id matches any id for the same parent, so hooking it once covers every id.
        /// </summary>
        bool HasEventHandler(string key,string value)
        {
            foreach(var contextMenuItem in OpenedContextMenus)
            { 
                if(((contextMenuItem.Id == null) || (contextMenuItem.Id == key)) && (contextMenuItem.Parent == value ))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Walks the logical tree depth-first and subscribes the handler that fits each control's
        /// type. Child items that are not DependencyObjects, such as plain strings, are skipped.
        /// </summary>
        void AddEventHandlers(DependencyObject window)
        {          
            var children = LogicalTreeHelper.GetChildren(window);
            DependencyObject child;
            foreach (var currentItem in children)
            {
                if (currentItem is DependencyObject)
                {
                    child = currentItem as DependencyObject;
                    // The order of these checks matters: CheckBox and RadioButton derive from
                    // ToggleButton, so they must be tested before the general ToggleButton branch.
                    if (currentItem is Button)
                    {
                        (currentItem as Button).Click += ControlsManagement_Click;                                             
                    }
                    else if (currentItem is CheckBox)
                    {                        
                        (currentItem as CheckBox).Click += EventManagement_Click;                        
                    }
                    else if (currentItem is RadioButton)
                    {
                        (currentItem as RadioButton).Click += EventManagement_Click;
                    }
                    else if (currentItem is TextBox)
                    {
                        (currentItem as TextBox).PreviewKeyUp += EventManagement_PreviewKeyUp;
                    }
                    else if (currentItem is PasswordBox)
                    {
                        (currentItem as PasswordBox).PreviewKeyUp += EventManagement_PreviewKeyUp;
                    }
                    else if (currentItem is ComboBox)
                    {
                        (currentItem as ComboBox).SelectionChanged += EventManagement_SelectionChanged;
                    }
                    else if (currentItem is NovaPDFUtils.NovaCustomControls.NumericSpin)
                    {
                        (currentItem as NovaPDFUtils.NovaCustomControls.NumericSpin).ValueChangedEvent += ControlsManagement_ValueChangedEvent;
                    }
                    else if (currentItem is LayoutEditor.DropDownButton)
                    {
                        (currentItem as LayoutEditor.DropDownButton).DropDownListSelectionChanged += ControlsManagement_DropDownListSelectionChanged;
                    }
                    else if (currentItem is LayoutEditor.ImageDropDownButton)
                    {
                        (currentItem as LayoutEditor.ImageDropDownButton).DropDownListSelectionChanged += ControlsManagement_DropDownListSelectionChanged;
                    }
                    else if (currentItem is System.Windows.Controls.Primitives.ToggleButton)
                    {
                        // A ToggleButton named "ExpandButton" is tracked by Click; every other
                        // ToggleButton is tracked by PreviewMouseDown, where drop-down toggles are
                        // filtered out.
                        if ((currentItem as System.Windows.Controls.Primitives.ToggleButton).Name == "ExpandButton")
                        {
                            (currentItem as System.Windows.Controls.Primitives.ToggleButton).Click += ControlsManagement_Click;
                        }
                        else
                        {
                            (currentItem as System.Windows.Controls.Primitives.ToggleButton).PreviewMouseDown += ControlsManagement_MouseDown;
                        }
                    }
                    else if (currentItem is Microsoft.Windows.Controls.DoubleUpDown)
                    {
                        (currentItem as Microsoft.Windows.Controls.DoubleUpDown).ValueChanged += ControlsManagement_ValueChanged;
                    }
                    else if (currentItem is DatePicker)
                    {
                        (currentItem as DatePicker).SelectedDateChanged += ControlsManagement_SelectedDateChanged; 
                    }
                    else if (currentItem is NovaPDFUtils.NovaCustomControls.TimePicker)
                    {
                        (currentItem as NovaPDFUtils.NovaCustomControls.TimePicker).SelectedTimeChanged += ControlsManagement_SelectedTimeChanged; 
                    }
                    else if (currentItem is TreeView)
                    {
                        AddTreeViewItemHandlers(currentItem as TreeView);
                    }
                    else if (currentItem is System.Windows.Controls.TabControl) 
                    {
                        (currentItem as System.Windows.Controls.TabControl).SelectionChanged += TabControl_SelectionChanged;
                    }

                    // Recursion also runs into controls that were just hooked, so controls nested
                    // inside them are found too.
                    AddEventHandlers(child);
                }
            }
        }

        /// <summary>
        /// Records the tab change and marks the event handled, so outer handlers that do not ask
        /// for handled events never see it. Tab changes that are not user interaction are ignored
        /// and still bubble.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (AppData.IsUserInteraction())
            {
                if (sender is System.Windows.Controls.TabControl)
                {
                    AddControlChange(sender as System.Windows.Controls.TabControl, TAB_SELECTED);
                    e.Handled = true;
                }
            }
        }

        private void ControlsManagement_SelectedTimeChanged(object sender, NovaPDFUtils.NovaCustomControls.TimeSelectedChangedRoutedEventArgs e)
        {
            if (AppData.IsUserInteraction())
            {
                if (sender is NovaPDFUtils.NovaCustomControls.TimePicker)
                {
                    AddControlChange(sender as NovaPDFUtils.NovaCustomControls.TimePicker, TIME_CHANGED);
                }
            }
        }

        private void ControlsManagement_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (AppData.IsUserInteraction())
            {
                if (sender is DatePicker)
                {
                    AddControlChange(sender as DatePicker, DATE_CHANGED);
                }
            }
        }

        /// <summary>
        /// The event is marked handled whether or not it came from the user, so it stops bubbling
        /// in every case.
        /// </summary>
        private void ControlsManagement_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (AppData.IsUserInteraction())
            {
                if (sender is Microsoft.Windows.Controls.DoubleUpDown)
                {
                    AddControlChange(sender as Microsoft.Windows.Controls.DoubleUpDown, NUMERIC_SPIN_CHANGED);
                }
            }

            e.Handled = true;
        }

        void ControlsManagement_Click(object sender, RoutedEventArgs e)
        {
            if (AppData.IsUserInteraction())
            {
                if (sender is Button)
                {
                    AddControlChange(sender as Button, CLICK);
                    e.Handled = true;
                }
                if (sender is System.Windows.Controls.Primitives.ToggleButton)
                {
                    AddControlChange(sender as System.Windows.Controls.Primitives.ToggleButton, CLICK);
                    e.Handled = true;
                }
            }            
        }

        void ControlsManagement_ValueChangedEvent(object sender, EventArgs e)
        {
            if (AppData.IsUserInteraction())
            {
                if (sender is NovaPDFUtils.NovaCustomControls.NumericSpin)
                {
                    AddControlChange(sender as NovaPDFUtils.NovaCustomControls.NumericSpin, NUMERIC_SPIN_CHANGED);
                }
            }
        }

        /// <summary>
        /// Records presses on toggle buttons except those named "dropDownButton" or
        /// "DropDownButton", and on tree view items. A tree view item is recorded under its
        /// TreeView's name.
        /// </summary>
        void ControlsManagement_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (AppData.IsUserInteraction())
            {
                if ((sender is System.Windows.Controls.Primitives.ToggleButton) && ( ((sender as System.Windows.Controls.Primitives.ToggleButton).Name != "dropDownButton") && ((sender as System.Windows.Controls.Primitives.ToggleButton).Name != "DropDownButton")))
                {
                    AddControlChange(sender as System.Windows.Controls.Primitives.ToggleButton, CLICK);
                }
                else
                {
                    if (sender is TreeViewItem)
                    {
                        AddControlChange(sender as TreeViewItem, CLICK);

                    }
                }
            }

        }

        /// <summary>
        /// A predefined value from AppData, when set, replaces the generic "SelectionChanged"
        /// value; AddChange clears it after a new entry is stored.
        /// </summary>
        void EventManagement_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (AppData.IsUserInteraction())
            {
                if (sender is ComboBox)
                {
                    string value = AppData.GetPredefinedSelectedValue();
                    AddControlChange(sender as ComboBox, String.IsNullOrEmpty(value) ? SELECTION_CHANGED : value);
                }
            }

            e.Handled = true;
        }

        void ControlsManagement_DropDownListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only selections that add an item count, so clearing the selection records nothing.
            if (AppData.IsUserInteraction() && e.AddedItems.Count > 0)
            {
                string value = AppData.GetPredefinedSelectedValue();
                if (sender is LayoutEditor.DropDownButton)
                {
                    AddControlChange(sender as LayoutEditor.DropDownButton, String.IsNullOrEmpty(value) ? DROPDOWN_BUTTON_SELECTION_CHANGED : value);
                }
                else
                {
                    if (sender is LayoutEditor.ImageDropDownButton)
                    {
                        AddControlChange(sender as LayoutEditor.ImageDropDownButton, String.IsNullOrEmpty(value) ? IMAGEDROPDOWN_BUTTON_SELECTION_CHANGED : value);
                    }
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Records only whether the text or password is empty after each key release, so repeated
        /// typing in one field updates a single entry.
        /// </summary>
        void EventManagement_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (AppData.IsUserInteraction())
            {
                if (sender is TextBox)
                {
                    string value = String.IsNullOrEmpty((sender as TextBox).Text) ? EMPTY : NOT_EMPTY;
                    AddControlChange(sender as TextBox, value);
                }
                else
                {
                    if (sender is PasswordBox)
                    {
                        string value = String.IsNullOrEmpty((sender as PasswordBox).Password) ? EMPTY : NOT_EMPTY;
                        AddControlChange(sender as PasswordBox, value);
                    }
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Check boxes and radio buttons record "true" only when IsChecked is true; false and the
        /// indeterminate null state both give "false". Menu items record "Click".
        /// </summary>
        void EventManagement_Click(object sender, RoutedEventArgs e)
        {
            if (AppData.IsUserInteraction())
            {
                if (sender is RadioButton)
                {
                    string value = ((((sender as RadioButton).IsChecked ?? default(bool)) && ((sender as RadioButton).IsChecked != null)) ? "true" : "false");
                    AddControlChange(sender as RadioButton, value);
                }
                else
                {
                    if (sender is CheckBox)
                    {
                        string value = ((((sender as CheckBox).IsChecked ?? default(bool)) && ((sender as CheckBox).IsChecked != null)) ? "true" : "false");
                        AddControlChange(sender as CheckBox, value);
                    }
                    else
                    {
                        if(sender is MenuItem)
                        {
                            AddControlChange(sender as MenuItem, CLICK);
                        }
                    }
                }
            }
        }
                   
        /// <summary>
        /// Returns at once and does the work on a pool thread, so the UI event is not held up by
        /// the tree walks and Dispatcher calls in AddChange.
        /// </summary>
        public void AddControlChange(DependencyObject changedControl, string value)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(state => AddChange(changedControl, value)));
        }

        /// <summary>
        /// Finds the window of the control, then either updates the existing entry of a value-type
        /// control or adds a new entry. Runs off the UI thread and reads UI state only through the
        /// Dispatcher. Every exception is swallowed, so a failed lookup drops the change.
        /// </summary>
        private void AddChange(DependencyObject changedControl,string value)
        {
            try
            {
                if (licSendFlag && regSendFlag)
                {
                    lock (Lock)
                    {
                        Window window = null;

                        string control = GetControlName(changedControl);
                        // A menu item sits inside a popup that is not under the window in the
                        // visual tree, so the window is found from the menu's placement target
                        // instead.
                        if (changedControl is MenuItem)
                        {
                            ContextMenu contextMenuParent;
                            DependencyObject parentButton = null;

                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                contextMenuParent = (changedControl as MenuItem).Parent as ContextMenu;
                                parentButton = contextMenuParent.PlacementTarget;
                            }));

                            window = FindWindowParent(parentButton) as Window;

                        }
                        else
                        {
                            // For these two named buttons the window is found through the logical
                            // parent chain rather than the visual one.
                            if ((changedControl is Button)&&((control == "NewLinkButton")||(control == "ManageLinkButton")))
                            {
                                window = FindLogicalWindowParent(changedControl) as Window;
                            }
                            else
                            window = FindWindowParent(changedControl) as Window;
                        }

                        if (window != null)
                        {
                            bool controlFound = false;
                            TabItem tabItemFound = GetTab(window);
                            // Only controls that hold a value are merged into the entry they
                            // already have. Clicks and selections from other controls always add a
                            // new entry, so repeated clicks are each sent.
                            if ((changedControl is TextBox) || (changedControl is CheckBox) || (changedControl is RadioButton) || (changedControl is ComboBox) || (changedControl is NovaPDFUtils.NovaCustomControls.NumericSpin) || ( changedControl is Microsoft.Windows.Controls.DoubleUpDown) || (changedControl is PasswordBox) || (changedControl is DatePicker) || (changedControl is NovaPDFUtils.NovaCustomControls.TimePicker))
                            {
                                foreach (ControlData currentControl in ChangedControls)
                                {
                                    if ((currentControl.Control == control) && (currentControl.Window == window))
                                    {
                                        // The entry matches when both tabs are null or both point
                                        // to the same TabItem. Changing the same check box under
                                        // two different tabs gives two entries.
                                        if (((currentControl.MainTab == null) && (tabItemFound == null)) || (currentControl.MainTab == tabItemFound))
                                        {
                                            currentControl.Value = value;
                                            currentControl.ChangeTime = DateTime.Now;
                                            controlFound = true;
                                        }
                                    }
                                }
                            }
                            if (!controlFound)
                            {
                                Action addControlAction = null;
                                string additionalInfo = String.Empty;
                                string buttonInfo = this.AppData.GetAdditionalInfo();
                                string secondAdditionalInfo = String.Empty;

                                // For menu items, the name of the button the menu is placed on
                                // becomes part of the path. When AppData also gives extra info,
                                // that info comes first and the button name second.
                                if (changedControl is MenuItem)
                                {
                                    if (String.IsNullOrEmpty(buttonInfo))
                                    {
                                        addControlAction = new Action(() => additionalInfo = GetControlName(FindButtonParent(changedControl)));

                                        this.Dispatcher.Invoke(addControlAction);
                                    }
                                    else
                                    {
                                        secondAdditionalInfo = GetControlName(FindButtonParent(changedControl));
                                        additionalInfo = buttonInfo;
                                    }
                                }
                                else
                                {
                                    if ((changedControl is LayoutEditor.DropDownButton) || (changedControl is LayoutEditor.ImageDropDownButton))
                                    {
                                        additionalInfo = String.Empty;
                                        secondAdditionalInfo = String.Empty;
                                    }
                                    else
                                    {
                                        // A control named "deleteButton" uses only AppData's
                                        // second info; other controls use AppData's first info.
                                        if((control == "deleteButton"))
                                        {                                        
                                            secondAdditionalInfo = AppData.GetSecondAdditionalInfo();
                                            additionalInfo = String.Empty;
                                        }
                                        else
                                        {
                                            additionalInfo = buttonInfo;
                                        }
                                    }
                                }
                                ChangedControls.Add(new ControlData()
                                 {
                                     ChangeTime = DateTime.Now,
                                     Window = window,
                                     MainTab = tabItemFound,
                                     SecondTab = tabItemFound != null ? GetSubTab(tabItemFound) : null,
                                     AdditionalInfo = additionalInfo,
                                     SecondAdditionalInfo = secondAdditionalInfo,
                                     Control = control,
                                     Value = value
                                 });
                                // Only a newly added entry clears the predefined value; an update
                                // to an existing entry leaves it set.
                                AppData.SetEmptyPredefinedSelectedValue();
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sends one change straight away instead of queueing it, with no tab or extra info in its
        /// path. Unlike AddChange, it runs on the caller's thread and does not take the lock.
        /// </summary>
        public void AddSpecial(Window window, DependencyObject sender, string value)
        {
            try
            {
                if (licSendFlag && regSendFlag)
                {                    
                    ControlData data = new ControlData()
                    {
                        ChangeTime = DateTime.Now,
                        Window = window,
                        MainTab = null,
                        SecondTab = null,
                        AdditionalInfo = String.Empty,
                        SecondAdditionalInfo = String.Empty,
                        Control = GetControlName(sender),
                        Value = value
                    };
                    
                    string path = GeneratePath(data);
                    Collection<KeyValuePair<string, DateTime>> windowData = new Collection<KeyValuePair<string, DateTime>>();
                    KeyValuePair<string, DateTime> curentData = new KeyValuePair<string, DateTime>(path, data.ChangeTime);
                    windowData.Add(curentData);
                    // Calls the client directly rather than through SaveData, but it likewise
                    // swallows any failure.
                    client.AddTelemetryData(oemID, windowData);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the selected TabItem of the first TabControl found under the window, or null if
        /// there is none or its selected item is not a TabItem.
        /// </summary>
        private TabItem GetTab(Window window)
        {
            TabItem result = null;
            TabControl tabControl = null;
            try
            {
                Action action = new Action(() =>
                {
                    tabControl = FindTabControlChild(window) as TabControl;
                    if ((tabControl != null) && (tabControl.SelectedItem != null))
                    {
                        result = (tabControl.SelectedItem as TabItem);
                    }
                });
                Dispatcher.Invoke(action);
            }
            catch (Exception ex)
            {
                string strerror = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Returns the selected tab of the first TabControl inside the given tab's content, which
        /// is the second tab level in the path.
        /// </summary>
        private TabItem GetSubTab(TabItem tabItemParent)
        {
            TabItem result = null;
            TabControl tabControl = null;
            try
            {
                Action action = new Action(() =>
                {
                    tabControl = FindTabControlChild(tabItemParent.Content as DependencyObject) as TabControl;
                    if ((tabControl != null) && (tabControl.SelectedItem != null))
                    {
                        result = (tabControl.SelectedItem as TabItem);
                    }
                });
                Dispatcher.Invoke(action);
            }
            catch (Exception ex)
            {
                string strerror = ex.Message;
            }
            return result;

        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first TabControl, starting with
        /// the given object itself. When called from inside the Dispatcher, as GetTab does, the
        /// nested Invoke calls run directly on the UI thread.
        /// </summary>
        private DependencyObject FindTabControlChild(DependencyObject parent)
        {
            if (parent is TabControl)
            {
                return parent;
            }
            int count = 0;
            try
            {
                Action action = new Action(() =>
                {
                    count = VisualTreeHelper.GetChildrenCount(parent);
                });
                Dispatcher.Invoke(action);
            }
            catch (Exception ex)
            {
                string strerror = ex.Message;
            }

            for (int i = 0; i < count; ++i)
            {
                DependencyObject child = null;
                // Returns on the first branch that yields a TabControl, so an earlier sibling's
                // subtree wins over a later one.
                Dispatcher.Invoke(new Action(() => child = FindTabControlChild(VisualTreeHelper.GetChild(parent, i))));
                if (child != null)
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the Name of a supported control, the owning TreeView's name for a TreeViewItem,
        /// or an empty string for any other type or on error.
        /// </summary>
        private string GetControlName(DependencyObject control)
        {
            string name = String.Empty;
            try
            {
                Action action = new Action(() =>
                {
                    // Button and the two custom drop-down buttons are checked before ToggleButton,
                    // and CheckBox and RadioButton before it too, so each gets its own branch
                    // rather than the ToggleButton one.
                    if (control is Button) { name = (control as Button).Name; }
                    else if (control is LayoutEditor.DropDownButton) { name = (control as LayoutEditor.DropDownButton).Name; }
                    else if (control is LayoutEditor.ImageDropDownButton) { name = (control as LayoutEditor.ImageDropDownButton).Name; }
                    else if (control is CheckBox) { name = (control as CheckBox).Name; }
                    else if (control is RadioButton) { name = (control as RadioButton).Name; }
                    else if (control is TextBox) { name = (control as TextBox).Name; }
                    else if (control is ComboBox) { name = (control as ComboBox).Name; }
                    else if (control is NovaPDFUtils.NovaCustomControls.NumericSpin) { name = (control as NovaPDFUtils.NovaCustomControls.NumericSpin).Name; }
                    else if (control is Microsoft.Windows.Controls.DoubleUpDown) { name = (control as Microsoft.Windows.Controls.DoubleUpDown).Name; }
                    else if (control is MenuItem) { name = (control as MenuItem).Name; }
                    else if (control is System.Windows.Controls.Primitives.ToggleButton) { name = (control as System.Windows.Controls.Primitives.ToggleButton).Name; }
                    else if (control is PasswordBox) { name = (control as PasswordBox).Name; }
                    else if (control is DatePicker) { name = (control as DatePicker).Name; }
                    else if (control is NovaPDFUtils.NovaCustomControls.TimePicker) { name = (control as NovaPDFUtils.NovaCustomControls.TimePicker).Name; }
                    else if (control is TreeViewItem) { name = FindTreeViewParent(control); }
                    else if(control is TabControl) { name = (control as TabControl).Name; }  
                });
                Dispatcher.Invoke(action);
            }
            catch(Exception ex)
            {
                string strerror = ex.Message;
            }

            return name;
        }

        /// <summary>
        /// Joins oemID, appName, window name, the optional main tab and subtab, the optional extra
        /// infos, the control name and the value with "/". For example, window "Main", tab
        /// "General", no subtab or info, control "chkOpen" and value "true" give
        /// ".../Main/General/chkOpen/true" after the OEM id and app name.
        /// </summary>
        private string GeneratePath(ControlData control)
        {
            string path = String.Empty;
            try
            {
                Action action = new Action(() =>
                {
                    // Empty extra info adds no segment at all, while a missing subtab is only
                    // added when the main tab exists.
                    path =  oemID + "/" + appName + "/" + control.Window.Name + (control.MainTab != null ? "/" + control.MainTab.Name + (control.SecondTab != null ? "/" + control.SecondTab.Name : "") : "")
                            + (!String.IsNullOrEmpty(control.AdditionalInfo) ? ("/" + control.AdditionalInfo) : "")
                            + (!String.IsNullOrEmpty(control.SecondAdditionalInfo) ? ("/" + control.SecondAdditionalInfo) : "")
                            + "/" + control.Control + "/" + control.Value;
                    
                });
                // Run on the UI thread because window and tab names are UI properties. An error
                // leaves the path empty, and callers skip empty paths.
                Dispatcher.Invoke(action);
            }
            catch (Exception ex)
            {
                string strerror = ex.Message;
            }
            return path;
        }

        /// <summary>
        /// Climbs the visual parent chain one step at a time, reading each parent on the UI thread.
        /// Returns the first Window, or null when the top of the tree has no Window.
        /// </summary>
        public DependencyObject FindWindowParent(DependencyObject child)
        {
            //get parent item
            DependencyObject parentObject = null;
            this.Dispatcher.Invoke(new Action(() =>
            {
                parentObject = VisualTreeHelper.GetParent(child);
            }));
            //we've reached the end of the tree
            if (parentObject == null) return null;

            //check if the parent matches the type we're looking for
            if (parentObject is Window)
            {
                return parentObject;
            }
            else
            {
                //use recursion to proceed with next level
                return FindWindowParent(parentObject);
            }
        }

        /// <summary>
        /// Same climb as FindWindowParent but through logical parents, which can reach the window
        /// when the visual chain does not.
        /// </summary>
        public DependencyObject FindLogicalWindowParent(DependencyObject child)
        {
            //get parent item
            DependencyObject parentObject = null;
            this.Dispatcher.Invoke(new Action(() =>
            {
                parentObject = LogicalTreeHelper.GetParent(child);
            }));
            //we've reached the end of the tree
            if (parentObject == null) return null;

            //check if the parent matches the type we're looking for
            if (parentObject is Window)
            {
                return parentObject;
            }
            else
            {
                //use recursion to proceed with next level
                return FindLogicalWindowParent(parentObject);
            }
        }

        /// <summary>
        /// Returns the name of the nearest TreeView above the item in the visual tree, or null if
        /// there is none.
        /// </summary>
        private string FindTreeViewParent(DependencyObject child)
        {
            //get parent item
            DependencyObject parentObject = null;
            this.Dispatcher.Invoke(new Action(() =>
            {
                parentObject = VisualTreeHelper.GetParent(child);
            }));
            //we've reached the end of the tree
            if (parentObject == null) return null;

            //check if the parent matches the type we're looking for
            if (parentObject is TreeView)
            {
                return (parentObject as TreeView).Name;
            }
            else
            {
                //use recursion to proceed with next level
                return FindTreeViewParent(parentObject);
            }
        }

        /// <summary>
        /// Climbs from a menu item to its ContextMenu and returns that menu's placement target,
        /// usually the button that opens it. Returns null if no ContextMenu is above the item.
        /// </summary>
        private DependencyObject FindButtonParent(DependencyObject child)
        {
            //get parent item
            DependencyObject parentObject = null;
            this.Dispatcher.Invoke(new Action(() =>
            {
                parentObject = VisualTreeHelper.GetParent(child);
            }));
            //we've reached the end of the tree
            if (parentObject == null) return null;

            //check if the parent matches the type we're looking for
            if (parentObject is ContextMenu)
            {
                DependencyObject parent = null;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    parent = ContextMenuService.GetPlacementTarget(parentObject as ContextMenu);
                }));
                return parent;
            }
            else
            {
                //use recursion to proceed with next level
                return FindButtonParent(parentObject);
            }
        }

        /// <summary>
        /// Hooks PreviewMouseDown on each top-level item's container. Nested items are not visited,
        /// and a container that has not been generated yet gives null, whose exception ends the
        /// loop for the remaining items.
        /// </summary>
        private void AddTreeViewItemHandlers(TreeView tree)
        {
            try
            {                

                for (int i = 0; i < tree.Items.Count; i++)
                {
                    TreeViewItem item = (tree.ItemContainerGenerator.ContainerFromItem(tree.Items[i])) as TreeViewItem;
                    item.PreviewMouseDown += ControlsManagement_MouseDown;
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Turns recording on or off at runtime. Turning it off discards pending changes without
        /// sending them and asks the periodic worker to stop.
        /// </summary>
        public void SetSendingFlag(bool sendingFlag)
        {
            regSendFlag = sendingFlag;
            if (!sendingFlag)
            {
                // Marks the main window as already hooked, so turning sending back on later does
                // not subscribe its handlers a second time.
                alreadyAddedControls = true;
                ChangedControls.Clear();
                try
                {
                    sendDataWorker.CancelAsync();
                }
                catch
                { }
            }
        }
    }

}
