/*
 * A WPF user control that shows shortcuts into sibling applications and hides buttons and groups
 * according to license values that UtilOps.GetKey reads for OemID, and according to Edition. Each
 * navigation button does one of two things: if the entry assembly already is the target
 * application, it broadcasts a registered window message carrying a tab index; otherwise it
 * launches that application at the same index. Other buttons open modal dialogs owned by
 * ParentWindow, track them in OpenWindow and hand their outcome to ctrlMng. Set OemID before
 * Edition, because the Edition setter rebuilds visibility from keys looked up by OemID.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Microsoft.Win32;
using CryptUtil;
using ServiceClient;
using ServiceClient.WAFService;
using Telemetry;

namespace Ops
{
    /// <summary>
    /// Interaction logic for ToolsControl.xaml
    /// </summary>
    public partial class ToolsControl : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached. The XAML bindings rely on it
        /// because the constructor makes this control its own DataContext.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region Properties

        private string _oemID;
        /// <summary>
        /// Setting the OEM id has side effects. It registers four window messages named from the id
        /// plus a fixed suffix, and it refreshes the telemetry checkbox from the license and the
        /// registry.
        /// </summary>
        public string OemID
        {
            get { return _oemID; }
            set
            {
                _oemID = value;

                // The message numbers go into static fields, so the id set last on any instance
                // decides them for every ToolsControl in the process. The broadcasts below only
                // match applications that register the same names.
                WM_STARTUP_CHANGE_TAB = MessageHelper.RegisterWindowMessage(_oemID + "StartupChangeTab");
                WM_PRINTERMANAGER_CHANGE_TAB = MessageHelper.RegisterWindowMessage(_oemID + "PrintersManagerChangeTab");
                WM_MONITOR_CHANGE_TAB = MessageHelper.RegisterWindowMessage(_oemID + "MonitorChangeTab");
                WM_SEND_TELEMETRY = MessageHelper.RegisterWindowMessage(_oemID + "SendTelemetry");

                // The checkbox is shown only when the license value is "1". Otherwise it is
                // collapsed and SendTelemetry keeps its previous value.
                if (UtilOps.GetKey(_oemID, "KST", FileType.License) == "1")
                {
                    this.SendTelemetryCheckBox.Visibility = Visibility.Visible;
                    string keyValue = GetSendFlag(Registry.CurrentUser);
                    // The test ignores case: a stored "True" gives true, while "False", a missing
                    // value or an unreadable key (null) gives false.
                    this.SendTelemetry = !string.IsNullOrEmpty(keyValue) && keyValue.ToLower() == "true";
                }
                else
                {
                    SendTelemetryCheckBox.Visibility = Visibility.Collapsed;
                }
                OnPropertyChanged("OemID");
            }
        }

        private string _selectedPrinter;
        public string SelectedPrinter
        {
            get { return _selectedPrinter; }
            set
            {
                _selectedPrinter = value;
                OnPropertyChanged("SelectedPrinter");
            }
        }

        private string _selectedPrinterGuid;
        public string SelectedPrinterGuid
        {
            get { return _selectedPrinterGuid; }
            set
            {
                _selectedPrinterGuid = value;
                OnPropertyChanged("SelectedPrinterGuid");
            }
        }

        private ObservableCollection<string> _printers;
        public ObservableCollection<string> Printers
        {
            get { return _printers; }
            set
            {
                _printers = value;
                OnPropertyChanged("Printers");
            }
        }

        private System.Windows.Window _parentWindow;
        public System.Windows.Window ParentWindow
        {
            get { return _parentWindow; }
            set
            {
                _parentWindow = value;
                OnPropertyChanged("ParentWindow");
            }
        }
      
        private ProductEdition _edition;
        public ProductEdition Edition
        {
            get { return _edition; }
            set
            {
                _edition = value;
                OnPropertyChanged("Edition");
                // Visibility is recomputed on every Edition change using the current OemID. An
                // OemID assigned afterwards has no effect on visibility until Edition is set
                // again.
                SetAdditionalVisibility();
            }
        }

      

        private HelpConstants _openWindow;
        /// <summary>
        /// Records which modal dialog is open. Each dialog handler sets it before ShowDialog and
        /// restores NoOpenWindow after the dialog closes.
        /// </summary>
        public HelpConstants OpenWindow
        {
            get { return _openWindow; }
            set
            {
                _openWindow = value;
                OnPropertyChanged("OpenWindow");
            }
        }

        private int _port;
        /// <summary>
        /// Used only as an argument when the Manage button starts the profile manager.
        /// </summary>
        public int Port
        {
            get { return _port; }
            set
            {
                _port = value;
                OnPropertyChanged("Port");
            }
        }
        
        private bool _sendTelemetry;
        public bool SendTelemetry
        {
            get { return _sendTelemetry; }
            set
            {
                _sendTelemetry = value;
                OnPropertyChanged("SendTelemetry");
            }
        }
#endregion
        /// <summary>
        /// These static fields are shared by every instance and filled in by the OemID setter; they
        /// stay 0 until an OemID has been set.
        /// </summary>
        public static uint WM_STARTUP_CHANGE_TAB;        
        public static uint WM_PRINTERMANAGER_CHANGE_TAB;
        public static uint WM_MONITOR_CHANGE_TAB;
        public static uint WM_SEND_TELEMETRY;
        /// <summary>
        /// Both are assigned from outside. WafClient goes to the password dialog and the profile
        /// manager. ctrlMng receives the event wiring and the save or cancel outcome of the
        /// dialogs, so it must be set before those buttons are clicked.
        /// </summary>
        public WAFServiceContract WafClient;
        public ControlsManagement ctrlMng;
        
        public ToolsControl()
        {
            this.InitializeComponent();

            // Insert code required on object creation below this point.
            this.DataContext = this;
            // Starts with no dialog open. Printers gets an empty collection so the combo box
            // binding has a list before the owner fills it.
            this.OpenWindow = HelpConstants.NoOpenWindow;

            this.Printers = new ObservableCollection<string>();
        }

        /// <summary>
        /// Reads this OEM's SendTelemetry value from the given hive. The subkey is the fixed vendor
        /// and product path, a space, the entry assembly's major version, a backslash and OemID;
        /// for major version 9 and id "X" it ends in " 9\X". SendTelemetryCheckBox_Click writes to
        /// the same path.
        /// </summary>
        private string GetSendFlag(RegistryKey key)
        {
            string keyValue = null;
            string subkey = @"SOFTWARE\Prilaria\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + @"\" + this.OemID;

            RegistryKey oemKey;
            // Any exception while opening, reading or closing the key is swallowed. The method
            // therefore returns null whenever the value cannot be read, and the value's string
            // form otherwise.
            try
            {
                oemKey = key.OpenSubKey(subkey);
                if (oemKey != null && oemKey.GetValueNames().Contains("SendTelemetry") == true)
                {
                    keyValue = oemKey.GetValue("SendTelemetry").ToString();
                }

                oemKey.Close();
            }
            catch
            {
            }

            return keyValue;
        }

        /// <summary>
        /// Applies the license and edition rules to the controls. It only collapses elements and
        /// appends label text, never makes anything visible again, so an element hidden by one call
        /// stays hidden after later calls. The Contains checks stop repeated calls from appending a
        /// label twice. The label texts come from this assembly's Resources.xaml dictionary.
        /// </summary>
        private void SetAdditionalVisibility()
        {
            var dictionary = new ResourceDictionary();
            dictionary.Source = new Uri("pack://application:,,,/Ops;component/Resources.xaml");

            var hasPrintingWorkflow = UtilOps.GetKey(this.OemID, "pdfPrinterManager", FileType.License) == "1";
            // Licence and printer management also need the printing-workflow value. For example,
            // with "pdfPrinterManager" at "0" and "pdfManageLicenses" at "1", canLicensePrinters
            // is still false.
            var canLicensePrinters = hasPrintingWorkflow && UtilOps.GetKey(this.OemID, "pdfManageLicenses", FileType.License) == "1";
            var canManagePrinters = hasPrintingWorkflow && UtilOps.GetKey(this.OemID, "pdfManagePrinters", FileType.License) == "1";
            var canManageProfiles = UtilOps.GetKey(this.OemID, "pdfManageProfiles", FileType.License) == "1";
            // This flag is true when the "KCU" value is "0". In that case the check-updates button
            // is collapsed below and the check-updates label is not appended.
            var canCheckUpdates = UtilOps.GetKey(this.OemID, "KCU", FileType.License) == "0";

            if (!canLicensePrinters)
            {
                ManageLicencesButton.Visibility = Visibility.Collapsed;
            }

            if (!canManagePrinters)
            {
                ManagePrintersButton.Visibility = Visibility.Collapsed;
            }

            if (!canManageProfiles)
            {
                ManageProfilesButton.Visibility = Visibility.Collapsed;
                PrintersComboBox.Visibility = Visibility.Collapsed;
                ManageButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                // When profiles are allowed but the printing workflow is not, the printer combo
                // box and Manage button stay, and only the profiles button is hidden.
                if (!hasPrintingWorkflow)
                {
                    ManageProfilesButton.Visibility = Visibility.Collapsed;
                }
            }

            // The monitor group is hidden only for an exact "0"; any other returned value leaves
            // it as declared in XAML.
            if (UtilOps.GetKey(this.OemID, "pdfMonitor", FileType.License) == "0")
            {
                MonitorGroup.Visibility = Visibility.Collapsed;
            }

            if (canCheckUpdates)
            {
                CheckUpdatesButton.Visibility = Visibility.Collapsed;
            }           

            // In the special edition, having no management right at all removes the whole group;
            // having at least one hides the activation button instead.
            if (this._edition == ProductEdition.special)
            {
                if (!canLicensePrinters && !canManagePrinters && !canManageProfiles)
                {
                    ManageGroup.Visibility = Visibility.Collapsed;
                }
                else
                {
                    ActivateButton.Visibility = Visibility.Collapsed;
                }
            }

            if (this._edition == ProductEdition.novaPDF)
            {
                if (!this.PrintersManagerGroupText.Text.Contains(dictionary["PrintersManagerLicencesLabel"].ToString()))
                {
                    this.PrintersManagerGroupText.Text = this.PrintersManagerGroupText.Text + " " + dictionary["PrintersManagerLicencesLabel"].ToString();
                }
            }

            // The demo edition loses the batch printing button and the whole management group.
            // Every other edition gets the batch and password texts appended to its group labels.
            if (this._edition == ProductEdition.demo)
            {
                this.PrintDocumentsButton.Visibility = Visibility.Collapsed;                
                this.ManageGroup.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (!this.GettingStartedGroupText.Text.Contains(dictionary["GettingStartedBatchGroupLabel"].ToString()))
                {
                    this.GettingStartedGroupText.Text = this.GettingStartedGroupText.Text + " " + dictionary["GettingStartedBatchGroupLabel"].ToString();
                }

                if (!this.ToolsGroupText.Text.Contains(dictionary["PasswordGroupLabel"].ToString()))
                {
                    this.ToolsGroupText.Text = this.ToolsGroupText.Text + " " + dictionary["PasswordGroupLabel"].ToString();
                }
            }

            // The demo edition and the edition tested above also get the check-updates label,
            // unless the "KCU" value made canCheckUpdates true.
            if (this._edition == ProductEdition.demo || this._edition == ProductEdition.novaPDF)
            {
                if (!canCheckUpdates && !this.ToolsGroupText.Text.Contains(dictionary["CheckUpdatesLabel"].ToString()))
                {
                    this.ToolsGroupText.Text = this.ToolsGroupText.Text + " " + dictionary["CheckUpdatesLabel"].ToString();
                }
            }
        }

        /// <summary>
        /// If the running entry assembly is the startup application itself, the tab switch is
        /// broadcast to all top-level windows with the tab index in wParam. Otherwise that
        /// application is started at the same index. This button uses index 1 and
        /// PrintDocumentsButton_Click uses 2.
        /// </summary>
        private void PrintFileButton_Click(object sender, RoutedEventArgs e)
        {
            if (Assembly.GetEntryAssembly().GetName().Name == "Startup")
            {
                MessageHelper.SendNotifyMessage(MessageHelper.HWND_BROADCAST, WM_STARTUP_CHANGE_TAB, 1, 0);
            }
            else
            {
                // One particular OEM id, built from a fixed prefix, the entry assembly's major
                // version and a fixed suffix, starts the "StartupDo" executable; every other id
                // starts "Startup".
                if (OemID == "doPdf" + Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + "_Prilaria")
                {
                    UtilOps.StartApplication(_oemID, "StartupDo", 1, "", false, true);
                }
                else
                {
                    UtilOps.StartApplication(_oemID, "Startup", 1, "", false, true);
                }
            }
        }

        private void PrintDocumentsButton_Click(object sender, RoutedEventArgs e)
        {
            if (Assembly.GetEntryAssembly().GetName().Name == "Startup")
            {
                MessageHelper.SendNotifyMessage(MessageHelper.HWND_BROADCAST, WM_STARTUP_CHANGE_TAB, 2, 0);
            }
            else
            {
                if (OemID == "doPdf" + Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + "_Prilaria")
                {
                    UtilOps.StartApplication(_oemID, "StartupDo", 2, "", false, true);
                }
                else
                {
                    UtilOps.StartApplication(_oemID, "Startup", 2, "", false, true);
                }
            }
        }

        /// <summary>
        /// The printer manager buttons follow the same pattern: index 1 here, 2 for profiles and 3
        /// for licences.
        /// </summary>
        private void ManagePrintersButton_Click(object sender, RoutedEventArgs e)
        {
            if (Assembly.GetEntryAssembly().GetName().Name == "PrinterManager")
            {
                MessageHelper.SendNotifyMessage(MessageHelper.HWND_BROADCAST, WM_PRINTERMANAGER_CHANGE_TAB, 1, 0);
            }
            else
            {
                UtilOps.StartApplication(_oemID, "PrinterManager", 1, "", false, true);
            }
        }

        private void ManageLicencesButton_Click(object sender, RoutedEventArgs e)
        {
            if (Assembly.GetEntryAssembly().GetName().Name == "PrinterManager")
            {
                MessageHelper.SendNotifyMessage(MessageHelper.HWND_BROADCAST, WM_PRINTERMANAGER_CHANGE_TAB, 3, 0);
            }
            else
            {
                UtilOps.StartApplication(_oemID, "PrinterManager", 3, "", false, true);
            }
        }

        private void ManageProfilesButton_Click(object sender, RoutedEventArgs e)
        {
            if (Assembly.GetEntryAssembly().GetName().Name == "PrinterManager")
            {
                MessageHelper.SendNotifyMessage(MessageHelper.HWND_BROADCAST, WM_PRINTERMANAGER_CHANGE_TAB, 2, 0);
            }
            else
            {
                UtilOps.StartApplication(_oemID, "PrinterManager", 2, "", false, true);
            }
        }

        /// <summary>
        /// The monitor buttons follow the same pattern: index 1 here and 2 for the print history.
        /// </summary>
        private void PrinterMonitorButton_Click(object sender, RoutedEventArgs e)
        {
            if (Assembly.GetEntryAssembly().GetName().Name == "Monitor")
            {                
                MessageHelper.SendNotifyMessage(MessageHelper.HWND_BROADCAST, WM_MONITOR_CHANGE_TAB, 1, 0);
            }
            else
            {
                UtilOps.StartApplication(_oemID, "Monitor", 1, "", false, true);
            }
        }

        private void PrintHistoryButton_Click(object sender, RoutedEventArgs e)
        {
            if (Assembly.GetEntryAssembly().GetName().Name == "Monitor")
            {
                MessageHelper.SendNotifyMessage(MessageHelper.HWND_BROADCAST, WM_MONITOR_CHANGE_TAB, 2, 0);
            }
            else
            {
                UtilOps.StartApplication(_oemID, "Monitor", 2, "", false, true);
            }
        }

        private void LanguageButton_Click(object sender, RoutedEventArgs e)
        {
            // Needs ParentWindow for the icon and owner, and ctrlMng for the handlers. Unlike the
            // other dialogs, its result is not passed to SaveHandler or CancelHandler.
            var languageWindow = new LanguageWindow(this.OemID, this.ParentWindow.Icon, this.ctrlMng);            
            languageWindow.Owner = this.ParentWindow;
            this.OpenWindow = HelpConstants.Language;
            languageWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            ctrlMng.AddWindowEventHandlers(languageWindow, false);
            languageWindow.ShowDialog();
            this.OpenWindow = HelpConstants.NoOpenWindow;
        }

        private void CheckUpdatesButton_Click(object sender, RoutedEventArgs e)
        {
            var checkUpdatesWindow = new CheckUpdatesWindow(this.OemID, this.ParentWindow.Icon);
            checkUpdatesWindow.Owner = this.ParentWindow;
            checkUpdatesWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            this.OpenWindow = HelpConstants.CheckUpdates;
            ctrlMng.AddWindowEventHandlers(checkUpdatesWindow, false);
            bool? answer = checkUpdatesWindow.ShowDialog();
            // Only an explicit true result saves. False, or null when the window closes without a
            // result, goes to the cancel handler; the password dialog below routes its result the
            // same way.
            if (answer == true)
                ctrlMng.SaveHandler.Save(checkUpdatesWindow);
            else
                ctrlMng.CancelHandler.Cancel(checkUpdatesWindow);
            this.OpenWindow = HelpConstants.NoOpenWindow;
        }

        private void PasswordButton_Click(object sender, RoutedEventArgs e)
        {
            var passwordWindow = new ChangePasswordWindow(this.ParentWindow.Icon, this.WafClient, this.OemID);
            passwordWindow.Owner = this.ParentWindow;
            passwordWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            this.OpenWindow = HelpConstants.Password;
            ctrlMng.AddWindowEventHandlers(passwordWindow, false);
            bool? answer = passwordWindow.ShowDialog();
            if (answer == true)
                ctrlMng.SaveHandler.Save(passwordWindow);
            else
                ctrlMng.CancelHandler.Cancel(passwordWindow);
            this.OpenWindow = HelpConstants.NoOpenWindow;
        }

        private void ManageButton_Click(object sender, RoutedEventArgs e)
        {                      
            // Passes the printer chosen in the combo box and SelectedPrinterGuid, which only
            // outside code assigns. The last argument is true when running inside the printer
            // manager and null elsewhere.
            if (Assembly.GetEntryAssembly().GetName().Name == "PrinterManager")
            {                
                UtilOps.StartProfileManager(this.WafClient, this.OemID, this.Port, this.SelectedPrinter, this.SelectedPrinterGuid, true);
            }
            else
            {                
                UtilOps.StartProfileManager(this.WafClient, this.OemID, this.Port, this.SelectedPrinter, this.SelectedPrinterGuid, null);                
            }
        }

        private void ActivateButton_Click(object sender, RoutedEventArgs e)
        {
            // -1 is passed as the index, and the activation client is always started rather than
            // signalled by a broadcast.
            UtilOps.StartApplication(_oemID, "ActivationClient", -1, "", false, true);
        }

        private void PrintersComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The as-cast yields null when nothing is selected, which clears SelectedPrinter.
            this.SelectedPrinter = PrintersComboBox.SelectedItem as string;
        }

        private void SendTelemetryCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Saves the current SendTelemetry state as "True" or "False", the form GetSendFlag
            // reads back ignoring case. CreateSubKey creates the path if needed, and
            // WM_SEND_TELEMETRY is then broadcast with wParam 1 or 0. Failures are swallowed, and
            // a failed write also skips the broadcast.
            string subkey = @"SOFTWARE\Prilaria\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + @"\" + this.OemID;

            RegistryKey oemKey;
            try
            {
                oemKey = Registry.CurrentUser.CreateSubKey(subkey);
                oemKey.SetValue("SendTelemetry", this.SendTelemetry ? "True" : "False");

                oemKey.Close();

                MessageHelper.SendNotifyMessage(MessageHelper.HWND_BROADCAST, WM_SEND_TELEMETRY, this.SendTelemetry ? 1 : 0, 0);
            }
            catch
            {
            }
        }       
    }
}
