using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Media;
using NovaPDFUtils.NovaCustomControls;
using ServiceClient;

namespace Ops
{
    /// <summary>
    /// Downloads a setup and starts it
    /// </summary>
    public class Download
    {
        private string url;

        public Download(string url)
        {
            this.url = url;
        }

        /// <summary>
        /// Downloads the setup to the temporary folder, then starts it; a failure is shown in a message box
        /// </summary>
        public void DownloadAndInstall(string productName, int major, int minor, int build, ImageSource icon, Window owner)
        {
            string fileName = Path.GetFileName(new Uri(url).LocalPath);
            if (string.IsNullOrEmpty(Path.GetExtension(fileName)))
            {
                fileName = productName + " " + major + "." + minor + "." + build + ".exe";
            }
            string setupFile = Path.Combine(Path.GetTempPath(), fileName);

            WebClient client = new WebClient();
            client.DownloadFileCompleted += (sender, e) =>
            {
                client.Dispose();
                try
                {
                    if (e.Error != null)
                    {
                        throw e.Error;
                    }
                    Process.Start(setupFile);
                }
                catch (Exception ex)
                {
                    Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "DownloadAndInstall: error downloading or starting " + url + " - " + ex.Message);

                    MessageBoxWindow messageBoxWindow = new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                    {
                        MessageCaption = productName,
                        MessageText = ex.Message
                    };
                    messageBoxWindow.Icon = icon;
                    messageBoxWindow.Owner = owner;
                    messageBoxWindow.ShowDialog();
                }
            };
            client.DownloadFileAsync(new Uri(url), setupFile);
        }
    }
}
