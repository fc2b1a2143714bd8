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
            WebClient client = new WebClient();
            string setupFile = null;
            client.DownloadFileCompleted += (sender, e) =>
            {
                client.Dispose();
                if (e.Error != null)
                {
                    ShowError(e.Error, productName, icon, owner);
                    return;
                }

                try
                {
                    Process.Start(setupFile);
                }
                catch (Exception ex)
                {
                    ShowError(ex, productName, icon, owner);
                }
            };

            try
            {
                string fileName = Path.GetFileName(new Uri(url).LocalPath);
                if (string.IsNullOrEmpty(Path.GetExtension(fileName)))
                {
                    fileName = productName + " " + major + "." + minor + "." + build + ".exe";
                }
                setupFile = Path.Combine(Path.GetTempPath(), fileName);

                client.DownloadFileAsync(new Uri(url), setupFile);
            }
            catch (Exception ex)
            {
                client.Dispose();
                ShowError(ex, productName, icon, owner);
            }
        }

        private void ShowError(Exception ex, string productName, ImageSource icon, Window owner)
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
    }
}
