// Stand-in for the product's local Windows service, not the real service: hosts WAFService over basicHttpBinding at
// http://localhost:<ServicePort>/novaPDF<major>Service/Soap, where the clients' GetRemoteAddress looks for it.
using System;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using Microsoft.Win32;
using ServiceClient.WAFService;

namespace WAFServiceStandIn
{
    public static class Program
    {
        public static readonly string RegistryPath = "SOFTWARE\\Prilaria\\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major;

        /// <summary>
        /// Usage: WAFServiceStandIn.exe [port]. Without a port, the one in HKLM\SOFTWARE\Prilaria\novaPDF major: ServicePort;
        /// when that value is missing, the given port is written there for the clients to find.
        /// </summary>
        public static int Main(string[] args)
        {
            int major = Assembly.GetEntryAssembly().GetName().Version.Major;
            string port = args.Length > 0 ? args[0] : null;
            try
            {
                using (RegistryKey key = port == null ? Registry.LocalMachine.OpenSubKey(RegistryPath) : Registry.LocalMachine.CreateSubKey(RegistryPath))
                {
                    if (key != null && port == null)
                    {
                        port = Convert.ToString(key.GetValue("ServicePort"));
                    }
                    else if (key != null && key.GetValue("ServicePort") == null)
                    {
                        key.SetValue("ServicePort", port);
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Cannot use HKLM\\" + RegistryPath + ": " + e.Message);
            }
            if (string.IsNullOrEmpty(port))
            {
                Console.Error.WriteLine("Usage: WAFServiceStandIn.exe [port] (no ServicePort under HKLM\\" + RegistryPath + ")");
                return 1;
            }

            string address = "http://localhost:" + port + "/novaPDF" + major + "Service/Soap";
            ServiceHost host = new ServiceHost(new WAFService());
            host.AddServiceEndpoint(typeof(WAFServiceContract), new BasicHttpBinding(), address);
            host.Open();
            Console.WriteLine("Stand-in for the novaPDF " + major + " local service listening at " + address + " (stop it with Ctrl+C)");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
