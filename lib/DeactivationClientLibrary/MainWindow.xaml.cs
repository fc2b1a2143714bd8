using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using Ops;
using ServiceClient;
using ServiceClient.WAFService;

namespace DeactivationClientLibrary
{
    /// <summary>
    /// Manual deactivation: the user sends the deactivation request (e-mail or the deactivation page), then removes the
    /// licence from this computer. The dialog answers true only when the licence was removed.
    /// </summary>
    public partial class MainWindow : Window
    {
        public ResourceDictionary _resources;

        public SingleClient singleClient = null;
        public bool SingleInstance = false;

        public WAFServiceContract wafClient = null;

        //help file path and file name (local machine)
        public static string HelpFile;

        public MainWindow(ImageSource icon)
        {
            try
            {
                _resources = new ResourceDictionary();
                _resources.Source = new Uri("/DeactivationClientLibrary;component/resources.xaml", UriKind.Relative);
            }
            catch
            {
            }

            singleClient = new SingleClient("DeactivationClient" + Assembly.GetEntryAssembly().GetName().Version.Major);
            if (!singleClient.existingClient)
            {
                InitializeComponent();
                Icon = icon;
                DataContext = new DeactivationViewModel();
                SingleInstance = true;
            }
        }

        public static void OpenHelp()
        {
            System.Windows.Forms.Help.ShowHelp(null, HelpFile);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            singleClient.releaseMutex();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DeactivationViewModel viewModel = DataContext as DeactivationViewModel;
            Title = string.Format(_resources["MainWindowTitle"].ToString(), viewModel.ProductName, Assembly.GetEntryAssembly().GetName().Version.Major);

            XDocument request = new XDocument(new XElement("DeactivationRequest",
                new XElement("Sticker", UtilOps.GetKey(viewModel.Oem, "KLK")),
                new XElement("OEMID", viewModel.Oem),
                new XElement("HWID", UtilOps.GetHardwareId())));
            RequestTextBox.Text = Convert.ToBase64String(Encoding.UTF8.GetBytes(request.ToString()));
        }

        private void SendEmailButton_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("mailto:").Append((DataContext as DeactivationViewModel).ManualActivationEmail)
                .Append("?subject=").Append(Uri.EscapeDataString("Manual deactivation request"))
                .Append("&Body=")
                .Append(Uri.EscapeDataString("-----BEGIN DEACTIVATION REQUEST-----\r\n" + RequestTextBox.Text + "\r\n-----END DEACTIVATION REQUEST-----"));
            StartShell(sb.ToString());
        }

        private void OpenPageButton_Click(object sender, RoutedEventArgs e)
        {
            StartShell((DataContext as DeactivationViewModel).ManualDeactivationURL);
        }

        private void StartShell(string target)
        {
            try
            {
                Process.Start(new ProcessStartInfo(target) { UseShellExecute = true });
                DeactivateButton.IsEnabled = true;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "StartShell: could not open " + target + " - " + ex.Message);
            }
        }

        private void DeactivateButton_Click(object sender, RoutedEventArgs e)
        {
            string oem = (DataContext as DeactivationViewModel).Oem;
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Prilaria\\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major + "\\" + oem + "\\";
            try
            {
                File.Delete(folder + oem + ".lic");
                File.Delete(folder + oem + ".act");
                UtilOps.RemoveZipLicFile(oem);
                UtilOps.RemoveActivationDateKey();
                DialogResult = true;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "DeactivateButton_Click: could not remove the licence - " + ex.Message);
            }
        }
    }
}
