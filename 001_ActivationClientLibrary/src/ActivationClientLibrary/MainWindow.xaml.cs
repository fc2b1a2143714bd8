using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using CryptUtil;
using Telemetry;
using Ops;
using ServiceClient;
using ServiceClient.WAFService;
using ServiceClient.ActivationWebService;

namespace ActivationClientLibrary
{
    public partial class MainWindow : Window, IAppData
    {
        public static ResourceDictionary _resources;

        public WAFServiceContract Client = null;

        //Flag to indicate if the activation should be executed (called from prompt)
        public bool StartGUI = true;

        //Flag to indicate if the activation was started by the At-end-of-setup procedure
        public bool CalledBySetup = false;

        //Flag to indicate if the application will launch silent
        public static bool SilentRun = false;

        public SingleClient singleClient = null;
        public bool SingleInstance = false;

        public static string productName = null;

        private string buyNowLink;

        private string buyLink;

        private string registerOnlineLink;

        public bool alreadyActivationFile = false;

        public bool Reactivation = false;
        public bool ShowError = false;
        public bool OnlineAutoActivation = false;
        public bool ForceReactivation = false;
        private string upgradeProURL;
        private string manualDeactivationURL;
        private string manualActivationEmail;
        private uint WM_ACTIVATE_WINDOW;
        private uint WM_SEND_TELEMETRY;

        //help file path and file name (local machine)
        public static string HelpFile;

        //Registration source
        public string RegistrationSource;

        private uint WM_LICENSE_CHANGED;
        private uint WM_LICENSE_DEACTIVATED;
        private uint WM_LICENSE_REFRESH;

        //Flag to check if current license is trial
        private bool IsTrial = false;

        private bool newKey = false;
        public bool ToBeClosed = false;

        public bool ForceSilent = false;

        private ActivationAPIService client;

        //flag that signals if the version message was already shown
        private bool shownMessage = false;

        private bool tryActivationWithoutProxyFirst = false;
        private bool tryDeactivationWithoutProxyFirst = false;
        private bool mustReactivateLicense = false;
        private bool gracePeriodLicense = false;

        //flag indicating if reccurent check is used
        private string hasReccurentCheck;

        //flag indicating if strict reccurent check is used
        private string strictReccurentCheck;

        //stop reccurent check on softlock
        private string STRICT_REC_STOP = "0";

        //ignore error on softlock and consider that license is valid
        private string STRICT_REC_IGNORE = "2";
        public bool isAppLoading;
        public static ControlsManagement controlsManagement;
        public Announcements announcements;
        public string annLink;
        private string upgradeLicensesURL;

        [DllImport("shell32.dll")]
        public static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);

        [DllImport("user32")]
        private static extern int IsIconic(IntPtr hwnd);

        [DllImport("user32")]
        private static extern int OpenIcon(IntPtr hwnd);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("User32.dll")]
        private static extern int FindWindow(string ClassName, string WindowName);

        [DllImport("User32.dll")]
        private static extern IntPtr SetForegroundWindow(int hWnd);

        public static void LaunchEmailClient(string mailURL)
        {
            ShellExecute(IntPtr.Zero, "open", mailURL, "", "", 4);
        }

        public string GetOemID()
        {
            return (this.DataContext as ActivationViewModel).Oem;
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

        public string GetPredefinedSelectedValue()
        {
            return string.Empty;
        }

        public void SetEmptyPredefinedSelectedValue()
        {
        }

        public string GetAppName()
        {
            return Assembly.GetExecutingAssembly().GetName().Name;
        }

        public Version GetAppVersion()
        {
            return Assembly.GetEntryAssembly().GetName().Version;
        }

        public string GetAdditionalInfo()
        {
            return string.Empty;
        }

        public string GetSecondAdditionalInfo()
        {
            return string.Empty;
        }

        public bool IsUserInteraction()
        {
            return !isAppLoading;
        }

        public MainWindow(string source, ImageSource icon)
        {
            Version version = Assembly.GetEntryAssembly().GetName().Version;
            Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "MainWindow : ActiovationClientLibrary version: " + version.Major + "." + version.Minor + "." + version.Build);
            WM_ACTIVATE_WINDOW = MessageHelper.RegisterWindowMessage("ActivateWindow");
            singleClient = new SingleClient("ActivationClient" + Assembly.GetEntryAssembly().GetName().Version.Major);

            try
            {
                _resources = new ResourceDictionary();
                _resources.Source = new Uri("/ActivationClientLibrary;component/resources.xaml", UriKind.Relative);
            }
            catch
            {
            }

            if (!singleClient.existingClient)
            {
                InitializeComponent();
                CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(ApplicationCommands.Help,
                               (x, y) => { OpenHelp(); }));

                if (icon == null)
                {
                    //Create the Icon uri
                    Uri uri = new Uri("pack://application:,,,/ActivationClientLibrary;component/Images/novapdf.ico", UriKind.RelativeOrAbsolute);
                    BitmapDecoder decoder = new IconBitmapDecoder(uri, BitmapCreateOptions.None, BitmapCacheOption.Default);

                    Icon = decoder.Frames[0];
                }
                else
                {
                    Icon = icon;
                }

                StartGUI = true;
                CalledBySetup = false;
                SilentRun = false;

                alreadyActivationFile = false;
                ShowError = false;
                OnlineAutoActivation = false;
                ForceReactivation = false;

                //Save the registration source
                RegistrationSource = source;

                //Initialize the Activation data binding context
                ActivationViewModel activationModel = new ActivationViewModel();
                this.DataContext = activationModel;
                IsTrial = false;
                //Get the applications titles
                Title = string.Format(_resources["ApplicationTitle"].ToString(), Assembly.GetEntryAssembly().GetName().Version.Major);

                productName = string.Empty;

                ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;

                SingleInstance = true;
                ForceSilent = false;

                tryActivationWithoutProxyFirst = false;
                tryDeactivationWithoutProxyFirst = false;
                mustReactivateLicense = false;
                gracePeriodLicense = false;
            }
            else
            {
                if (!MainWindow.SilentRun)
                    MessageHelper.SendNotifyMessage(MessageHelper.HWND_BROADCAST, WM_ACTIVATE_WINDOW, 0, 0);
                SingleInstance = false;
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "MainWindow: There is already an existing instance of this application");
            }
        }

        public MainWindow()
        {
            Version version = Assembly.GetEntryAssembly().GetName().Version;
            Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "MainWindow : ActiovationClientLibrary version: " + version.Major + "." + version.Minor + "." + version.Build);
            try
            {
                _resources = new ResourceDictionary();
                _resources.Source = new Uri("/ActivationClientLibrary;component/resources.xaml", UriKind.Relative);
            }
            catch
            {
            }

            InitializeComponent();
            StartGUI = true;
            CalledBySetup = false;
            SilentRun = true;
            alreadyActivationFile = false;
            ShowError = false;
            OnlineAutoActivation = false;
            ForceReactivation = false;
            ForceSilent = false;

            //Set the datacontext
            ActivationViewModel activationModel = new ActivationViewModel();
            this.DataContext = activationModel;

            IsTrial = false;

            productName = string.Empty;
        }


       
        protected override void OnSourceInitialized(EventArgs e)
{
            base.OnSourceInitialized(e);

            var source = PresentationSource.FromVisual(this) as HwndSource;
            source.AddHook(WndProc);
}

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_ACTIVATE_WINDOW && !MainWindow.SilentRun)
            {
                int hWnd = FindWindow(null, Title);
                if (hWnd > 0)
                {
                    bool minimized = (0 != IsIconic(hwnd));
                    if (minimized)
                    {
                        OpenIcon(hwnd);
                    }
                    SetForegroundWindow(hwnd);
                }
                handled = true;
            }
            else if (msg == WM_LICENSE_CHANGED)
            {
                singleClient.releaseMutex();
                Close();
            }
            else if (msg == WM_SEND_TELEMETRY)
            {
                controlsManagement.SetSendingFlag((int)wParam == 1);

                if ((int)wParam == 1)
                    controlsManagement.AddWindowEventHandlers(this, true);

            }
            return IntPtr.Zero;
        }

        private bool LoadCTMData()
        {
            bool result = true;
            ActivationViewModel viewModel = this.DataContext as ActivationViewModel;
            string ctmPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Prilaria\\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major + "\\" + viewModel.Oem + "\\" + viewModel.Oem + ".ctm";
            string content = File.ReadAllText(ctmPath, Encoding.Unicode);

            if (content.StartsWith("NCTM#"))
            {
                if (content.StartsWith("NCTM#01"))
                {
                    content = NovaCryptUtil.DecryptString(content.Substring(7), NovaCryptUtil.ENCRYPTION_PASSWORD);
                    string[] lines = content.Split('\n');
                    foreach (string line in lines)
                    {
                        if (!line.Contains('='))
                            continue;

                        string[] parts = line.Split('=');
                        string key = parts[0].Trim();
                        string value = parts[1].Trim();
                        for (int i = 2; i < parts.Length; i++)
                        {
                            value = value + "=" + parts[i];
                        }

                        switch (key)
                        {
                            case "CPN":
                                productName = value;
                                break;
                            case "CBN":
                                buyLink = value;
                                break;
                            case "CBL":
                                buyNowLink = value;
                                break;
                            case "CLU":
                                upgradeProURL = value;
                                break;
                            case "CDL":
                                manualDeactivationURL = value;
                                break;
                            case "CAE":
                                manualActivationEmail = viewModel.ManualActivationEmail = value;
                                break;
                            case "CRL":
                                registerOnlineLink = value;
                                break;
                            case "CWL":
                                try
                                {
                                    viewModel.WebServiceURL = value.Substring(0, value.LastIndexOf('/'));
                                }
                                catch
                                {
                                }
                                break;
                            case "CBC":
                                buyButtonCaption = value;
                                break;
                            case "CUC":
                                upgradeButtonCaption = value;
                                break;
                            case "CMD":
                                magazineDescription = value;
                                break;
                            case "CPP":
                                viewModel.PrivacyPolicyURL = value;
                                break;
                            case "CAU":
                                annLink = value;
                                break;
                            case "CUL":
                                upgradeLicensesURL = value;
                                break;
                        }
                    }
                }
                else
                {
                    Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "LoadCTMData: Invalid CTM file version (content does not starts with NCTM#01)");
                    result = false;
                }
            }
            else
            {
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "LoadCTMData: Invalid CTM file version (content does not starts with NCTM#)");
                result = false;
            }

            if (controlsManagement == null)
            {
                WM_SEND_TELEMETRY = MessageHelper.RegisterWindowMessage(viewModel.Oem + "SendTelemetry");
                isAppLoading = false;
                controlsManagement = new ControlsManagement(this, UtilOps.GetKey(viewModel.Oem, "KST", FileType.Ctm, null, false) == "1", true);
                controlsManagement.AddWindowEventHandlers(this, true);
            }

            return result;
        }

        public static void OpenHelp()
        {
            System.Windows.Forms.Help.ShowHelp(null, HelpFile, System.Windows.Forms.HelpNavigator.TopicId, helpId.ToString());
        }

        public static void OpenHelp(int id)
        {
            System.Windows.Forms.Help.ShowHelp(null, HelpFile, System.Windows.Forms.HelpNavigator.TopicId, id.ToString());
        }
    }
}
