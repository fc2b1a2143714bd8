// Example of the Ops library: a window that hosts ToolsControl, UpgradeControl and NewsControl and does the host's part.
// Usage: OpsExample.exe oemID [demo|novaPDF|special]
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Win32;
using Ops;
using ServiceClient.WAFService;
using Telemetry;

namespace OpsExample
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IAppData
    {
        private string oemID;
        private bool isAppLoading = true;
        private uint WM_SEND_TELEMETRY;
        private ControlsManagement ctrlMng;

        public MainWindow()
        {
            InitializeComponent();

            string[] args = Environment.GetCommandLineArgs();
            oemID = args.Length > 1 ? args[1] : string.Empty;
            ProductEdition edition = args.Length > 2 ? (ProductEdition)Enum.Parse(typeof(ProductEdition), args[2]) : ProductEdition.novaPDF;
            Version version = GetAppVersion();
            string productName = UtilOps.GetKey(oemID, "CPN", FileType.Ctm);
            string productKey = UtilOps.GetKey(oemID, "KLK", FileType.License);

            WM_SEND_TELEMETRY = MessageHelper.RegisterWindowMessage(oemID + "SendTelemetry");
            ctrlMng = new ControlsManagement(this, UtilOps.GetKey(oemID, "KST", FileType.Ctm) == "1", true);

            Tools.ParentWindow = this;
            Tools.OemID = oemID;
            Tools.Edition = edition;
            Tools.WafClient = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", GetRemoteAddress());
            Tools.ctrlMng = ctrlMng;

            if (Upgrade.CheckForUpdates(oemID))
            {
                Upgrade.AddFeatures(productKey, Height, productName, Icon);
                Upgrade.PropertyChanged += (sender, e) => { if (!Upgrade.HasMajorVersionInfo) UpgradeTab.Visibility = Upgrade.Visibility = Visibility.Collapsed; };
            }
            else
            {
                UpgradeTab.Visibility = Visibility.Collapsed;
            }

            NewsTab.Content = new NewsControl(productKey, oemID, GetAppName(), UtilOps.GetKey(oemID, "CAU", FileType.Ctm), 0, false,
                productName, version.Major, version.Minor, version.Build, Icon, this);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            var source = PresentationSource.FromVisual(this) as HwndSource;
            source.AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // ToolsControl broadcasts the user's send telemetry choice
            if (msg == WM_SEND_TELEMETRY)
            {
                ctrlMng.SetSendingFlag((int)wParam == 1);
                if ((int)wParam == 1)
                {
                    ctrlMng.AddWindowEventHandlers(this, true);
                }
            }
            return IntPtr.Zero;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            isAppLoading = false;
            ctrlMng.AddWindowEventHandlers(this, true);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            ctrlMng.CloseHandler.Close();
            (NewsTab.Content as NewsControl).announcements.SaveShownAnnouncements();
        }

        public string GetOemID()
        {
            return oemID;
        }

        public string GetRemoteAddress()
        {
            string remoteAddress;
            try
            {
                string keyPath = "SOFTWARE\\Prilaria\\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major;
                RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath);
                string port = string.Empty;
                if (key != null)
                {
                    port = key.GetValue("ServicePort", string.Empty).ToString();
                    key.Close();
                }
                remoteAddress = "http://localhost:" + port + "/novaPDF" + Assembly.GetEntryAssembly().GetName().Version.Major + "Service/Soap";
            }
            catch
            {
                remoteAddress = string.Empty;
            }
            return remoteAddress;
        }

        public string GetAppName()
        {
            return Assembly.GetExecutingAssembly().GetName().Name;
        }

        public Version GetAppVersion()
        {
            return Assembly.GetEntryAssembly().GetName().Version;
        }

        public bool IsUserInteraction()
        {
            return !isAppLoading;
        }

        public string GetPredefinedSelectedValue()
        {
            return string.Empty;
        }

        public void SetEmptyPredefinedSelectedValue()
        {
        }

        public string GetAdditionalInfo()
        {
            return string.Empty;
        }

        public string GetSecondAdditionalInfo()
        {
            return string.Empty;
        }
    }
}
