using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Media;
using Microsoft.Win32;
using ServiceClient;

namespace Ops
{
    /// <summary>
    /// Announcements of the maker for a context (trial, news), read from the announcements link of the .ctm file
    /// and shown in a web browser
    /// </summary>
    public class Announcements
    {
        public const string NOVAPDF_TRIAL_CONTEXT = "trial";

        #region fields
        private string productKey;
        private string oemID;
        private string context;
        private string ctmAnnLink;
        private int trialDay;
        private bool isUserContext;
        private string productName;
        private int major;
        private int minor;
        private int build;
        private ImageSource icon;
        private UIElement parent;
        private AddType addType;

        private string shownAnnouncement;
        #endregion

        public Announcements(string productKey, string oemID, string context, string ctmAnnLink, int trialDay, bool isUserContext,
            string productName, int major, int minor, int build, ImageSource icon, UIElement parent, AddType addType)
        {
            this.productKey = productKey;
            this.oemID = oemID;
            this.context = context;
            this.ctmAnnLink = ctmAnnLink;
            this.trialDay = trialDay;
            this.isUserContext = isUserContext;
            this.productName = productName;
            this.major = major;
            this.minor = minor;
            this.build = build;
            this.icon = icon;
            this.parent = parent;
            this.addType = addType;
        }

        /// <summary>
        /// Downloads the announcement for the context and puts it in a web browser
        /// </summary>
        /// <returns>The host of the web browser; null when there is nothing new to show</returns>
        public WindowsFormsHost ReadAnnouncements()
        {
            if (string.IsNullOrEmpty(ctmAnnLink))
            {
                return null;
            }

            string announcement;
            try
            {
                string query = "oem=" + Uri.EscapeDataString(oemID ?? "") + "&key=" + Uri.EscapeDataString(productKey ?? "") +
                    "&context=" + Uri.EscapeDataString(context ?? "") + "&type=" + addType + "&day=" + trialDay + "&user=" + (isUserContext ? 1 : 0) +
                    "&product=" + Uri.EscapeDataString(productName ?? "") + "&version=" + major + "." + minor + "." + build;

                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    announcement = client.DownloadString(ctmAnnLink + (ctmAnnLink.Contains("?") ? "&" : "?") + query);
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "WARNING", "ReadAnnouncements: error downloading the announcements - " + ex.Message);
                return null;
            }

            if (string.IsNullOrWhiteSpace(announcement) || Cryptography.GetHash(announcement) == GetShownAnnouncement())
            {
                return null;
            }

            shownAnnouncement = announcement;

            System.Windows.Forms.WebBrowser browser = new System.Windows.Forms.WebBrowser();
            browser.ScriptErrorsSuppressed = true;
            browser.DocumentText = announcement;
            browser.DocumentCompleted += (sender, e) =>
            {
                if (parent != null)
                {
                    parent.Visibility = Visibility.Visible;
                }
            };
            browser.Navigating += (sender, e) =>
            {
                // links of the announcement open in the user's browser
                if (e.Url.Scheme.StartsWith("http"))
                {
                    e.Cancel = true;
                    Process.Start(e.Url.ToString());
                }
            };

            return new WindowsFormsHost { Child = browser };
        }

        /// <summary>
        /// Records the announcement shown for the context, so it is not shown again
        /// </summary>
        public void SaveShownAnnouncements()
        {
            if (shownAnnouncement == null)
            {
                return;
            }

            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(GetAnnouncementsKeyName()))
                {
                    key.SetValue(context, Cryptography.GetHash(shownAnnouncement));
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "WARNING", "SaveShownAnnouncements: error saving the shown announcement - " + ex.Message);
            }
        }

        private string GetShownAnnouncement()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(GetAnnouncementsKeyName()))
                {
                    return key == null ? null : key.GetValue(context) as string;
                }
            }
            catch
            {
                return null;
            }
        }

        private string GetAnnouncementsKeyName()
        {
            return @"SOFTWARE\Prilaria\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major + @"\" + oemID + @"\Announcements";
        }
    }
}
