using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using ServiceClient;

namespace Ops
{
    /// <summary>
    /// Interaction logic for CheckUpdatesWindow.xaml: tells whether the product's changelog.xml
    /// (%ProgramData%\Prilaria\novaPDF major\oem\changelog.xml, as UpgradeControl reads it) has a newer version, and installs it.
    /// </summary>
    public partial class CheckUpdatesWindow : Window
    {
        private string oemID;
        private string setupLink;
        int major;
        int minor;
        int build;

        public CheckUpdatesWindow(string oemID, ImageSource icon)
        {
            InitializeComponent();

            this.Icon = icon;
            this.oemID = oemID;

            Version current = Assembly.GetEntryAssembly().GetName().Version;
            if (!ReadChangelog())
            {
                MessageText.Text = "No update information is available. Please try again later.";
            }
            else if (new Version(major, minor, build) > new Version(current.Major, current.Minor, current.Build))
            {
                MessageText.Text = string.Format("A new version is available: {0}.{1}.{2} (installed: {3}.{4}.{5}).", major, minor, build, current.Major, current.Minor, current.Build);
                DownloadButton.Visibility = string.IsNullOrEmpty(setupLink) ? Visibility.Collapsed : Visibility.Visible;
            }
            else
            {
                MessageText.Text = string.Format("You have the latest version ({0}.{1}.{2}).", current.Major, current.Minor, current.Build);
            }
        }

        /// <summary>
        /// Reads the version and the setup link of majorversion in changelog.xml
        /// </summary>
        /// <returns>false when there is no changelog.xml or no version in it</returns>
        private bool ReadChangelog()
        {
            string changelogxml = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Prilaria\\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major + "\\" + oemID + "\\changelog.xml";
            try
            {
                if (!File.Exists(changelogxml))
                {
                    Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ReadChangelog: changelog.xml file does not exists");
                    return false;
                }

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(changelogxml);

                bool hasVersion = false;
                foreach (XmlNode product in doc.DocumentElement.ChildNodes)
                {
                    if (!product.Name.ToLower().Trim().Equals("majorversion"))
                        continue;

                    foreach (XmlNode entry in product)
                    {
                        string name = entry.Name.ToLower().Trim();
                        if (string.IsNullOrEmpty(entry.InnerText))
                            continue;

                        if (name.Equals("majorver"))
                        {
                            major = Convert.ToInt32(entry.InnerText);
                            hasVersion = true;
                        }
                        else if (name.Equals("minorver"))
                            minor = Convert.ToInt32(entry.InnerText);
                        else if (name.Equals("build"))
                            build = Convert.ToInt32(entry.InnerText);
                        else if (name.Equals("setuplink"))
                            setupLink = entry.InnerText;
                    }
                }
                return hasVersion;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "ReadChangelog: " + ex.Message);
                return false;
            }
        }

        private void DownloadButton_Click(object sender, RoutedEventArgs e)
        {
            Download download = new Download(setupLink);
            download.DownloadAndInstall(UtilOps.GetKey(oemID, "CPN", FileType.Ctm), major, minor, build, this.Icon, this.Owner);
            this.DialogResult = true;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
