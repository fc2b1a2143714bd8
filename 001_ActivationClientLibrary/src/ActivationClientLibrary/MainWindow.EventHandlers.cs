/*
 * Handles the activation window's UI events as a set of pages (grids) made visible one at a time,
 * with helpId updated to match the page shown. Most handlers read and write the
 * ActivationViewModel held in DataContext, open links through the shell, and update the fields
 * shared across the partial class: Reactivation, ForceReactivation, alreadyActivationFile and
 * tryDeactivationWithoutProxyFirst. Proxy editing loads the stored settings through Client, shows
 * a modal dialog and writes back only on OK. Deactivation asks for confirmation and reads the key
 * and hardware id. It then clears local license state directly, through the web service (trying
 * with and without the proxy), or through the manual deactivation window, and broadcasts a window
 * message when it succeeds. Closing paths release the single-instance mutex through singleClient
 * before closing the window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ServiceClient;
using ServiceClient.WAFService;
using Telemetry;
using NovaPDFUtils.NovaCustomControls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using Microsoft.WindowsAPICodePack.Taskbar;

namespace ActivationClientLibrary
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IAppData
    {
        #region Internal members

        /// <summary>
        /// Returns the value of the first line starting with code from a signed license file, or an
        /// empty string on any failure: a missing or empty file, a wrong header, bad Base64, a
        /// failed signature check or no matching line. Line one is "SLIC#01" followed by Base64 of
        /// UTF-8 text, and line two is the Base64 signature over that text. For example, a verified
        /// payload line "KLK = ABCD-EFGH" with code "KLK" yields "ABCD-EFGH".
        /// </summary>
        private string GetKey(string oem, string code, string licenseFile)
        {
            string result = string.Empty;
            string[] lines = { };

            try
            {
                // Encoding.Unicode is UTF-16 little-endian, so a file saved in another encoding
                // will not match the expected header.
                lines = File.ReadAllLines(licenseFile, Encoding.Unicode);

                if (lines == null || lines.Count() == 0)
                {
                    return result;
                }

                if (lines[0].StartsWith("SLIC#"))
                {
                    // The first seven characters are the version marker. A shorter first line
                    // throws here and ends in the catch with an empty result.
                    string version = lines[0].Substring(0, 7);
                    if (version.StartsWith("SLIC#01"))
                    {
                        // Strips the marker so that only the Base64 payload is decoded.
                        lines[0] = lines[0].Substring(7);
                        String lic = Encoding.UTF8.GetString(Convert.FromBase64String(lines[0]));
                        UTF8Encoding utff8 = new System.Text.UTF8Encoding();
                        // The decoded text is re-encoded to UTF-8 bytes, and these bytes are what
                        // the signature is checked against.
                        Byte[] clearContent = utff8.GetBytes(lic);
                        // A file with only one line throws here, which the catch turns into an
                        // empty result.
                        byte[] signature = Convert.FromBase64String(lines[1]);

                        Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters pubKeyPar = Ops.Cryptography.DecodeRSAPublicKey();

                        Org.BouncyCastle.Crypto.ISigner signer = Org.BouncyCastle.Security.SignerUtilities.GetSigner("Sha1WithRSAEncryption");
                        // Passing false puts the signer in verification mode using the public key.
                        signer.Init(false, pubKeyPar);
                        signer.BlockUpdate(clearContent, 0, clearContent.Length);
                        bool ver = signer.VerifySignature(signature);

                        // Nothing in the payload is read unless the signature verifies, so a
                        // tampered file returns an empty string.
                        if (ver)
                        {
                            // An empty payload makes the first ReadLine return null, and the
                            // exception from StartsWith then ends in the catch with an empty
                            // result.
                            StringReader reader = new StringReader(lic);
                            string line = reader.ReadLine();
                            //search for a line specific for the Oem if more then one available
                            do
                            {
                                // This is a prefix match, so code "KLK" also matches a line such
                                // as "KLKX=...". The first match wins.
                                if (line.StartsWith(code))
                                {
                                    // When the line has no '=', IndexOf returns -1 and the whole
                                    // line, trimmed, becomes the result.
                                    result = line.Substring(line.IndexOf('=') + 1).Trim();
                                    break;
                                }
                                line = reader.ReadLine();
                            } while (line != null);

                            reader.Close();
                        }
                    }
                }
            }
            catch
            {
                //fail silently 
                return result;
            }

            return result;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Steps back from the second manual-activation page to the first.
        /// </summary>
        private void BackButton4_Click(object sender, RoutedEventArgs e)
        {
            ManualActivationGrid2.Visibility = Visibility.Collapsed;
            ManualActivationGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Picks the purchase link from the edition state. buyNowLink receives Oem, Edition and
        /// Quantity as placeholders {0}, {1} and {2}. For example, Oem "A", Edition "B" and
        /// Quantity 3 fill the link in that order.
        /// </summary>
        private void BuyNowButton_Click(object sender, RoutedEventArgs e)
        {
            ActivationViewModel viewModel = (this.DataContext as ActivationViewModel);
            if (viewModel.IsLiteMagEdition)
            {
                Process.Start(upgradeProURL);
            }
            else if (viewModel.FirstActivation == true)
            {
                Process.Start(string.Format(buyNowLink, viewModel.Oem, viewModel.Edition, viewModel.Quantity));
            }
            else
            {
                Process.Start(buyLink);
            }
        }



        private void SalesSupportHyperlink_Click(object sender, RoutedEventArgs e)
        {
            LaunchEmailClient("mailto:sales@vendor.example");
        }

        /// <summary>
        /// Both help links pass fixed topic numbers to OpenHelp.
        /// </summary>
        private void FeaturesMatrixHyperlink_Click(object sender, RoutedEventArgs e)
        {
            OpenHelp(31);
        }

        private void ActivationHyperlink_Click(object sender, RoutedEventArgs e)
        {
            OpenHelp(52);
        }

        /// <summary>
        /// Advances to the third manual page and sets helpId to the value that page's back path
        /// also uses.
        /// </summary>
        private void ManualNextButton2_Click(object sender, RoutedEventArgs e)
        {
            ManualActivationGrid2.Visibility = Visibility.Collapsed;
            ManualActivationGrid3.Visibility = Visibility.Visible;
            helpId = 1474;
        }

        /// <summary>
        /// Resets the window to the state page. ManualActivationGrid2 and ManualActivationGrid3 are
        /// not collapsed here.
        /// </summary>
        public void ShowFirstPage()
        {
            StateGrid.Visibility = Visibility.Visible;
            OnlineResultGrid.Visibility = Visibility.Collapsed;
            OnlineActivationGrid.Visibility = Visibility.Collapsed;
            TrialGrid.Visibility = Visibility.Collapsed;
            ManualActivationGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Releases the mutex held through singleClient before closing, so the activation client
        /// can be started again.
        /// </summary>
        private void ActivateLaterButton_Click(object sender, RoutedEventArgs e)
        {
            singleClient.releaseMutex();

            this.Close();
        }
        
        /// <summary>
        /// The target of Back depends on how page three was reached. The already-have-file link
        /// jumps straight from the state page, and this flag sends the user back there. Otherwise
        /// Back returns to page two.
        /// </summary>
        private void BackButton5_Click(object sender, RoutedEventArgs e)
        {
            if (alreadyActivationFile)
            {
                alreadyActivationFile = false;
                ManualActivationGrid3.Visibility = Visibility.Collapsed;
                ManualActivationGrid2.Visibility = Visibility.Collapsed;
                StateGrid.Visibility = Visibility.Visible;
                helpId = 1473;
            }
            else
            {
                ManualActivationGrid3.Visibility = Visibility.Collapsed;
                ManualActivationGrid2.Visibility = Visibility.Visible;
                helpId = 1474;
            }
        }

        /// <summary>
        /// Sets the flag that BackButton5_Click reads, then skips the second manual page entirely.
        /// </summary>
        private void AlreadyHaveActivationFileLink_Click(object sender, RoutedEventArgs e)
        {
            alreadyActivationFile = true;

            ManualActivationGrid3.Visibility = Visibility.Visible;
            StateGrid.Visibility = Visibility.Collapsed;
            helpId = 1474;
        }

        /// <summary>
        /// Normalizes the typed key by keeping only letters and digits, upper-casing them and
        /// adding a dash after every fourth kept character. For example, "abcd efgh1" becomes
        /// "ABCD-EFGH-1". Any letter counts, including non-ASCII ones, and an empty key stays
        /// empty.
        /// </summary>
        private void KeyBox_LostFocus(object sender, RoutedEventArgs e)
        {
            ActivationViewModel viewModel = (this.DataContext as ActivationViewModel);
            string content = "";
            int no_of_chars_no_spaces = 0;
            for (int i = 0; i < viewModel.ProductKey.Length; i++)
            {
                if (Char.IsLetter(viewModel.ProductKey[i]) || Char.IsDigit(viewModel.ProductKey[i]))
                {
                    no_of_chars_no_spaces++;
                    // The counter counts only kept characters, so spaces and dashes the user typed
                    // do not shift the grouping.
                    if (no_of_chars_no_spaces % 4 == 0)
                    {
                        content += viewModel.ProductKey[i].ToString().ToUpper() + "-";
                    }
                    else
                    {
                        content += viewModel.ProductKey[i].ToString().ToUpper();
                    }
                }
            }
            // Exactly divisible lengths leave a trailing dash, such as "ABCD-EFGH-" from eight
            // characters, and this removes it.
            if (content.EndsWith("-"))
            {
                content = content.Remove(content.Length - 1);
            }
            viewModel.ProductKey = content;
        }




        private void Button_Click(object sender, RoutedEventArgs e)
        {
            //clicking anywhere on the Button will also open the ContextMenu
            (sender as Button).ContextMenu.IsOpen = true;
        }

        private void ProxyHyperlink_Click(object sender, RoutedEventArgs e)
        {
            ShowProxyData();
        }

        /// <summary>
        /// Loads the stored proxy settings for the current Oem and edits a copy in a modal dialog.
        /// On OK, the new values are persisted through Client and mirrored into
        /// viewModel.ProxyData.
        /// </summary>
        private void ShowProxyData()
        {
            ActivationViewModel viewModel = (this.DataContext as ActivationViewModel);
            viewModel.ProxyData = Client.GetProxySettings(viewModel.Oem);
            ProxySettingsViewModel proxyViewModel;
            // With nothing stored, the dialog opens with defaults, and an empty ProxyData is
            // created so the copy-back after OK has an object to write into.
            if (viewModel.ProxyData == null)
            {
                proxyViewModel = new ProxySettingsViewModel();
                viewModel.ProxyData = new ProxyData();
            }
            else
            {
                proxyViewModel = new ProxySettingsViewModel { UseProxy = viewModel.ProxyData.UseProxy, Server = viewModel.ProxyData.Server, Port = viewModel.ProxyData.Port, RequireAuthentication = viewModel.ProxyData.RequireAuthentication, Username = viewModel.ProxyData.Username, Pass = viewModel.ProxyData.Password };
            }

            ProxySettings proxysettings = new ProxySettings()
            {
                DataContext = proxyViewModel,
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Icon = this.Icon
            };

            // ShowDialog returns a nullable bool. Cancel or closing the window gives false, and
            // the stored settings are left untouched.
            if (proxysettings.ShowDialog() == true)
            {
                // A fresh ProxyData is saved, while the view model's existing instance is updated
                // field by field instead of being replaced.
                Client.SetProxySettings(viewModel.Oem, new ProxyData { UseProxy = proxyViewModel.UseProxy, Server = proxyViewModel.Server, Port = proxyViewModel.Port, RequireAuthentication = proxyViewModel.RequireAuthentication, Username = proxyViewModel.Username, Password = proxyViewModel.Pass });
                viewModel.ProxyData.UseProxy = proxyViewModel.UseProxy;
                viewModel.ProxyData.Server = proxyViewModel.Server;
                viewModel.ProxyData.Port = proxyViewModel.Port;
                viewModel.ProxyData.RequireAuthentication = proxyViewModel.RequireAuthentication;
                viewModel.ProxyData.Username = proxyViewModel.Username;
                viewModel.ProxyData.Password = proxyViewModel.Pass;
            }

        }

        private void UpgradeLicencesLink_Click(object sender, RoutedEventArgs e)
        {
            ActivationViewModel viewModel = (this.DataContext as ActivationViewModel);
            // upgradeLicensesURL takes the current product key as its only placeholder.
            Process.Start(string.Format(upgradeLicensesURL, viewModel.ProductKey));
        }

        private void BuyMoreLicencesLink_Click(object sender, RoutedEventArgs e)
        {
            ActivationViewModel viewModel = (this.DataContext as ActivationViewModel);
            Process.Start(string.Format(buyNowLink, viewModel.Oem, viewModel.Edition, viewModel.Quantity));
        }

        /// <summary>
        /// Appends to registerOnlineLink the Base64 of "key,hardwareId", encoded with
        /// Encoding.Default, the system ANSI code page on .NET Framework.
        /// </summary>
        private void RegisterOnlineLink_Click(object sender, RoutedEventArgs e)
        {
            ActivationViewModel viewModel = (this.DataContext as ActivationViewModel);
            string hardwareId = Ops.UtilOps.GetHardwareId();
            byte[] buffer = Encoding.Default.GetBytes(viewModel.ProductKey + "," + hardwareId);
            string link = registerOnlineLink + Convert.ToBase64String(buffer);
            Process.Start(link);
        }

        private void ViewLicenseAgreementLink_Click(object sender, RoutedEventArgs e)
        {
            ActivationViewModel viewModel = (this.DataContext as ActivationViewModel);
            // The EULA path is built from the common application data folder, a product folder
            // named with the entry assembly's major version, and the Oem folder. The file name is
            // the Oem followed by "Eula.rtf".
            Process.Start(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Prilaria\\novaPDF " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + "\\" + viewModel.Oem + "\\" + viewModel.Oem + "Eula.rtf");
        }

        /// <summary>
        /// Clears both reactivation flags first, so the shared online flow runs as a new activation
        /// with the changed key.
        /// </summary>
        private void ChangeProductKeyButton_Click(object sender, RoutedEventArgs e)
        {
            Reactivation = false;
            ForceReactivation = false; 
            OnlineButton_Click(sender, e);
        }

        /// <summary>
        /// Reactivation needs an existing .act file for this Oem or valid registry registration for
        /// the current key. Without either, the user is sent to key entry on the online activation
        /// page.
        /// </summary>
        private void ReactivateButton_Click(object sender, RoutedEventArgs e)
        {
            ActivationViewModel viewModel = (this.DataContext as ActivationViewModel);

            if (!File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Prilaria\\novaPDF " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + "\\" + viewModel.Oem + "\\" + viewModel.Oem + ".act")
                && !Ops.UtilOps.ValidRegistrationInfoInRegistry(viewModel.ProductKey))
            {
                OnlineActivationGrid.Visibility = Visibility.Visible;
                KeyBox.Focus();
                helpId = 1473;
                StateGrid.Visibility = Visibility.Collapsed;
                ManualActivationGrid.Visibility = Visibility.Collapsed;
                OnlineResultGrid.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Both flags are set before the call so that the later result handlers treat this
                // as a reactivation.
                ForceReactivation = true;
                Reactivation = true;
                TryReactivateAppOnline(false, true);
            }
        }

        /// <summary>
        /// called when clicked
        /// 1) confirms the deactivation
        /// 2) relies on the deactivation project to deactivate the instance
        /// 3) if online deactivation fails the deactivation window is shown
        /// </summary>
        private void DeactivateButton_Click(object sender, RoutedEventArgs e)
        {
            //Create the Deactivation Window
            DeactivationClientLibrary.MainWindow deactivationMainWindow = new DeactivationClientLibrary.MainWindow(this.Icon);
            // When the deactivation window reports that it is not the only instance, the attempt
            // is logged and the window closed without any deactivation.
            if (deactivationMainWindow.SingleInstance)
            {
                MessageBoxWindow confirmedWindow = new MessageBoxWindow(MessageBoxWindow.MessageType.Question, MessageBoxWindow.BoxType.YesNo)
                {
                    MessageCaption = string.Format(_resources["ApplicationTitle"].ToString(), System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major.ToString()),
                    MessageText = _resources["ConfirmDeactivation"].ToString()
                };
                // Any exception from assigning icon, owner or startup position is ignored, so the
                // confirmation dialog still shows.
                try
                {
                    confirmedWindow.Icon = this.Icon;
                    confirmedWindow.Owner = this;
                    confirmedWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                catch
                {
                }

                confirmedWindow.ShowDialog();
                if (confirmedWindow.Result == MessageBoxWindow.ActualResult.Yes)
                {
                    // The deactivation view model must be filled with the Oem, manual URL and
                    // email, and its data loaded, before the window or its data is used below.
                    DeactivationClientLibrary.DeactivationViewModel viewModel = (deactivationMainWindow.DataContext as DeactivationClientLibrary.DeactivationViewModel);
                    viewModel.Oem = (this.DataContext as ActivationViewModel).Oem;
                    viewModel.ManualDeactivationURL = manualDeactivationURL;
                    viewModel.ManualActivationEmail = manualActivationEmail;
                    viewModel.LoadCTMData(viewModel.Oem);
                    // HelpFile is static on the deactivation window, so it is set on the type
                    // rather than on this instance.
                    DeactivationClientLibrary.MainWindow.HelpFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Prilaria\\novaPDF " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + "\\" + viewModel.Oem + "\\" + viewModel.Oem + ".chm";
                    string key = string.Empty;
                    string hardwareId = string.Empty;
                    string folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Prilaria\\novaPDF " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + "\\" + viewModel.Oem + "\\";
                    string licenseFile = folder + viewModel.Oem + ".lic";

                    string activationFile = folder + viewModel.Oem + ".act";
                    try
                    {
                        // The key comes from the license file's "KLK" entry. When it is empty,
                        // there is nothing to deactivate, and the user sees an error and the flow
                        // stops.
                        key = Ops.UtilOps.GetKey(viewModel.Oem, "KLK", Ops.FileType.License);

                        if (key == string.Empty)
                        {
                            Utils.WriteLog(Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "DeactivateButton_Click: Empty key to deactivate)");
                            MessageBoxWindow errorWindow = new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                            {
                                MessageCaption = string.Format(deactivationMainWindow._resources["MainWindowTitle"].ToString(), productName, System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major.ToString()),
                                MessageText = deactivationMainWindow._resources["InvalidLicenceFileErrorMessage"].ToString()

                            };
                            errorWindow.Icon = this.Icon;
                            errorWindow.Owner = this;
                            errorWindow.ShowDialog();
                            deactivationMainWindow.Close();
                            return;
                        }

                        hardwareId = Ops.UtilOps.GetHardwareId();

                        // Without a hardware id, the server cannot be called. Local license state
                        // is cleared exactly as on success, but no result page is shown and no
                        // deactivation message is broadcast.
                        if (hardwareId == string.Empty)
                        {
                            Utils.WriteLog(Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "WARNING", "DeactivateButton_Click: Empty hardware id was generated. Will delete activation and license file and continue as trial");
                            MessageBoxWindow errorWindow = new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                            {
                                MessageCaption = string.Format(deactivationMainWindow._resources["MainWindowTitle"].ToString(), productName, System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major.ToString()),
                                MessageText = deactivationMainWindow._resources["ErrorGeneratingHardwareIDMessage"].ToString()

                            };
                            errorWindow.Icon = this.Icon;
                            errorWindow.Owner = this;
                            errorWindow.ShowDialog();

                            DeleteFile(licenseFile);
                            DeleteFile(activationFile);
                            if (!File.Exists(folder + ACTIVATION_DESC))
                            {
                                // File.Create returns an open stream, which is closed at once so
                                // that IniParser can open the same file.
                                File.Create(folder + ACTIVATION_DESC).Close();
                            }
                            IniParser iniParser = new IniParser(folder + ACTIVATION_DESC, true);
                            iniParser.AddSetting("Activation", "ActError", "0");
                            iniParser.AddSetting("Activation", "ActErrorMsg", "");
                            // Stores the time as whole seconds since 1970-01-01 UTC. For example,
                            // 2,000,000,000 seconds would be written as "2000000000", and the int
                            // cast limits the value to Int32 range.
                            iniParser.AddSetting("Activation", "ActLastErrDate", ((int)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds).ToString());
                            iniParser.SaveSettings();
                            Ops.UtilOps.RemoveZipLicFile(viewModel.Oem);
                            Ops.UtilOps.RemoveActivationDateKey();
                            AddValidationInfo(true);


                            deactivationMainWindow.Close();
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are only logged, so the flow continues below with key or
                        // hardwareId possibly still empty.
                        Utils.WriteLog(Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "DeactivateButton_Click: Exception caught - " + ex.Message);
                    }

                    // && binds tighter than ||, giving two cases where no server call is made. One
                    // is no .act file but valid registry registration for the key. The other is an
                    // .act file whose license has KOV and KRC both "0". Either way only local
                    // state is cleared.
                    if (!File.Exists(activationFile) && Ops.UtilOps.HasRegistrationInfoInRegistry() && Ops.UtilOps.ValidRegistrationInfoInRegistry(key) ||
                        (File.Exists(activationFile) && Ops.UtilOps.GetKey(viewModel.Oem, "KOV", Ops.FileType.License) == "0" && Ops.UtilOps.GetKey(viewModel.Oem, "KRC", Ops.FileType.License) == "0"))
                    {
                        //delete lic/act file just to be sure
                        DeleteFile(licenseFile);
                        DeleteFile(activationFile);

                        if (!File.Exists(folder + ACTIVATION_DESC))
                        {
                            File.Create(folder + ACTIVATION_DESC).Close();
                        }
                        IniParser iniParser = new IniParser(folder + ACTIVATION_DESC, true);
                        iniParser.AddSetting("Activation", "ActError", "0");
                        iniParser.AddSetting("Activation", "ActErrorMsg", "");
                        iniParser.AddSetting("Activation", "ActLastErrDate", ((int)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds).ToString());
                        iniParser.SaveSettings();
                        Ops.UtilOps.RemoveZipLicFile(viewModel.Oem);
                        Ops.UtilOps.RemoveActivationDateKey();
                        ShowResultGrid(0, OperationType.Deactivation);
                        // HWND_BROADCAST sends the notification to all top-level windows, so other
                        // running windows can react to the deactivation.
                        Ops.MessageHelper.SendNotifyMessage(Ops.MessageHelper.HWND_BROADCAST, WM_LICENSE_DEACTIVATED, 0, 0);
                        AddValidationInfo(true);

                        deactivationMainWindow.singleClient.releaseMutex();
                        deactivationMainWindow.Close();
                        return;
                    }

                    // Null means no server reply. Any non-null string, even an empty one, is
                    // treated as success further down.
                    string DeactivationResponse = null;

                    ServiceClient.ActivationWebService.ActivationAPIService webService = new ServiceClient.ActivationWebService.ActivationAPIService();
                    // An explicit WebServiceURL in the view model overrides the proxy class's
                    // default endpoint.
                    if (!string.IsNullOrEmpty((this.DataContext as ActivationViewModel).WebServiceURL)) webService.Url = (this.DataContext as ActivationViewModel).WebServiceURL;

                    ProxyData proxyData = Client.GetProxySettings(viewModel.Oem);
                    string[] env = { "RegistrationSource=ActivationClientDeactivateButton", "SKU=" + Ops.UtilOps.GetSystemDescription(), "Version=" + Ops.UtilOps.GetProductVersion() };
                    // With no stored proxy or the proxy turned off, a single direct attempt is
                    // made and errors are swallowed, leaving the response null.
                    if (proxyData == null || proxyData.UseProxy == false)
                    {
                        webService.Proxy = null;

                        try
                        {
                            DeactivationResponse = webService.DeactivateEx(key, viewModel.Oem, hardwareId, env);
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        // tryDeactivationWithoutProxyFirst is a field, so the order of attempts
                        // chosen on one click carries over to the next click in this window.
                        if (tryDeactivationWithoutProxyFirst == false)
                        {
                            //try with Proxy First
                            SetProxy(webService, proxyData);
                            try
                            {
                                DeactivationResponse = webService.DeactivateEx(key, viewModel.Oem, hardwareId, env);
                            }
                            catch
                            {
                            }

                            // Falls back to a direct connection when the proxied call threw or
                            // returned nothing.
                            if (DeactivationResponse == null)
                            {
                                //try without proxy  
                                webService.Proxy = null;
                                try
                                {
                                    DeactivationResponse = webService.DeactivateEx(key, viewModel.Oem, hardwareId, env);
                                }
                                catch
                                {
                                }
                                // Records whether the direct retry worked, so a later click can
                                // try the direct route first.
                                tryDeactivationWithoutProxyFirst = DeactivationResponse != null;
                            }
                        }
                        else // try without proxy first
                        {
                            //try without proxy  
                            try
                            {
                                DeactivationResponse = webService.DeactivateEx(key, viewModel.Oem, hardwareId, env);
                            }
                            catch
                            {
                            }

                            // Falls back to the configured proxy when the direct call threw or
                            // returned nothing.
                            if (DeactivationResponse == null)
                            {
                                //try with Proxy 
                                SetProxy(webService, proxyData);
                                try
                                {
                                    DeactivationResponse = webService.DeactivateEx(key, viewModel.Oem, hardwareId, env);
                                }
                                catch
                                {
                                }
                                tryDeactivationWithoutProxyFirst = DeactivationResponse == null;
                            }
                        }
                    }

                    try
                    {
                        if (DeactivationResponse != null)
                        {
                            // Files and registry state are cleared only when both inputs were
                            // obtained, since the exception path above can leave them empty. The
                            // success result and broadcast still happen either way.
                            if (key != string.Empty && hardwareId != string.Empty)
                            {
                                DeleteFile(licenseFile);
                                DeleteFile(activationFile);
                                if (!File.Exists(folder + ACTIVATION_DESC))
                                {
                                    File.Create(folder + ACTIVATION_DESC).Close();
                                }
                                IniParser iniParser = new IniParser(folder + ACTIVATION_DESC, true);
                                iniParser.AddSetting("Activation", "ActError", "0");
                                iniParser.AddSetting("Activation", "ActErrorMsg", "");
                                iniParser.AddSetting("Activation", "ActLastErrDate", ((int)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds).ToString());
                                iniParser.SaveSettings();
                                Ops.UtilOps.RemoveZipLicFile(viewModel.Oem);
                                Ops.UtilOps.RemoveActivationDateKey();
                            }

                            ShowResultGrid(0, OperationType.Deactivation);
                            Ops.MessageHelper.SendNotifyMessage(Ops.MessageHelper.HWND_BROADCAST, WM_LICENSE_DEACTIVATED, 0, 0);
                            AddValidationInfo(true);


                            deactivationMainWindow.singleClient.releaseMutex();
                            deactivationMainWindow.Close();
                            return;
                        }
                    }
                    catch
                    {
                    }

                    // When online deactivation fails, the manual deactivation window is shown
                    // modally. Its Help command is bound first, and it reuses this window's
                    // Client.
                    if (DeactivationResponse == null)
                    {
                        Utils.WriteLog(Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "DeactivateButton_Click: Error trying to deactivate online ");
                        CommandManager.RegisterClassCommandBinding(typeof(MainWindow), new CommandBinding(ApplicationCommands.Help, ((x, y) => { DeactivationClientLibrary.MainWindow.OpenHelp(); })));
                        deactivationMainWindow.wafClient = Client;

                        bool? dialogResult = deactivationMainWindow.ShowDialog();

                        try
                        {
                            // Setting the taskbar application id happens after the dialog has
                            // closed, and any failure is ignored.
                            TaskbarManager.Instance.SetApplicationIdForSpecificWindow(new System.Windows.Interop.WindowInteropHelper(deactivationMainWindow).Handle, viewModel.Oem);
                        }
                        catch
                        {
                        }


                        // A true result from the manual window reports success and resets the
                        // activation error settings. The license and activation files are not
                        // deleted in this branch.
                        if (dialogResult == true)
                        {
                            {
                                ShowResultGrid(0, OperationType.Deactivation);
                                Ops.MessageHelper.SendNotifyMessage(Ops.MessageHelper.HWND_BROADCAST, WM_LICENSE_DEACTIVATED, 0, 0);
                                AddValidationInfo(true);
                                if (!File.Exists(folder + ACTIVATION_DESC))
                                {
                                    File.Create(folder + ACTIVATION_DESC).Close();
                                }
                                IniParser iniParser = new IniParser(folder + ACTIVATION_DESC, true);
                                iniParser.AddSetting("Activation", "ActError", "0");
                                iniParser.AddSetting("Activation", "ActErrorMsg", "");
                                iniParser.AddSetting("Activation", "ActLastErrDate", ((int)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds).ToString());
                                iniParser.SaveSettings();
                            }
                        }
                    }

                }
                else
                {
                    // When the user declines, the deactivation window's mutex is released and the
                    // window closed, with nothing changed.
                    deactivationMainWindow.singleClient.releaseMutex();
                    deactivationMainWindow.Close();
                }
            }
            else
            {
                Utils.WriteLog(Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "DeactivateButton_Click: Could not start deactivation, there is already an existing instance of this application");
                deactivationMainWindow.Close();
            }
        }

        /// <summary>
        /// Marks every key press as handled, so later key handlers on this text box never see
        /// keystrokes.
        /// </summary>
        private void LicenseInfoTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }
        
        /// <summary>
        /// Opens the link's NavigateUri through the shell. Hyperlink_Click below does the same for
        /// other links.
        /// </summary>
        private void MoreInformationLink_Click(object sender, RoutedEventArgs e)
        {
            Process.Start((sender as Hyperlink).NavigateUri.ToString());
        }

        private void RestartApplicationsButton_Click(object sender, RoutedEventArgs e)
        {
            // After a reactivation, the flag is reset without broadcasting WM_LICENSE_CHANGED.
            if (Reactivation == false)
            {
                //if is just an activation and not a license change restart the apps
                Ops.MessageHelper.SendNotifyMessage(Ops.MessageHelper.HWND_BROADCAST, WM_LICENSE_CHANGED, 0, 0);
            }
            else
            {
                Reactivation = false;
            }

            singleClient.releaseMutex();

            this.Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Clears the reactivation flag and releases the mutex so the next run starts fresh.
            if (Reactivation == true)
                Reactivation = false;
            singleClient.releaseMutex();
            this.Close();
        }

        private void ActivateOfflineButton_Click(object sender, RoutedEventArgs e)
        {
            ActivationViewModel viewModel = (this.DataContext as ActivationViewModel);

            // Only the existence of the chosen license file is checked here; its content is not
            // validated before moving to page two.
            if (File.Exists(viewModel.LicenseFilePath))
            {
                ManualActivationGrid.Visibility = Visibility.Collapsed;
                ManualActivationGrid2.Visibility = Visibility.Visible;
            }
            else
            {
                MessageBoxWindow errorWindow = new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                {
                    MessageCaption = string.Format(_resources["ApplicationTitle"].ToString(), System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major.ToString()),
                    MessageText = _resources["InvalidLicFileErrorMessage"].ToString()

                };
                try
                {
                    errorWindow.Icon = this.Icon;
                    errorWindow.Owner = this;
                    errorWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                catch
                {
                }
                errorWindow.ShowDialog();
            }

        }

        /// <summary>
        /// Each text change that names an existing file re-reads the "KLK" entry from it into
        /// ProductKey. Read errors are ignored, leaving the previous key in place.
        /// </summary>
        private void LicenseFileTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            //new License code get the product key from it
            if (File.Exists((this.DataContext as ActivationViewModel).LicenseFilePath))
            {
                try
                {
                    (this.DataContext as ActivationViewModel).ProductKey = Ops.UtilOps.GetKeyFromCustomPath("KLK", ((this.DataContext as ActivationViewModel).LicenseFilePath));
                }
                catch
                {

                }
            }

        }
        private void UninstallButton_Click(object sender, RoutedEventArgs e)
        {
            //needed because a bug in MS in 64bit when you do File.Exists/Process.Start on %windir%\system32\control.exe from 32 bit process (like this) you get access denied from WOW64
            string pathToControlExe = Path.Combine(Environment.SystemDirectory, "control.exe");
            // Opens the Programs and Features control panel page by name through control.exe.
            Process.Start(pathToControlExe, "/name Microsoft.ProgramsAndFeatures");
        }

        #endregion Event Handlers

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Process.Start((sender as Hyperlink).NavigateUri.ToString());
        }
    }
}
