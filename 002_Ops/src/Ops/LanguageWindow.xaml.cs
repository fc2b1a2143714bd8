using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
using ServiceClient;
using Telemetry;

namespace Ops
{
    /// <summary>
    /// Interaction logic for LanguageWindow.xaml: chooses the language of the product's applications.
    /// The choice is kept for the current user in HKCU\SOFTWARE\Prilaria\novaPDF major\oem, value Language (a culture name).
    /// </summary>
    public partial class LanguageWindow : Window
    {
        private const string LANGUAGE_VALUE = "Language";
        private const string DEFAULT_LANGUAGE = "en";

        private string oemID;
        private ControlsManagement ctrlMng;

        public LanguageWindow(string oemID, ImageSource icon, ControlsManagement ctrlMng)
        {
            InitializeComponent();

            this.Icon = icon;
            this.oemID = oemID;
            this.ctrlMng = ctrlMng;

            List<CultureInfo> languages = GetLanguages();
            LanguageComboBox.ItemsSource = languages;
            string current = GetLanguage(oemID);
            LanguageComboBox.SelectedItem = languages.FirstOrDefault(x => x.Name.Equals(current, StringComparison.OrdinalIgnoreCase)) ?? languages[0];
        }

        /// <summary>
        /// The user's language, or null when none was chosen
        /// </summary>
        private static string GetLanguage(string oemID)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(GetSubKeyName(oemID)))
                {
                    if (key != null && key.GetValue(LANGUAGE_VALUE) != null)
                        return key.GetValue(LANGUAGE_VALUE).ToString();
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetLanguage: " + ex.Message);
            }
            return null;
        }

        private static string GetSubKeyName(string oemID)
        {
            return @"SOFTWARE\Prilaria\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major + @"\" + oemID;
        }

        /// <summary>
        /// English, and each language whose satellite resources are installed beside the application
        /// </summary>
        private static List<CultureInfo> GetLanguages()
        {
            List<CultureInfo> languages = new List<CultureInfo>() { new CultureInfo(DEFAULT_LANGUAGE) };
            try
            {
                string appFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                foreach (string folder in Directory.GetDirectories(appFolder))
                {
                    if (Directory.GetFiles(folder, "*.resources.dll").Length == 0)
                        continue;
                    try
                    {
                        CultureInfo culture = new CultureInfo(Path.GetFileName(folder));
                        if (!languages.Any(x => x.Name == culture.Name))
                            languages.Add(culture);
                    }
                    catch (CultureNotFoundException)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetLanguages: " + ex.Message);
            }
            return languages;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            CultureInfo language = LanguageComboBox.SelectedItem as CultureInfo;
            if (language != null)
            {
                try
                {
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(GetSubKeyName(oemID)))
                    {
                        key.SetValue(LANGUAGE_VALUE, language.Name);
                    }
                    Thread.CurrentThread.CurrentUICulture = language;
                    CultureInfo.DefaultThreadCurrentUICulture = language;
                }
                catch (Exception ex)
                {
                    Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "OKButton_Click: could not set the language " + ex.Message);
                }
            }

            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Sends the controls the user changed here when the language was set, drops them otherwise
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            if (this.DialogResult == true)
                ctrlMng.SaveHandler.Save(this);
            else
                ctrlMng.CancelHandler.Cancel(this);
            base.OnClosed(e);
        }
    }
}
