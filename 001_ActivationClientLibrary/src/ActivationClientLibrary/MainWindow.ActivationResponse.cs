/*
 * Implements the window's manual activation, result display and shutdown handlers. It covers the
 * connection-error fallback to manual activation, picking and reading a response file, and
 * checking its signed "ActivateBefore" deadline against the clock and a stored timestamp. A valid
 * response is applied by writing license and activation files, or by showing a coded error, and
 * the result page is laid out from the response code. ManualActivationButton_Click runs
 * ValidManualTime and then ActivateApp on the same XML text, and ActivateApp ends by calling
 * ShowResultGrid. The newKey field, set before activation, later decides whether the result page
 * offers restarting applications.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Reflection;
using System.Linq;
using System.Diagnostics;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Shell;
using ServiceClient.WAFService;
using Telemetry;
using NovaPDFUtils.NovaCustomControls;
using CryptUtil;
using Ops;
using ServiceClient;
using NovaPDFUtils;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace ActivationClientLibrary
{
  public partial class MainWindow : System.Windows.Window, IAppData
    {
        /// <summary>
        /// Switches from the online and state pages to the manual activation page, so the user can
        /// supply a response file after the online attempt could not connect.
        /// </summary>
        public void ShowConnectionError()
        {
            // A silent run stays invisible unless ShowError was set, so the page swap is skipped
            // entirely and the window keeps its current grids.
            if (MainWindow.SilentRun && !this.ShowError)
            {
                return;
            }
            this.OnlineActivationGrid.Visibility = System.Windows.Visibility.Collapsed;
            this.StateGrid.Visibility = System.Windows.Visibility.Collapsed;
            this.ManualActivationGrid.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Opens a single-select XML file picker, seeded from the path already in the view model,
        /// and stores the chosen path back into ActivationViewModel.ActivationFilePath.
        /// </summary>
        private void ActivationFileBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            ActivationViewModel activationViewModel = this.DataContext as ActivationViewModel;
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            // The localized label is joined with a fixed pattern, so the dialog only lists files
            // ending in .xml.
            openFileDialog.Filter = MainWindow._resources["ActivationFilter"].ToString() + "  (.xml)|*.xml";
            openFileDialog.Multiselect = false;
            // The previous path is reused only when it is non-empty and still exists on disk;
            // otherwise the dialog opens in the user's Documents folder with no name filled in.
            if (!string.IsNullOrEmpty(activationViewModel.ActivationFilePath) && System.IO.File.Exists(activationViewModel.ActivationFilePath))
            {
                // Splits the path at the last backslash, e.g. "C:\Keys\act.xml" gives index 7,
                // folder "C:\Keys" and file name "act.xml".
                int indexOfSeparator = activationViewModel.ActivationFilePath.LastIndexOf("\\");
                // An index of 0 or -1 (a leading backslash or no separator) gives no usable
                // folder, so it falls back to Documents like the missing-file case.
                if (indexOfSeparator > 0)
                {
                    openFileDialog.InitialDirectory = activationViewModel.ActivationFilePath.Substring(0, indexOfSeparator);
                    openFileDialog.FileName = activationViewModel.ActivationFilePath.Substring(indexOfSeparator + 1, activationViewModel.ActivationFilePath.Length - indexOfSeparator - 1);
                }
                else
                {
                    openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    openFileDialog.FileName = string.Empty;
                }
            }
            else
            {
                openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                openFileDialog.FileName = string.Empty;
            }
            // Only an OK result updates the view model; Cancel leaves the previous path untouched.
            System.Windows.Forms.DialogResult dialogResult = openFileDialog.ShowDialog();
            if (dialogResult == System.Windows.Forms.DialogResult.OK)
            {
                (this.DataContext as ActivationViewModel).ActivationFilePath = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// Reads the chosen response file, checks its time limit with ValidManualTime, and if that
        /// passes applies it through ActivateApp. Each failed check shows a modal error and returns
        /// without changing any state.
        /// </summary>
        public void ManualActivationButton_Click(object sender, RoutedEventArgs e)
        {
            ActivationViewModel activationViewModel = this.DataContext as ActivationViewModel;
            // Only an exact empty string is caught here; any other unreadable path is handled by
            // the read below.
            if (activationViewModel.ActivationFilePath == string.Empty)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok);
                messageBoxWindow.MessageCaption = string.Format(MainWindow._resources["ApplicationTitle"].ToString(), Assembly.GetEntryAssembly().GetName().Version.Major.ToString());
                messageBoxWindow.MessageText = MainWindow._resources["NoActivationFileErrorMessage"].ToString();
                // Setting the icon, owner and centering can throw, for example if this window is
                // not shown yet, so failures are ignored and the box is still displayed unowned.
                try
                {
                    messageBoxWindow.Icon = base.Icon;
                    messageBoxWindow.Owner = this;
                    messageBoxWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                catch
                {
                }
                messageBoxWindow.ShowDialog();
                return;
            }
            string response = null;
            try
            {
                // The whole file is read as UTF-8 text; any I/O or access error is reported to the
                // user as an invalid activation file rather than propagated.
                response = File.ReadAllText(activationViewModel.ActivationFilePath, Encoding.UTF8);
            }
            catch
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok);
                messageBoxWindow.MessageCaption = string.Format(MainWindow._resources["ApplicationTitle"].ToString(), Assembly.GetEntryAssembly().GetName().Version.Major.ToString());
                messageBoxWindow.MessageText = MainWindow._resources["InvalidActivationFileMessage"].ToString();
                try
                {
                    messageBoxWindow.Icon = base.Icon;
                    messageBoxWindow.Owner = this;
                    messageBoxWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                catch
                {
                }
                messageBoxWindow.ShowDialog();
                return;
            }
            // A readable but empty file is rejected with the same message as an unreadable one.
            if (response == null || response == string.Empty)
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok);
                messageBoxWindow.MessageCaption = string.Format(MainWindow._resources["ApplicationTitle"].ToString(), Assembly.GetEntryAssembly().GetName().Version.Major.ToString());
                messageBoxWindow.MessageText = MainWindow._resources["InvalidActivationFileMessage"].ToString();
                try
                {
                    messageBoxWindow.Icon = base.Icon;
                    messageBoxWindow.Owner = this;
                    messageBoxWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                catch
                {
                }
                messageBoxWindow.ShowDialog();
                return;
            }
            // The time check must pass before anything is written to disk; when it fails,
            // ValidManualTime has already shown its own message (or logged), so nothing more is
            // done here.
            if (this.ValidManualTime(activationViewModel.Oem, response, "ActivateBefore"))
            {
                // Marking the key as new makes ShowResultGrid offer the restart-applications
                // button on success instead of the plain close button.
                this.newKey = true;
                this.ActivateApp(response, true);
                // Runs after ActivateApp has already switched to the result page, so this grid is
                // hidden beneath it.
                this.ManualActivationGrid3.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Returns whether the response's signed deadline entry named by code still allows
        /// activation now. Responses with a non-zero ResponseCode, no "SLIC#" prefix or no matching
        /// line pass with true. A failed signature, missing registry key, expired deadline, stored
        /// time still ahead of the clock, or any exception gives false. The oemID argument is not
        /// read here.
        /// </summary>
        private bool ValidManualTime(string oemID, string response, string code)
        {
            bool result;
            try
            {
                string[] array = new string[2];
                int num = 0;
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                // XmlResolver is null, so external entities and DTD references in the response are
                // not fetched while loading.
                xmlDocument.Load(new StringReader(response));
                XmlNodeList elementsByTagName = xmlDocument.GetElementsByTagName("ResponseCode");
                // Only the first ResponseCode element is read; a missing element or non-numeric
                // text throws and lands in the catch, giving false.
                num = Convert.ToInt32(elementsByTagName[0].InnerText);
                string text = string.Empty;
                if (num == 0)
                {
                    elementsByTagName = xmlDocument.GetElementsByTagName("Activation");
                    // The Activation element is expected to have the file text as its first child
                    // and the signature as its second; children with other names leave the array
                    // slot null.
                    if (elementsByTagName[0].ChildNodes[0].LocalName == "File")
                    {
                        array[0] = elementsByTagName[0].ChildNodes[0].InnerText;
                    }
                    if (elementsByTagName[0].ChildNodes[1].LocalName == "Signature")
                    {
                        array[1] = elementsByTagName[0].ChildNodes[1].InnerText;
                    }
                    // A null first slot makes StartsWith throw, which the outer catch turns into
                    // false.
                    if (array[0].StartsWith("SLIC#"))
                    {
                        if (array[0].StartsWith("SLIC#01"))
                        {
                            // Drops the seven-character "SLIC#01" prefix, leaving Base64 text that
                            // decodes to the signed payload.
                            array[0] = array[0].Substring(7);
                            string @string = Encoding.UTF8.GetString(Convert.FromBase64String(array[0]));
                            UTF8Encoding utf8Encoding = new UTF8Encoding();
                            // The decoded string is re-encoded to UTF-8 bytes, and these bytes are
                            // what the signature is verified against.
                            byte[] bytes = utf8Encoding.GetBytes(@string);
                            byte[] signature = Convert.FromBase64String(array[1]);
                            // The RSA public key comes from Cryptography.DecodeRSAPublicKey; the
                            // signer is initialised with false, meaning verification rather than
                            // signing.
                            RsaKeyParameters key = Cryptography.DecodeRSAPublicKey();
                            ISigner signer = SignerUtilities.GetSigner("Sha1WithRSAEncryption");
                            signer.Init(false, key);
                            signer.BlockUpdate(bytes, 0, bytes.Length);
                            // A signature mismatch stops the check at once with false, so an
                            // edited payload can never reach the deadline comparison.
                            bool flag = signer.VerifySignature(signature);
                            if (!flag)
                            {
                                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "ValidManualTime:  invalid signature");
                                return false;
                            }
                            StringReader stringReader = new StringReader(@string);
                            string text3 = stringReader.ReadLine();
                            // Scans the payload line by line for the first line starting with
                            // code; e.g. "ActivateBefore = 1234" yields "1234" after the '=' and
                            // trimming. Later matching lines are ignored.
                            while (text3 != null)
                            {
                                if (text3.StartsWith(code))
                                {
                                    text = text3.Substring(text3.IndexOf('=') + 1).Trim();
                                    break;
                                }
                                text3 = stringReader.ReadLine();
                            }
                            stringReader.Close();
                            Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ValidManualTime:  reader closed");
                        }
                        else
                        {
                            Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ValidManualTime:  License does not have SLIC#01");
                        }
                    }
                    else
                    {
                        Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ValidManualTime: License does not have SLIC#0");
                    }
                }
                // An empty deadline means the payload set no limit (or no line matched), so the
                // method returns true without touching the registry.
                if (!string.IsNullOrEmpty(text))
                {
                    // The registry path is built from the entry assembly's major version, so a
                    // different major version reads a different Install key under HKLM.
                    string name = "SOFTWARE\\Prilaria\\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + "\\Install";
                    // A missing Install key counts as failure rather than as "no stored time".
                    RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(name);
                    if (registryKey == null)
                    {
                        return false;
                    }
                    string text4 = null;
                    // A read error or a non-string value leaves text4 null, which is then treated
                    // the same as no stored time.
                    try
                    {
                        text4 = (registryKey.GetValue("ExtraInfo") as string);
                    }
                    catch
                    {
                    }
                    DateTime dateTime = DateTime.MinValue;
                    if (!string.IsNullOrEmpty(text4))
                    {
                        // The stored value is decrypted with NovaCryptUtil and parsed as a Windows
                        // file time (100-nanosecond ticks since 1601, UTC); a bad value throws and
                        // becomes false through the outer catch.
                        string strIn = NovaCryptUtil.DecryptString(text4, NovaCryptUtil.ENCRYPTION_PASSWORD);
                        dateTime = DateTime.SpecifyKind(DateTime.FromFileTimeUtc(Convert.ToInt64(strIn)), DateTimeKind.Utc);
                    }
                    // The deadline is parsed the same way as a UTC file time; activation is
                    // allowed while the current UTC time is at or before it, so the deadline
                    // instant itself still passes.
                    if (DateTime.UtcNow <= DateTime.SpecifyKind(DateTime.FromFileTimeUtc(Convert.ToInt64(text)), DateTimeKind.Utc))
                    {
                        // With a stored time present, the clock must not be earlier than that
                        // stored time; with none (MinValue) this inner check always passes.
                        if (!(dateTime != DateTime.MinValue) || DateTime.UtcNow >= dateTime)
                        {
                            result = true;
                        }
                        else
                        {
                            MessageBoxWindow messageBoxWindow = new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok);
                            messageBoxWindow.MessageCaption = string.Format(MainWindow._resources["ApplicationTitle"].ToString(), Assembly.GetEntryAssembly().GetName().Version.Major.ToString());
                            // This message is a fixed literal rather than a localized resource
                            // string like the others.
                            messageBoxWindow.MessageText = "Error 999. Please contact support!";
                            try
                            {
                                messageBoxWindow.Icon = base.Icon;
                                messageBoxWindow.Owner = this;
                                messageBoxWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            }
                            catch
                            {
                            }
                            messageBoxWindow.ShowDialog();
                            result = false;
                        }
                    }
                    else
                    {
                        MessageBoxWindow messageBoxWindow2 = new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok);
                        messageBoxWindow2.MessageCaption = string.Format(MainWindow._resources["ApplicationTitle"].ToString(), Assembly.GetEntryAssembly().GetName().Version.Major.ToString());
                        // The past-deadline case uses the localized ActivateBeforeError text.
                        messageBoxWindow2.MessageText = MainWindow._resources["ActivateBeforeError"].ToString();
                        try
                        {
                            messageBoxWindow2.Icon = base.Icon;
                            messageBoxWindow2.Owner = this;
                            messageBoxWindow2.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        }
                        catch
                        {
                        }
                        messageBoxWindow2.ShowDialog();
                        result = false;
                    }
                }
                else
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
                // Every exception in parsing, verification or registry access is logged and turned
                // into false; nothing is rethrown.
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ValidManualClockBackTime: caught exception with message " + ex.Message);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Applies a server or file activation response. Code 0 writes the license and activation
        /// files; other codes clean up local files and show a coded error. Verbose controls whether
        /// an error box may appear on failure and whether localized messages override the server
        /// text. The license zip update and reactivation-date removal at the end run only when the
        /// try completes without returning.
        /// </summary>
        private void ActivateApp(string response, bool verbose)
        {
            try
            {
                string[] array = new string[2];
                string[] array2 = new string[2];
                int num = 0;
                // LoadCTMData runs before any parsing, so it happens even for responses that later
                // fail to parse.
                this.LoadCTMData();
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(new StringReader(response));
                XmlNodeList elementsByTagName = xmlDocument.GetElementsByTagName("ResponseCode");
                num = Convert.ToInt32(elementsByTagName[0].InnerText);
                // The token is taken from the first attribute of the first ActivationToken
                // element; its value decides the save and message paths below.
                string innerText = xmlDocument.GetElementsByTagName("ActivationToken")[0].Attributes[0].Value;
                string text = "";
                string text2 = "";
                // The FAQ and action links are optional and Base64-encoded; when absent they stay
                // empty strings and are passed on to ShowResultGrid as such.
                XmlNodeList elementsByTagName2 = xmlDocument.GetElementsByTagName("faq_link");
                if (elementsByTagName2.Count > 0)
                {
                    text = Encoding.UTF8.GetString(Convert.FromBase64String(elementsByTagName2[0].InnerText));
                }
                XmlNodeList elementsByTagName3 = xmlDocument.GetElementsByTagName("link");
                if (elementsByTagName3.Count > 0)
                {
                    text2 = Encoding.UTF8.GetString(Convert.FromBase64String(elementsByTagName3[0].InnerText));
                }
                // Target folder is CommonApplicationData, then a vendor/product folder keyed by
                // major version, then the OEM id, ending in a backslash so file names can be
                // appended directly.
                string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Prilaria\\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + "\\" + (this.DataContext as ActivationViewModel).Oem + "\\";
                elementsByTagName = xmlDocument.GetElementsByTagName("ResponseMessage");
                // ResponseMessage is required and Base64-encoded; it is the default text shown on
                // the result page.
                string text3 = Encoding.UTF8.GetString(Convert.FromBase64String(elementsByTagName[0].InnerText));
                // Every token other than "deactivate" saves the response code and message through
                // SaveRegDescription, including error responses.
                if (innerText != "deactivate")
                {
                    this.SaveRegDescription(num.ToString(), text3);
                    Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ActivateApp: Saved to activation.ini the new registration name: " + (this.DataContext as ActivationViewModel).FirstName);
                }
                if (num != 0)
                {
                    // Base path without extension for the OEM's local .act and .lic files; the
                    // extensions are appended as needed below.
                    string text4 = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Prilaria\\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + "\\" + (this.DataContext as ActivationViewModel).Oem + "\\" + (this.DataContext as ActivationViewModel).Oem;
                    // Every error code except 5 and 37 removes the local activation file; for
                    // those two it is kept here and only removed below when the server's limit is
                    // lower than the stored quantity.
                    switch (num)
                    {
                    case 5:
                    case 37:
                        break;
                    default:
                        this.DeleteFile(text4 + ".act");
                        break;
                    }
                    // Validation info is recorded with true for error responses and with false in
                    // the success branch.
                    this.AddValidationInfo(true);
                    if (num == 40)
                    {
                        // Code 40 is the only code that also removes the local license file.
                        this.DeleteFile(text4 + ".lic");
                    }
                    // In reactivation the message always comes from resources: the "Code<n>" entry
                    // when present, else a generic text formatted with the product name and code.
                    // The method then returns without updating the license zip or clearing the
                    // reactivation start date.
                    if (this.Reactivation)
                    {
                        if (MainWindow._resources["Code" + num.ToString()] != null && MainWindow._resources["Code" + num.ToString()].ToString() != string.Empty)
                        {
                            switch (num)
                            {
                            case 5:
                            case 9:
                            case 37:
                                {
                                    string arg = string.Empty;
                                    string arg2 = string.Empty;
                                    // Codes 5 and 37 carry two Base64 counts that fill the {0} and
                                    // {1} slots of the localized message; code 9 formats the
                                    // message with empty strings.
                                    if (num == 5 || num == 37)
                                    {
                                        elementsByTagName = xmlDocument.GetElementsByTagName("maxActivations");
                                        if (elementsByTagName.Count > 0)
                                        {
                                            arg = Encoding.UTF8.GetString(Convert.FromBase64String(elementsByTagName[0].InnerText));
                                        }
                                        XmlNodeList elementsByTagName4 = xmlDocument.GetElementsByTagName("sumAllowedActivations");
                                        if (elementsByTagName4.Count > 0)
                                        {
                                            arg2 = Encoding.UTF8.GetString(Convert.FromBase64String(elementsByTagName4[0].InnerText));
                                        }
                                        try
                                        {
                                            // If the server's maximum (e.g. 3) is below the
                                            // Quantity stored in the existing .act file (e.g. 5),
                                            // the .act file is deleted. Empty or non-numeric
                                            // values throw, are ignored, and leave the file in
                                            // place.
                                            int num2 = Convert.ToInt32(arg);
                                            if (File.Exists(text4 + ".act"))
                                            {
                                                int num3 = Convert.ToInt32(UtilOps.GetKey((this.DataContext as ActivationViewModel).Oem, "Quantity", FileType.ACT, null, false));
                                                if (num2 < num3)
                                                {
                                                    this.DeleteFile(text4 + ".act");
                                                }
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    text3 = string.Format(MainWindow._resources["Code" + num.ToString()].ToString(), arg, arg2);
                                    break;
                                }
                            default:
                                text3 = MainWindow._resources["Code" + num.ToString()].ToString();
                                break;
                            }
                        }
                        else
                        {
                            text3 = string.Format(MainWindow._resources["ReactivationErrorMessage"].ToString(), MainWindow.productName, num);
                        }
                        this.ShowResultGrid(num, OperationType.Activation, text3, text, text2);
                        return;
                    }
                    // Outside reactivation the localized text replaces the server message only for
                    // verbose "activate" responses that have a non-empty "Code<n>" resource;
                    // otherwise the server's ResponseMessage is shown.
                    if (verbose && innerText == "activate" && MainWindow._resources["Code" + num.ToString()] != null && MainWindow._resources["Code" + num.ToString()].ToString() != string.Empty)
                    {
                        switch (num)
                        {
                        case 5:
                        case 9:
                        case 37:
                            {
                                string arg3 = string.Empty;
                                string arg4 = string.Empty;
                                // Same count handling as the reactivation branch: the server
                                // maximum is compared with the stored Quantity and a lower maximum
                                // removes the .act file.
                                if (num == 5 || num == 37)
                                {
                                    elementsByTagName = xmlDocument.GetElementsByTagName("maxActivations");
                                    if (elementsByTagName.Count > 0)
                                    {
                                        arg3 = Encoding.UTF8.GetString(Convert.FromBase64String(elementsByTagName[0].InnerText));
                                    }
                                    XmlNodeList elementsByTagName5 = xmlDocument.GetElementsByTagName("sumAllowedActivations");
                                    if (elementsByTagName5.Count > 0)
                                    {
                                        arg4 = Encoding.UTF8.GetString(Convert.FromBase64String(elementsByTagName5[0].InnerText));
                                    }
                                    try
                                    {
                                        int num4 = Convert.ToInt32(arg3);
                                        if (File.Exists(text4 + ".act"))
                                        {
                                            int num5 = Convert.ToInt32(UtilOps.GetKey((this.DataContext as ActivationViewModel).Oem, "Quantity", FileType.ACT, null, false));
                                            if (num4 < num5)
                                            {
                                                this.DeleteFile(text4 + ".act");
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                                text3 = string.Format(MainWindow._resources["Code" + num.ToString()].ToString(), arg3, arg4);
                                break;
                            }
                        default:
                            text3 = MainWindow._resources["Code" + num.ToString()].ToString();
                            break;
                        }
                    }
                    this.ShowResultGrid(num, OperationType.Activation, text3, text, text2);
                }
                else
                {
                    // Success path: the License element's File and Signature children become the
                    // two lines of the .lic file.
                    elementsByTagName = xmlDocument.GetElementsByTagName("License");
                    if (elementsByTagName[0].ChildNodes[0].LocalName == "File")
                    {
                        array[0] = elementsByTagName[0].ChildNodes[0].InnerText;
                    }
                    if (elementsByTagName[0].ChildNodes[1].LocalName == "Signature")
                    {
                        array[1] = elementsByTagName[0].ChildNodes[1].InnerText;
                    }
                    string text5 = folderPath + (this.DataContext as ActivationViewModel).Oem + ".lic";
                    // The old file is deleted first, and all delete errors are ignored, so a
                    // locked file only shows up when the write below throws.
                    this.DeleteFile(text5);
                    // UTF-16 little-endian without a byte-order mark, one array element per line,
                    // is the encoding used for both the .lic and .act files.
                    UnicodeEncoding encoding = new UnicodeEncoding(false, false);
                    File.WriteAllLines(text5, array, encoding);
                    // The Activation element is handled the same way and written to the .act file
                    // beside the license.
                    elementsByTagName = xmlDocument.GetElementsByTagName("Activation");
                    if (elementsByTagName[0].ChildNodes[0].LocalName == "File")
                    {
                        array2[0] = elementsByTagName[0].ChildNodes[0].InnerText;
                    }
                    if (elementsByTagName[0].ChildNodes[1].LocalName == "Signature")
                    {
                        array2[1] = elementsByTagName[0].ChildNodes[1].InnerText;
                    }
                    string text6 = folderPath + (this.DataContext as ActivationViewModel).Oem + ".act";
                    this.DeleteFile(text6);
                    File.WriteAllLines(text6, array2, encoding);
                    this.AddValidationInfo(false);
                    Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ActivateApp: Successfully activated");
                    // After an automatic online activation the activation INI file in the OEM
                    // folder is removed.
                    if (this.OnlineAutoActivation)
                    {
                        this.DeleteFile(folderPath + MainWindow.ACTIVATION_INI);
                    }
                    // On success text3 is still the server's ResponseMessage, but ShowResultGrid
                    // shows only fixed success texts for code 0.
                    this.ShowResultGrid(num, OperationType.Activation, text3, text, text2);
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "ActivateApp: " + ex.Message);
                // A failure is logged in every case; the error box appears only for verbose calls
                // outside ForceSilent mode. Returning here skips the zip update and the
                // reactivation-date removal.
                if (verbose && !this.ForceSilent)
                {
                    MessageBoxWindow messageBoxWindow = new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok);
                    messageBoxWindow.MessageCaption = string.Format(MainWindow._resources["ApplicationTitle"].ToString(), Assembly.GetEntryAssembly().GetName().Version.Major.ToString());
                    messageBoxWindow.MessageText = MainWindow._resources["InvalidActivationContentErrorMessage"].ToString();
                    try
                    {
                        messageBoxWindow.Icon = base.Icon;
                        messageBoxWindow.Owner = this;
                        messageBoxWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    }
                    catch
                    {
                    }
                    messageBoxWindow.ShowDialog();
                }
                return;
            }
            // Reached after a successful write or a non-reactivation error; the license zip is
            // refreshed and the stored reactivation start date is cleared for this OEM.
            UtilOps.UpdateZipLicFile((this.DataContext as ActivationViewModel).Oem);
            this.Client.DeleteReactivationStartDate((this.DataContext as ActivationViewModel).Oem);
        }

        /// <summary>
        /// Deletes a file and ignores every exception, so callers can remove files that may be
        /// missing, locked or otherwise undeletable without handling errors.
        /// </summary>
        private void DeleteFile(string filePath)
        {
            try
            {
                System.IO.File.Delete(filePath);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Switches to the result page and configures it from errorCode: 0 shows a success text
        /// chosen by operation, any other value shows the failure title with errorMessage, an
        /// optional action button, deactivate and retry options, and the FAQ link.
        /// </summary>
        private void ShowResultGrid(int errorCode, OperationType operation, string errorMessage = "", string faqLink = "", string actionLink = "")
        {
            this.OnlineResultGrid.Visibility = System.Windows.Visibility.Visible;
            this.OnlineActivationGrid.Visibility = System.Windows.Visibility.Collapsed;
            this.TrialGrid.Visibility = System.Windows.Visibility.Collapsed;
            this.ManualActivationGrid.Visibility = System.Windows.Visibility.Collapsed;
            this.StateGrid.Visibility = System.Windows.Visibility.Collapsed;
            if (errorCode == 0)
            {
                this.ResultPageHeader.PageTitle = MainWindow._resources["ActivationSuccesfulTitle"].ToString();
                if (operation == OperationType.Trial)
                {
                    this.OperationResultTextBlock.Text = MainWindow._resources["TrialSuccesfulMessage"].ToString();
                }
                else if (operation == OperationType.Deactivation)
                {
                    this.OperationResultTextBlock.Text = MainWindow._resources["SuccesfullyDeactivatedMessage"].ToString();
                }
                else
                {
                    this.OperationResultTextBlock.Text = MainWindow._resources["ActivationSuccesfulMessage"].ToString();
                }
                this.ErrorMessageTextBlock.Visibility = System.Windows.Visibility.Collapsed;
                this.ActionButton.Visibility = System.Windows.Visibility.Collapsed;
                this.ActionDeactivateButton.Visibility = System.Windows.Visibility.Collapsed;
                this.ActionOnlineActivationButton.Visibility = System.Windows.Visibility.Collapsed;
                this.BackButton3.IsEnabled = false;
                this.CancelButton3.IsEnabled = false;
                // New keys and trials require restarting applications, so the restart button
                // replaces the close button.
                if (this.newKey || operation == OperationType.Trial)
                {
                    this.RestartTextBlock.Visibility = System.Windows.Visibility.Visible;
                    this.RestartApplicationsButton.Visibility = System.Windows.Visibility.Visible;
                    this.CloseButton.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    this.RestartTextBlock.Visibility = System.Windows.Visibility.Collapsed;
                    this.RestartApplicationsButton.Visibility = System.Windows.Visibility.Collapsed;
                    this.CloseButton.Visibility = System.Windows.Visibility.Visible;
                    // An existing key that was activated (not deactivated) broadcasts
                    // WM_LICENSE_REFRESH to all top-level windows instead of asking for a restart.
                    if (operation != OperationType.Deactivation)
                    {
                        MessageHelper.SendNotifyMessage(MessageHelper.HWND_BROADCAST, this.WM_LICENSE_REFRESH, 0, 0);
                    }
                }
                this.MoreInformationLinkTextBlock.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }
            this.ResultPageHeader.PageTitle = MainWindow._resources["ActivationFailedTitle"].ToString();
            this.OperationResultTextBlock.Text = MainWindow._resources["ActivationFailedMessage"].ToString();
            this.ErrorMessageTextBlock.Visibility = System.Windows.Visibility.Visible;
            this.ErrorMessageTextBlock.Text = errorMessage;
            // The action button is shown when a link was supplied or the code is one of the two
            // blocked codes.
            if (!string.IsNullOrEmpty(actionLink) || errorCode == (int)API_ERROR_CODES.API_HD_BLOCKED || errorCode == (int)API_ERROR_CODES.API_BLOCKED_KEY)
            {
                this.ActionButton.Visibility = System.Windows.Visibility.Visible;
                if (!string.IsNullOrEmpty(actionLink))
                {
                    this.ActionButton.Tag = actionLink;
                    try
                    {
                        // The caption comes from the "Code<n>Action" resource; if that lookup
                        // fails the button keeps its previous content.
                        this.ActionButton.Content = MainWindow._resources["Code" + errorCode.ToString() + "Action"].ToString();
                    }
                    catch
                    {
                    }
                }
                // The blocked codes run after the link handling, so they overwrite any link Tag
                // with "uninstall" and set the uninstall caption.
                if (errorCode == (int)API_ERROR_CODES.API_HD_BLOCKED || errorCode == (int)API_ERROR_CODES.API_BLOCKED_KEY)
                {
                    this.ActionButton.Tag = "uninstall";
                    this.ActionButton.Content = MainWindow._resources["UninstallButton"].ToString();
                }
            }
            else
            {
                this.ActionButton.Visibility = System.Windows.Visibility.Collapsed;
            }
            string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Prilaria\\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + "\\" + (this.DataContext as ActivationViewModel).Oem + "\\" + (this.DataContext as ActivationViewModel).Oem + ".lic";
            // Deactivation is offered only when the code is not a blocked code, the OEM's .lic
            // file exists, and its KTR key is not "1".
            if (errorCode != (int)API_ERROR_CODES.API_HD_BLOCKED && errorCode != (int)API_ERROR_CODES.API_BLOCKED_KEY && File.Exists(path) && UtilOps.GetKey((this.DataContext as ActivationViewModel).Oem, "KTR", FileType.License, null, false) != "1")
            {
                this.ActionDeactivateButton.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.ActionDeactivateButton.Visibility = System.Windows.Visibility.Collapsed;
            }
            this.RestartTextBlock.Visibility = System.Windows.Visibility.Collapsed;
            this.RestartApplicationsButton.Visibility = System.Windows.Visibility.Collapsed;
            // The FAQ link is parsed as a URI; UriFormatException is thrown for empty or relative
            // text, and ActivateApp's catch reports it.
            this.MoreInformationLink.NavigateUri = new System.Uri(faqLink);
            // Only the hard-disk-blocked code disables Back and hides the online activation
            // button; every other error allows retrying.
            if (errorCode != (int)API_ERROR_CODES.API_HD_BLOCKED)
            {
                this.BackButton3.IsEnabled = true;
                this.ActionOnlineActivationButton.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.BackButton3.IsEnabled = false;
                this.ActionOnlineActivationButton.Visibility = System.Windows.Visibility.Collapsed;
            }
            this.CancelButton3.IsEnabled = true;
            this.CloseButton.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Handles the result page's action button: the Tag "uninstall" runs the uninstall handler,
        /// otherwise the Tag is opened as a link.
        /// </summary>
        private void ErrorButton_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as System.Windows.Controls.Button).Tag.ToString() == "uninstall")
            {
                this.UninstallButton_Click(sender, e);
                return;
            }
            System.Uri actionUri;
            // Only absolute http or https URIs are launched through the shell; any other Tag value
            // does nothing.
            if (System.Uri.TryCreate((sender as System.Windows.Controls.Button).Tag.ToString(), UriKind.Absolute, out actionUri) && (actionUri.Scheme == System.Uri.UriSchemeHttp || actionUri.Scheme == System.Uri.UriSchemeHttps))
            {
                Process.Start(new ProcessStartInfo(actionUri.AbsoluteUri));
            }
        }

        /// <summary>
        /// Validates the quantity box on each edit, allowing only a positive integer with no
        /// leading zero: "10" passes, while "0", "05" and "-1" show an error and clear the box.
        /// </summary>
        private void QtyBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            System.Windows.Controls.TextBox textBox = sender as System.Windows.Controls.TextBox;
            // Empty text is accepted, which also makes the handler return at once when the box is
            // cleared below and the event fires again.
            if (textBox.Text.Length == 0)
            {
                return;
            }
            // Silent mode skips validation entirely, so no message box can appear and the text is
            // left as typed.
            if (this.ForceSilent)
            {
                return;
            }
            if (!Regex.IsMatch(textBox.Text, "^[1-9]+[0-9]*$"))
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok);
                messageBoxWindow.MessageCaption = string.Format(MainWindow._resources["ApplicationTitle"].ToString(), Assembly.GetEntryAssembly().GetName().Version.Major.ToString());
                messageBoxWindow.MessageText = MainWindow._resources["QuantityRequirement"].ToString();
                try
                {
                    messageBoxWindow.Icon = base.Icon;
                    messageBoxWindow.Owner = this;
                    messageBoxWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                catch
                {
                }
                messageBoxWindow.ShowDialog();
                textBox.Text = string.Empty;
                textBox.Focus();
            }
        }

        /// <summary>
        /// Shutdown sequence: runs the startup call, saves shown announcements, closes the close
        /// handler, releases the single-instance mutex, and finally starts a helper application
        /// through UtilOps if the window was visible.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            this.CallStartup();
            if (this.announcements != null)
            {
                this.announcements.SaveShownAnnouncements();
            }
            try
            {
                // The close handler may be missing or already closed, so any exception is ignored.
                MainWindow.controlsManagement.CloseHandler.Close();
            }
            catch
            {
            }
            try
            {
                // The mutex can be null when the window is opened from another part of the
                // program, so failures are only logged.
                this.singleClient.releaseMutex();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "Window_Closed: Error releasing mutex (it can be null when activation client is called from License tab) - " + ex.Message);
            }
            // The helper application is started only when the window was visible, so silent runs
            // do not launch it.
            if (base.Visibility == System.Windows.Visibility.Visible)
            {
                UtilOps.StartApplication((this.DataContext as ActivationViewModel).Oem, "GoogleAnalytics", -1, "", false, false);
            }
        }

        /// <summary>
        /// Copies the trial license for the selected edition (Pro, Std or Lgh suffix on the OEM id)
        /// and shows the trial success page.
        /// </summary>
        private void StartTrialButton_Click(object sender, RoutedEventArgs e)
        {
            ActivationViewModel activationViewModel = this.DataContext as ActivationViewModel;
            // Only the first checked option in Pro, Std, Lite order is used; if none is checked no
            // file is copied, yet the success page is still shown.
            if (activationViewModel.IsProChecked)
            {
                this.CopyTrial((this.DataContext as ActivationViewModel).Oem + "Pro.lic");
            }
            else if (activationViewModel.IsStdChecked)
            {
                this.CopyTrial((this.DataContext as ActivationViewModel).Oem + "Std.lic");
            }
            else if (activationViewModel.IsLiteChecked)
            {
                this.CopyTrial((this.DataContext as ActivationViewModel).Oem + "Lgh.lic");
            }
            // Code 0 with the Trial operation always shows the restart-applications button on the
            // result page.
            this.ShowResultGrid(0, OperationType.Trial, "", "", "");
        }
    }
}
