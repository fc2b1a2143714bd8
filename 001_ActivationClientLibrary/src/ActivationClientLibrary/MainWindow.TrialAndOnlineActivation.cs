/*
 * Drives the trial, online and manual activation views of the activation window and performs
 * online activation against the activation web service. The button handlers switch which grid is
 * visible and fill the view model (the DataContext, an ActivationViewModel) from a signed
 * activation file through ReadActivationFile, or from registry data when that file is absent.
 * ActivateButton_Click checks the product key and quantity, calls the service directly or through
 * a configured proxy, and hands a non-null response to ActivateApp. TryReactivateAppOnline runs
 * that same path without user input and reports failures through dialogs or the Windows event log.
 * Trial helpers copy a license file into place, and two small helpers write encrypted validation
 * data to the registry and check a secret key derived from the product key. Mode flags such as
 * SilentRun, ForceSilent, ForceReactivation and OnlineAutoActivation, held by the class, decide
 * which prompts appear.
 */
using System;
using System.IO;
using System.Net;
using System.Web;
using System.Linq;
using System.Windows;
using System.Text.RegularExpressions;

using CryptUtil;

namespace ActivationClientLibrary
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, Telemetry.IAppData
    {
        /// <summary>
        /// Stores an encrypted record of the activation attempt as the AdditionalInfo value under
        /// the product's versioned Install key in HKEY_LOCAL_MACHINE. With setEmpty true the plain
        /// text is empty, but it still passes through EncryptString, so the stored value is always
        /// the encrypted form. Otherwise the record is 'T|hardwareId|productKey|quantity', where T
        /// is the current UTC time as a Windows file time (100-nanosecond ticks since 1601) and
        /// quantity is the view model's Quantity.
        /// </summary>
        private void AddValidationInfo(bool setEmpty)
        {
            var dataModel = DataContext as ActivationViewModel;
            string validationInfo = setEmpty ? string.Empty :
                DateTime.UtcNow.ToFileTimeUtc() + "|" + Ops.UtilOps.GetHardwareId() + "|" + dataModel.ProductKey + "|" + dataModel.Quantity;
            validationInfo = CryptUtil.NovaCryptUtil.EncryptString(validationInfo, "ADDITIONAL_INFO_PASSWORD_PLACEHOLDER");
            try
            {
                // The key path includes the entry assembly's major version, so each major version
                // keeps its own registry data. OpenSubKey with writable true needs write access to
                // HKLM; a missing key returns null and nothing is written, and any exception, such
                // as lacking rights, is swallowed so the caller carries on.
                var keyPath = "SOFTWARE\\Prilaria\\novaPDF " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major + "\\Install";
                var rkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyPath, true);
                if (rkey != null)
                    rkey.SetValue("AdditionalInfo", validationInfo);
            }
            catch { }
        }

        /// <summary>
        /// Checks the secret key entered by the user against one derived from the product key. The
        /// product key is encrypted with EncryptECBWithSalt, the first 32 bytes of the result are
        /// hashed with Sha256Hash, and the first 16 characters of that hash string must equal the
        /// secret key with every hyphen removed; for example an entry of 'ABCD-EF01-2345-6789' is
        /// compared as 'ABCDEF0123456789'. The comparison is ordinal and case-sensitive, and an
        /// encryption result shorter than 32 bytes makes the copy loop throw
        /// IndexOutOfRangeException.
        /// </summary>
        private bool ValidSecretKey()
        {
            ActivationViewModel data = this.DataContext as ActivationViewModel;
            var encryptedvalue = NovaCryptUtil.EncryptECBWithSalt(data.ProductKey, Convert.ToBase64String(System.Text.Encoding.Default.GetBytes("SECRET_KEY_PASSWORD_PLACEHOLDER")), "SALT_PLACEHOLDER");
            byte[] tempvalue = new byte[32];
            for (int i = 0; i < 32; i++)
                tempvalue[i] = encryptedvalue[i];

            string data2 = Ops.Cryptography.Sha256Hash(tempvalue);
            data2 = data2.Substring(0, 16);

            return data.SecretKey.Replace("-", "").Equals(data2);
        }

        /// <summary>
        /// Opens the trial view. When the IsLiteMagEdition flag is set, or when the trial has
        /// expired, it opens the purchase link instead.
        /// </summary>
        public void TrialButton_Click(object sender, RoutedEventArgs e)
        {
            var data = DataContext as ActivationViewModel;
            if (data.IsLiteMagEdition)
            {
                System.Diagnostics.Process.Start(buyLink);
                return;
            }

            // While the trial is still running, hides the state view, shows the trial view and
            // preselects the edition option from the license file's KEN value.
            if (!data.Expired)
            {
                StateGrid.Visibility = Visibility.Hidden;
                TrialGrid.Visibility = Visibility.Visible;

                helpId = 1472;

                var useAdvancedActivation = Ops.UtilOps.GetKey(data.Oem, "KEN", Ops.FileType.License);
                // Only the exact strings 'Standard' and 'Lite' select those editions; any other
                // value, including an empty or missing one, falls through to the Pro option.
                switch (useAdvancedActivation)
                {
                    case "Standard":
                        data.IsStdChecked = true;
                        break;
                    case "Lite":
                        data.IsLiteChecked = true;
                        break;
                    default:
                        data.IsProChecked = true;
                        break;
                }                
            }
            else
                System.Diagnostics.Process.Start(buyLink);
        }

        /// <summary>
        /// Shows the online activation view. ReadActivationFile runs first, so the key and
        /// registration fields are already filled from the signed activation file, or from registry
        /// data when no file exists, before the key box takes focus.
        /// </summary>
        private void OnlineButton_Click(object sender, RoutedEventArgs e)
        {
            ReadActivationFile();

            OnlineActivationGrid.Visibility = Visibility.Visible;
            KeyBox.Focus();
            helpId = 1473;

            // The other views are hidden after the online grid is shown, so only this grid stays
            // visible whichever view the user came from.
            StateGrid.Visibility = Visibility.Hidden;
            ManualActivationGrid.Visibility = Visibility.Hidden;
            OnlineResultGrid.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Switches from the online view to the manual activation view and refreshes the fields
        /// from the activation file. Only the online and manual grids are toggled here.
        /// </summary>
        public void ManualButton_Click(object sender, RoutedEventArgs e)
        {
            OnlineActivationGrid.Visibility = Visibility.Hidden;
            ManualActivationGrid.Visibility = Visibility.Visible;
            helpId = 1474;
            ReadActivationFile();
        }

        /// <summary>
        /// Launches Startup.exe from the driver folder, but only when both CalledBySetup and
        /// StartGUI are true. The folder comes from the DriverPath value of the product's versioned
        /// HKLM key. Nothing is started when the key is missing, when the value is empty, or when
        /// the value is missing: GetValue then returns null, ToString throws, and the empty catch
        /// leaves directory null.
        /// </summary>
        private void CallStartup()
        {
            if (CalledBySetup == true)
            {
                if (StartGUI == true)
                {
                    var data = DataContext as ActivationViewModel;
                    string keyPath = "SOFTWARE\\Prilaria\\novaPDF " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major;
                    Microsoft.Win32.RegistryKey rkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyPath);
                    if (rkey != null)
                    {
                        string directory = null;
                        try
                        {
                            directory = rkey.GetValue("DriverPath").ToString();
                        }
                        catch { }
                        rkey.Close();
                        if (string.IsNullOrEmpty(directory) == false)
                        {
                            // The OEM name is passed as '/oem=<Oem>'. UseShellExecute false starts
                            // the executable directly, with the driver folder as its working
                            // directory.
                            var processInfo = new System.Diagnostics.ProcessStartInfo
                            {
                                FileName = directory + "\\Startup.exe",
                                WorkingDirectory = directory,
                                Arguments = "/oem=" + data.Oem,
                                UseShellExecute = false,
                            };

                            System.Diagnostics.Process.Start(processInfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Makes a trial license the active one. The file named fileName in the per-version,
        /// per-OEM folder under CommonApplicationData is copied over '&lt;Oem&gt;.lic' in the same
        /// folder, replacing any existing license. UpdateZipLicFile and TryAddTrialData then run
        /// for the same OEM, and only after a successful copy, because a copy failure jumps
        /// straight to the catch block. Failures are logged and, unless ForceSilent is set,
        /// reported in a modal dialog.
        /// </summary>
        private void CopyTrial(String fileName)
        {
            try
            {
                // Example: for OEM 'X' and major version 10 the folder ends in '10\X\', and the
                // target file is 'X.lic' there.
                var activationFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Prilaria\novaPDF " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major + "\\" + (DataContext as ActivationViewModel).Oem + "\\";
                string destination = activationFilePath + (DataContext as ActivationViewModel).Oem + ".lic";
                string source = activationFilePath + fileName;
                File.Copy(source, destination, true);
                Ops.UtilOps.UpdateZipLicFile((DataContext as ActivationViewModel).Oem);
                Client.TryAddTrialData((DataContext as ActivationViewModel).Oem);
            }
            catch (Exception ex)
            {
                // The source file name and line come from StackFrame(true), which reads them from
                // debug symbols; without symbols they come back as null and 0.
                ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                    new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "CopyTrial: Could not copy trial file - " + ex.Message);
                if (!ForceSilent)
                {
                    // The dialog's icon, owner and centring are set in their own try block. If one
                    // of them fails, for example because WPF refuses an owner window that has
                    // never been shown, the message still appears.
                    NovaPDFUtils.NovaCustomControls.MessageBoxWindow msgBox = new NovaPDFUtils.NovaCustomControls.MessageBoxWindow(NovaPDFUtils.NovaCustomControls.MessageBoxWindow.MessageType.Info, NovaPDFUtils.NovaCustomControls.MessageBoxWindow.BoxType.Ok);
                    msgBox.MessageCaption = string.Format(_resources["ApplicationTitle"].ToString(), System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major);
                    msgBox.MessageText = _resources["CopyErrorMessage"].ToString();
                    try
                    {
                        msgBox.Icon = this.Icon;
                        msgBox.Owner = this;
                        msgBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    }
                    catch { }

                    msgBox.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Installs the lite trial license only when no '&lt;Oem&gt;.lic' exists yet, so an
        /// existing license is never replaced. Here activationFilePath already ends with the OEM
        /// name, so for OEM 'X' the target is 'X\X.lic' and the source is 'X\XLgh.lic'. After the
        /// copy the same follow-up as in CopyTrial runs. A failure shows the copy error dialog
        /// unless ForceSilent is set, and no client log entry is written.
        /// </summary>
        public void TryCopyLiteTrial()
        {
            try
            {
                var activationFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Prilaria\novaPDF " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major + "\\" + (DataContext as ActivationViewModel).Oem + "\\" + (DataContext as ActivationViewModel).Oem;
                var actKeyFile = activationFilePath + ".lic";

                //if the license file is not there we try to copy the lite trial license
                if (!File.Exists(actKeyFile))
                {
                    string src = activationFilePath + "Lgh.lic";
                    File.Copy(src, actKeyFile, true);

                    Ops.UtilOps.UpdateZipLicFile((DataContext as ActivationViewModel).Oem);
                    Client.TryAddTrialData((DataContext as ActivationViewModel).Oem);
                }
            }
            catch (Exception)
            {
                if (!ForceSilent)
                {
                    NovaPDFUtils.NovaCustomControls.MessageBoxWindow msgBox = new NovaPDFUtils.NovaCustomControls.MessageBoxWindow(NovaPDFUtils.NovaCustomControls.MessageBoxWindow.MessageType.Info, NovaPDFUtils.NovaCustomControls.MessageBoxWindow.BoxType.Ok);
                    msgBox.MessageCaption = string.Format(_resources["ApplicationTitle"].ToString(), System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major);
                    msgBox.MessageText = _resources["CopyErrorMessage"].ToString();

                    try
                    {
                        msgBox.Icon = this.Icon;
                        msgBox.Owner = this;
                        msgBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    }
                    catch { }

                    msgBox.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Returns to the state view from any sub-view. Every sub-grid is hidden, the state grid is
        /// shown, and CheckState(true) refreshes the displayed activation state before the help id
        /// is set for this view.
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            TrialGrid.Visibility = Visibility.Hidden;
            OnlineActivationGrid.Visibility = Visibility.Hidden;
            ManualActivationGrid.Visibility = Visibility.Hidden;
            OnlineResultGrid.Visibility = Visibility.Hidden;
            OnlineResultGrid.Visibility = Visibility.Hidden;
            StateGrid.Visibility = Visibility.Visible;
            CheckState(true);
            helpId = 52;
        }

        /// <summary>
        /// Fills the view model from the signed activation file '&lt;Oem&gt;.act' in the
        /// per-version, per-OEM folder; when that file is missing it loads registration data
        /// through ReadRegistrationInfo and returns false. It also returns false for an empty file
        /// and for any exception while reading or parsing, such as bad Base64, a missing second
        /// line or a non-numeric Quantity. Otherwise it returns true, even when the SLIC prefix or
        /// the signature check fails; in those cases the fields are left unchanged.
        /// </summary>
        private bool ReadActivationFile()
        {
            var data = DataContext as ActivationViewModel;
            string activationFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Prilaria\novaPDF " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major + @"\" + data.Oem + @"\";
            var activationFile = activationFilesPath + data.Oem + ".act";

            if (!File.Exists(activationFile))
            {
                ReadRegistrationInfo();
                return false;
            }

            // LicenseFilePath is updated only when '<Oem>.lic' exists; otherwise it keeps its
            // earlier value, which ActivateButton_Click later reads keys from.
            if (File.Exists(activationFilesPath + data.Oem + ".lic"))
                data.LicenseFilePath = activationFilesPath + data.Oem + ".lic";

            string[] lines = null;
            try
            {
                lines = File.ReadAllLines(activationFile, System.Text.Encoding.Unicode);
                if (lines != null && lines.Count() > 0)
                {
                    if (lines[0].StartsWith("SLIC#") == true)
                    {
                        if (lines[0].StartsWith("SLIC#01") == true)
                        {
                            // Dropping the 7 characters of 'SLIC#01' leaves only the Base64
                            // payload. The decoded text is turned back into UTF-8 bytes because
                            // those bytes are what the signature covers.
                            lines[0] = lines[0].Substring(7);
                            string registrationInfo = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(lines[0]));
                            var encoder = new System.Text.UTF8Encoding();
                            byte[] textBytes = encoder.GetBytes(registrationInfo);
                            var signatureBytes = Convert.FromBase64String(lines[1]);
                            // The signature is checked with BouncyCastle's SHA1withRSA signer
                            // against the public key from DecodeRSAPublicKey. Only verified text
                            // is parsed, so an altered file leaves the view model untouched.
                            var rsaPublicKey = Ops.Cryptography.DecodeRSAPublicKey();

                            var verifier = Org.BouncyCastle.Security.SignerUtilities.GetSigner("Sha1WithRSAEncryption");
                            verifier.Init(false, rsaPublicKey);
                            verifier.BlockUpdate(textBytes, 0, textBytes.Length);
                            var verified = verifier.VerifySignature(signatureBytes);

                            if (verified)
                            {
                                // Each line has the form 'Name=value', and the value is everything
                                // after the first '=' with surrounding spaces trimmed; for example
                                // 'Quantity = 5' gives 5. A line without '=' makes IndexOf return
                                // -1, so Substring(0) keeps the whole line. Fields match by
                                // prefix, and a later line overwrites an earlier one, so
                                // RegistrationName and RegistrationFirstName both set FirstName
                                // and whichever comes last wins.
                                StringReader reader = new StringReader(registrationInfo);
                                string sstring = reader.ReadLine();

                                while (sstring != null)
                                {
                                    if (sstring.StartsWith("StickerCode") == true)
                                    {
                                        // The product key is taken from the file only in the
                                        // SilentRun, ForceReactivation or OnlineAutoActivation
                                        // modes, or interactively when an activation exists and
                                        // LicenseType is outside 1 to 3; otherwise the key already
                                        // in the view model is kept.
                                        if (SilentRun == true || ForceReactivation == true || OnlineAutoActivation == true ||
                                           (SilentRun == false && data.HasActivation == true && (data.LicenseType < 1 || data.LicenseType > 3)))
                                            data.ProductKey = sstring.Substring(sstring.IndexOf('=') + 1).Trim();
                                    }
                                    else if (sstring.StartsWith("Quantity") == true)
                                        data.Quantity = Convert.ToInt32(sstring.Substring(sstring.IndexOf('=') + 1).Trim());
                                    else if (sstring.StartsWith("RegistrationComment") == true)
                                        data.Comments = sstring.Substring(sstring.IndexOf('=') + 1).Trim();
                                    else if (sstring.StartsWith("RegistrationName") == true)
                                    {
                                        // A non-empty name switches the registration name box to a
                                        // black foreground.
                                        data.FirstName = sstring.Substring(sstring.IndexOf('=') + 1).Trim();
                                        if (!string.IsNullOrEmpty(data.FirstName))
                                            RegNameBox.Foreground = System.Windows.Media.Brushes.Black;
                                    }
                                    else if (sstring.StartsWith("RegistrationFirstName"))
                                        data.FirstName = sstring.Substring(sstring.IndexOf('=') + 1).Trim();
                                    else if (sstring.StartsWith("RegistrationLastName"))
                                        data.LastName = sstring.Substring(sstring.IndexOf('=') + 1).Trim();
                                    else if (sstring.StartsWith("RegistrationCompanyName"))
                                        data.Company = sstring.Substring(sstring.IndexOf('=') + 1).Trim();
                                    else if (sstring.StartsWith("RegistrationEmail"))
                                        data.Email = sstring.Substring(sstring.IndexOf('=') + 1).Trim();

                                    sstring = reader.ReadLine();
                                }

                                reader.Close();
                            }
                        }
                        else
                            ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                            new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "ReadActivationFile: Lice file is invalid, it does not start with SLIC#01");
                    }
                    else
                        ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                            new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "ReadActivationFile: Lice file is invalid, it does not start with SLIC#");
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                    new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "ReadActivationFile: Error reading activation file - " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Repeats online activation without user input when stored registration data is available:
        /// either ReadActivationFile succeeds, or the registry holds registration info that
        /// ValidRegistrationInfoInRegistry accepts against the license file's KLK key.
        /// ActivateButton_Click is called directly with null arguments. Exceptions it throws are
        /// handled below; outcomes it handles itself, such as a null service response, never reach
        /// this method.
        /// </summary>
        public void TryReactivateAppOnline(bool handleExceptions, bool writeToWindowsEventLog)
        {
            if ((ReadActivationFile() == true) ||
                ((Ops.UtilOps.HasRegistrationInfoInRegistry() == true) && (Ops.UtilOps.ValidRegistrationInfoInRegistry(Ops.UtilOps.GetKey((DataContext as ActivationViewModel).Oem, "KLK", Ops.FileType.License)) == true)))
            {
                try
                {
                    ActivateButton_Click(this, null);
                }
                catch (Exception ex)
                {
                    ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                        new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "TryActivateAppOnline: Error in activate button click event handler : " + ex.Message);

                    // Under ForceReactivation the reactivation start date decides the outcome.
                    // With no date recorded (DateTime.MinValue) the user is offered manual
                    // reactivation unless ForceSilent is set; with a date already recorded, only
                    // ToBeClosed is set.
                    if (ForceReactivation == true)
                    {
                        var reactStartDate = Client.GetReactivationStartDate((DataContext as ActivationViewModel).Oem);

                        if (reactStartDate == DateTime.MinValue)
                        {
                            if (!ForceSilent)
                            {
                                NovaPDFUtils.NovaCustomControls.MessageBoxWindow msgBox = new NovaPDFUtils.NovaCustomControls.MessageBoxWindow(NovaPDFUtils.NovaCustomControls.MessageBoxWindow.MessageType.Info, NovaPDFUtils.NovaCustomControls.MessageBoxWindow.BoxType.YesNo);
                                msgBox.MessageCaption = string.Format(_resources["ApplicationTitle"].ToString(), System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major);
                                msgBox.MessageText = _resources["TryManualReactivation"].ToString();
                                try
                                {
                                    msgBox.Icon = this.Icon;
                                    msgBox.Owner = this;
                                    msgBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                }
                                catch { }

                                msgBox.ShowDialog();

                                // Answering No shows this window with the manual activation grid,
                                // and any other answer sets ToBeClosed. Under ForceSilent neither
                                // happens.
                                if (msgBox.Result == NovaPDFUtils.NovaCustomControls.MessageBoxWindow.ActualResult.No)
                                {
                                    this.Show();
                                    ManualActivationGrid.Visibility = Visibility.Visible;
                                }
                                else
                                    ToBeClosed = true;
                            }
                        }
                        else
                            ToBeClosed = true;
                    }
                    else
                    {
                        //Write the connection problem to the Windows event log
                        if (writeToWindowsEventLog == true)
                        {
                            // Without ForceReactivation, the failure reaches the Windows event log
                            // only when writeToWindowsEventLog is true; otherwise the client log
                            // entry above is its only record.
                            var eventLogName = "novaPDF " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major + " Reactivation";
                            var appEventSourceName = "novaPDF " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major + " Activation";
                            var evLog = new System.Diagnostics.EventLog(eventLogName);

                            try
                            {
                                // Registering an event source needs administrative rights. An
                                // exception here is ignored, and the write below is still
                                // attempted with the application source name.
                                if (System.Diagnostics.EventLog.SourceExists(eventLogName) == false)
                                    System.Diagnostics.EventLog.CreateEventSource(appEventSourceName, eventLogName);
                            }
                            catch { }

                            evLog.Source = appEventSourceName;
                            evLog.Log = "";

                            var eventId = 234;
                            evLog.WriteEntry(_resources["ConnectionProblemMessage"].ToString(), System.Diagnostics.EventLogEntryType.Error, eventId);
                            evLog.Close();

                            ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                                new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "TryActivateAppOnline: Error was written in Windows event log: " + ex.Message);

                            // After the event log entry, the same connection problem text is shown
                            // in a dialog, but only when ForceSilent is off and ShowError is true.
                            if (!ForceSilent && ShowError == true)
                            {
                                NovaPDFUtils.NovaCustomControls.MessageBoxWindow msgBox = new NovaPDFUtils.NovaCustomControls.MessageBoxWindow(NovaPDFUtils.NovaCustomControls.MessageBoxWindow.MessageType.Info, NovaPDFUtils.NovaCustomControls.MessageBoxWindow.BoxType.Ok);
                                msgBox.MessageCaption = string.Format(_resources["ApplicationTitle"].ToString(), System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major);
                                msgBox.MessageText = _resources["ConnectionProblemMessage"].ToString();
                                try
                                {
                                    msgBox.Icon = this.Icon;
                                    msgBox.Owner = this;
                                    msgBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                }
                                catch { }

                                msgBox.ShowDialog();
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Performs online activation for the key and quantity in the view model. In interactive
        /// mode (SilentRun, KeyBasedOnlineActivation and OnlineAutoActivation all false) the key is
        /// first read from the license file at LicenseFilePath. Then the key format and a positive
        /// quantity are checked, each failure being logged and shown unless silenced. Finally the
        /// service is called, and a non-null response is passed to ActivateApp.
        /// </summary>
        public void ActivateButton_Click(object sender, RoutedEventArgs e)
        {
            var dataModel = DataContext as ActivationViewModel;
            if (SilentRun == false && dataModel.KeyBasedOnlineActivation == false && OnlineAutoActivation == false)
            {
                try
                {
                    // A failure to read KLK is ignored and leaves the earlier ProductKey in place.
                    dataModel.ProductKey = Ops.UtilOps.GetKeyFromCustomPath("KLK", dataModel.LicenseFilePath);
                }
                catch { }

                //Check if Key, Trial are empty
                if (string.IsNullOrEmpty(dataModel.ProductKey) ||
                    Ops.UtilOps.GetKeyFromCustomPath("KTR", dataModel.LicenseFilePath) != "0" ||
                    Ops.UtilOps.GetKeyFromCustomPath("KOV", dataModel.LicenseFilePath) != "1")
                {
                    // Reached when the license file gives no key, its KTR value is not '0' or its
                    // KOV value is not '1'. Activation stops here with the KeyLicError dialog,
                    // which is shown even under ForceSilent.
                    NovaPDFUtils.NovaCustomControls.MessageBoxWindow msgBox = new NovaPDFUtils.NovaCustomControls.MessageBoxWindow(NovaPDFUtils.NovaCustomControls.MessageBoxWindow.MessageType.Info, NovaPDFUtils.NovaCustomControls.MessageBoxWindow.BoxType.Ok);
                    msgBox.MessageCaption = string.Format(_resources["ApplicationTitle"].ToString(), System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major);
                    msgBox.MessageText = _resources["KeyLicError"].ToString();
                    try
                    {
                        msgBox.Icon = this.Icon;
                        msgBox.Owner = this;
                        msgBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    }
                    catch { }

                    msgBox.ShowDialog();
                    return;
                }
            }

            // Forced reactivation always uses the key from the OEM's license file, overriding any
            // key entered or read above.
            if (ForceReactivation == true)
            {
                dataModel.ProductKey = Ops.UtilOps.GetKey(dataModel.Oem, "KLK", Ops.FileType.License);
            }

            //Check the key format
            if (!Regex.IsMatch(dataModel.ProductKey, "(([0-9]|[A-F]){4}-){7}([0-9]|[A-F]){4}"))
            {
                // The pattern needs eight groups of four digits or uppercase letters A to F joined
                // by hyphens, such as '0123-4567-89AB-CDEF-0123-4567-89AB-CDEF'. Lowercase hex
                // fails, and because the pattern has no anchors, a longer string that contains
                // such a sequence passes.
                ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                    new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "ActivateButton_Click: Key is invalid");
                // The format dialog is suppressed in silent runs as well as under ForceSilent.
                if (!SilentRun && !ForceSilent)
                {
                    NovaPDFUtils.NovaCustomControls.MessageBoxWindow msgBox = new NovaPDFUtils.NovaCustomControls.MessageBoxWindow(NovaPDFUtils.NovaCustomControls.MessageBoxWindow.MessageType.Info, NovaPDFUtils.NovaCustomControls.MessageBoxWindow.BoxType.Ok);
                    msgBox.MessageCaption = string.Format(_resources["ApplicationTitle"].ToString(), System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major);
                    msgBox.MessageText = _resources["ProductKeyErrorMessage"].ToString() + " 0123-4567-89AB-CDEF-0123-4567-89AB-CDEF. " + _resources["ProductKeyErrorMessage2"].ToString();
                    msgBox.LinkVisibility = false;
                    msgBox.MessageTitleVisibility = true;
                    msgBox.MessageTitle = _resources["WrongKeyFormat"].ToString();
                    try
                    {
                        msgBox.Icon = this.Icon;
                        msgBox.Owner = this;
                        msgBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    }
                    catch { }

                    msgBox.ShowDialog();
                }
            }
            else
            {
                // Zero or negative quantities are rejected before any network call.
                if (dataModel.Quantity <= 0)
                {
                    ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                                  new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "ActivateButton_Click: Quantity is invalid, it should be a positive number");
                    if (!ForceSilent)
                    {
                        NovaPDFUtils.NovaCustomControls.MessageBoxWindow msgBox = new NovaPDFUtils.NovaCustomControls.MessageBoxWindow(NovaPDFUtils.NovaCustomControls.MessageBoxWindow.MessageType.Info, NovaPDFUtils.NovaCustomControls.MessageBoxWindow.BoxType.Ok);
                        msgBox.MessageCaption = string.Format(_resources["ApplicationTitle"].ToString(), System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major);
                        msgBox.MessageText = _resources["QuantityErrorMessage"].ToString();

                        try
                        {
                            msgBox.Icon = this.Icon;
                            msgBox.Owner = this;
                            msgBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        }
                        catch { }

                        msgBox.ShowDialog();
                    }
                }
                else
                {
                    // Hardware id, system description and product version are gathered once and
                    // reused for every attempt below, so a retry sends the same data.
                    string hardwareId = Ops.UtilOps.GetHardwareId();
                    string systemDescription = Ops.UtilOps.GetSystemDescription();
                    string productVersion = Ops.UtilOps.GetProductVersion();
                    string response = null;

                    // shownMessage is cleared before the service calls, and the generic
                    // null-response dialog at the end appears only if it is still false
                    // afterwards.
                    shownMessage = false;

                    //Save the activation timestamp in the registry
                    Ops.UtilOps.AddRegistryInfo("Activation", CryptUtil.NovaCryptUtil.EncryptString(DateTime.Now.ToFileTimeUtc().ToString(), NovaCryptUtil.ENCRYPTION_PASSWORD));

                    // The service client is created once and kept in the client field, so its URL
                    // and proxy carry over between calls. A non-empty WebServiceURL replaces the
                    // default endpoint.
                    if (client == null)
                        client = new ServiceClient.ActivationWebService.ActivationAPIService();
                    if (!string.IsNullOrEmpty(dataModel.WebServiceURL)) client.Url = dataModel.WebServiceURL;

                    // Without proxy settings, or with UseProxy false, one direct attempt is made.
                    // With a proxy, tryActivationWithoutProxyFirst picks the order of two attempts
                    // and is updated to the order that worked. Example: the flag is false, the
                    // proxy call returns null and the direct call succeeds, so the flag becomes
                    // true and the next activation starts without the proxy.
                    dataModel.ProxyData = Client.GetProxySettings(dataModel.Oem);
                    if (dataModel.ProxyData == null || dataModel.ProxyData.UseProxy == false)
                    {
                        client.Proxy = null;
                        response = GetActivationServiceResponse(hardwareId, systemDescription, productVersion);
                    }
                    else
                    {
                        if (tryActivationWithoutProxyFirst == false)
                        {
                            SetProxy(client, dataModel.ProxyData);
                            response = GetActivationServiceResponse(hardwareId, systemDescription, productVersion);

                            //if null try without proxy
                            if (response == null)
                            {
                                client.Proxy = null;
                                response = GetActivationServiceResponse(hardwareId, systemDescription, productVersion);
                                // If both attempts fail, the flag is set to false, keeping the
                                // proxy-first order.
                                tryActivationWithoutProxyFirst = response != null;
                            }
                        }
                        else
                        {
                            //try without proxy
                            response = GetActivationServiceResponse(hardwareId, systemDescription, productVersion);

                            //if null try with proxy
                            if (response == null)
                            {
                                SetProxy(client, dataModel.ProxyData);
                                response = GetActivationServiceResponse(hardwareId, systemDescription, productVersion);
                                // The flag becomes false when the proxy attempt succeeds, moving
                                // future calls to proxy first, and stays true if both attempts
                                // fail.
                                tryActivationWithoutProxyFirst = response == null;
                            }
                        }
                    }

                    if (response != null)
                    {
                        // ActivateApp is told whether the window is visible. TryUnblockLicensing
                        // runs after it, and its exceptions are caught so they never reach the
                        // caller.
                        ActivateApp(response, this.Visibility == System.Windows.Visibility.Visible);
                        try { TryUnblockLicensing(); }
                        catch { }
                    }
                    else if (!ForceSilent && !shownMessage && !OnlineAutoActivation) //show message only if forcesilent is not active
                    {
                        //response is null
                        ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                            new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "ActivateButton_Click: Null response received from the activation service");
                        NovaPDFUtils.NovaCustomControls.MessageBoxWindow msgBox = new NovaPDFUtils.NovaCustomControls.MessageBoxWindow(NovaPDFUtils.NovaCustomControls.MessageBoxWindow.MessageType.Info, NovaPDFUtils.NovaCustomControls.MessageBoxWindow.BoxType.Ok);
                        msgBox.MessageCaption = string.Format(_resources["ApplicationTitle"].ToString(), System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major);
                        msgBox.MessageText = _resources["NullErrorMessage"].ToString();
                        try
                        {
                            msgBox.Icon = this.Icon;
                            msgBox.Owner = this;
                            msgBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        }
                        catch { }

                        msgBox.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Applies the stored proxy to the service client. A port of 0 is replaced with 443 on the
        /// passed ProxyData object itself, so the caller sees the change. Credentials are attached
        /// only when RequireAuthentication is true. If building the proxy throws, for example on a
        /// server string that is not a valid host, the error is logged and the client keeps its
        /// current proxy.
        /// </summary>
        private void SetProxy(ServiceClient.ActivationWebService.ActivationAPIService client, ServiceClient.WAFService.ProxyData proxyData)
        {
            if (proxyData.Port == 0)
                proxyData.Port = 443;

            try
            {
                var proxy = new WebProxy(proxyData.Server, proxyData.Port);

                if (proxyData.RequireAuthentication == true)
                    proxy.Credentials = new NetworkCredential(proxyData.Username, proxyData.Password);
                client.Proxy = proxy;
            }
            catch (Exception ex)
            {
                ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                    new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "SetProxy: Error in setting proxy :" + ex.Message);
            }
        }
    }
}
