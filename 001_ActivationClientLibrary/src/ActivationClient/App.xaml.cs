using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using ActivationClientLibrary;
using ServiceClient.WAFService;

namespace ActivationClient
{
    /// <summary>
    /// The activation program. /oem=id shows the activation window of the OEM's product (one instance: a second one
    /// brings the first to the front and ends); with /silent it activates from activation.ini without the window.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            string oem = e.Args.Where(arg => arg.StartsWith("/oem=", StringComparison.OrdinalIgnoreCase)).Select(arg => arg.Substring(5)).FirstOrDefault();

            if (e.Args.Contains("/silent", StringComparer.OrdinalIgnoreCase))
            {
                ActivationClientLibrary.MainWindow silentWindow = new ActivationClientLibrary.MainWindow();
                Connect(silentWindow, oem);
                //the .ctm's data (the activation web service's address, CWL) before the activation
                silentWindow.CheckState(false);
                silentWindow.TryActivateLicense();
                Shutdown();
                return;
            }

            ActivationClientLibrary.MainWindow window = new ActivationClientLibrary.MainWindow("ActivationClient", null);
            if (!window.SingleInstance)
            {
                //the window has signalled the running instance to come to the front
                Shutdown();
                return;
            }

            Connect(window, oem);
            ActivationClientLibrary.MainWindow.HelpFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Prilaria\\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major + "\\" + oem + "\\" + oem + ".chm";
            window.CheckState(true);
            window.Show();
        }

        private static void Connect(ActivationClientLibrary.MainWindow window, string oem)
        {
            (window.DataContext as ActivationViewModel).Oem = oem;
            window.Client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", window.GetRemoteAddress());
        }
    }
}
