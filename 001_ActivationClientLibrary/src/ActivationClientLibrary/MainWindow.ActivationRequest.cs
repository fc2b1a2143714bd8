/*
 * Handles the activation side of the main window. It picks which activation service call to make
 * from the local license file, the activation (.act) file and the registry registration data. It
 * can also try to lift a licensing block, let the user browse for a license file, and build a
 * manual activation request from a signed license file, which is sent by email or saved as XML.
 * Every method reads the ActivationViewModel held in DataContext, and the service calls also use
 * the shared client, newKey and shownMessage fields. The manual request handlers run
 * GenerateActivationRequest, then OverwriteLicense, then switch grids, record a start date and
 * call SaveRegDescription.
 */
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ActivationClientLibrary.UserControls;
using NovaPDFUtils.NovaCustomControls;
using NovaPDFUtils;
using Telemetry;
using CryptUtil;
using System.Xml.Linq;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using System.Text;
using System.Reflection;
using Ops;
using ServiceClient.WAFService;
using ServiceClient;
using ServiceClient.ActivationWebService;
using WinForms = System.Windows.Forms;

namespace ActivationClientLibrary
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IAppData
    {
        /// <summary>
        /// Returns the raw response string from the activation service, or null when the chosen
        /// call throws. The branch taken depends on which local registration data exists and on
        /// OnlineAutoActivation and Reactivation. Each branch also sets newKey: true when a new or
        /// changed key is expected, false when an existing activation is renewed with the final
        /// Activate argument set to true.
        /// </summary>
        private string GetActivationServiceResponse(string hwdid, string systemDescription, string productVersion)
        {
            // Stays null if the service call throws, so callers can tell a failed call from a
            // returned response.
            string response = null;
            ActivationViewModel avm = this.DataContext as ActivationViewModel;
            // The per-OEM license path under CommonApplicationData uses the entry assembly's major
            // version and the Oem value twice, once for the folder and once for the file name,
            // e.g. Oem "ABC" gives ...\ABC\ABC.lic.
            string strLocalLicenseFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Prilaria\\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + "\\" + avm.Oem + "\\" + avm.Oem + ".lic";
            // Dropping the last 4 characters (".lic") and appending ".act" gives the activation
            // file beside the license, e.g. ...\ABC\ABC.lic becomes ...\ABC\ABC.act.
            string actPath = strLocalLicenseFilePath.Substring(0, strLocalLicenseFilePath.Length - 4) + ".act";
            // Counts as an existing registration only when the .lic file exists and, in addition,
            // either the .act file exists or the registry holds registration info that validates
            // against the KLK value read from the license.
            if (System.IO.File.Exists(strLocalLicenseFilePath) && (System.IO.File.Exists(actPath) || (UtilOps.HasRegistrationInfoInRegistry() 
                && UtilOps.ValidRegistrationInfoInRegistry(UtilOps.GetKey(avm.Oem, "KLK", FileType.License)))))     //  has local registration info (.act file or RegistrationInfo in registry)
            {
                // Online mode: an .act file means the key is being changed from the sticker it
                // records; without one, a plain activation is made.
                if (OnlineAutoActivation)   //  auto activation on (online)
                {
                    try
                    {
                        if (System.IO.File.Exists(actPath))
                        {
                            // The old sticker comes from the .act file and the new product key
                            // from the view model, so the server can move the activation from one
                            // to the other.
                            response = client.ChangeActivation(
                                UtilOps.GetKey(avm.Oem, "StickerCode", FileType.ACT),
                                avm.ProductKey.Trim(),
                                avm.Oem,
                                hwdid,
                                avm.Quantity,  // Add the quantity
                                new string[] { "RegistrationFirstName=" + avm.FirstName, 
                                                        "RegistrationLastName=" + avm.LastName,
                                                        "RegistrationEmail=" + avm.Email, 
                                                        "RegistrationCompanyName=" + avm.Company, 
                                                        "RegistrationComments=" + avm.Comments,
                                                        "RegistrationSource=" + RegistrationSource,
                                                        "SKU="+systemDescription,
                                                        "Version=" + productVersion});
                            // These lines run only when ChangeActivation returned without
                            // throwing. Both local files are then removed because the changed
                            // activation replaces them.
                            newKey = true;
                            DeleteFile(actPath);
                            DeleteFile(strLocalLicenseFilePath);
                        }
                        else
                        {
                            // Registry-only registration in online mode is activated from scratch
                            // (final argument false). The local license file is deleted
                            // afterwards.
                            response = client.Activate(avm.ProductKey.Trim(), avm.Oem, hwdid,
                                        avm.Quantity,  // Add the quantity
                                        new string[] { "RegistrationFirstName=" + avm.FirstName, 
                                                        "RegistrationLastName=" + avm.LastName,
                                                        "RegistrationEmail=" + avm.Email, 
                                                        "RegistrationCompanyName=" + avm.Company, 
                                                        "RegistrationComments=" + avm.Comments,
                                                        "RegistrationSource=" + RegistrationSource,
                                                        "SKU="+systemDescription,
                                                        "Version=" + productVersion}, false);
                            newKey = true;
                            DeleteFile(strLocalLicenseFilePath);
                        }
                    }
                    catch (Exception e)
                    {
                        // StackFrame(true) supplies this source file's name and line number to the
                        // log entry.
                        Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                            new StackFrame(true).GetFileLineNumber(), "ERROR", "ActivateButton_Click: Error in calling the Activate method on the server - " + e.Message);
                        // shownMessage is set before the connection error is shown, which records
                        // that the user has already been told; response stays null.
                        this.shownMessage = true;
                        this.ShowConnectionError();
                    }
                }
                else //auto activation off (offline)
                {
                    // Offline mode with an .act file: its sticker decides between renewing,
                    // changing or a fresh activation.
                    if (System.IO.File.Exists(actPath))     //  has .act file
                    {
                        string sticker = UtilOps.GetKey(avm.Oem, "StickerCode", FileType.ACT);
                        try
                        {
                            // Equal values mean the .act file belongs to the license currently
                            // installed.
                            if(UtilOps.GetKey(avm.Oem, "KLK", FileType.License) == sticker)
                            {
                                // With Reactivation set, the same key is activated again with the
                                // final argument true, and newKey stays false because the key is
                                // not replaced.
                                if (Reactivation)
                                {
                                    response = client.Activate(avm.ProductKey.Trim(), avm.Oem, hwdid,
                                            avm.Quantity,  // Add the quantity
                                            new string[] { "RegistrationFirstName=" + avm.FirstName, 
                                                            "RegistrationLastName=" + avm.LastName,
                                                            "RegistrationEmail=" + avm.Email, 
                                                            "RegistrationCompanyName=" + avm.Company, 
                                                            "RegistrationComments=" + avm.Comments,
                                                            "RegistrationSource=" + RegistrationSource,
                                                            "SKU=" + systemDescription,
                                                            "Version=" + productVersion}, true);
                                    newKey = false;
                                }
                                else
                                {
                                    // Same license but not a reactivation: the activation is moved
                                    // from the recorded sticker to the entered product key.
                                    response = client.ChangeActivation(
                                        sticker,
                                        avm.ProductKey.Trim(),
                                        avm.Oem,
                                        hwdid,
                                        avm.Quantity,  // Add the quantity
                                        new string[] { "RegistrationFirstName=" + avm.FirstName, 
                                                            "RegistrationLastName=" + avm.LastName,
                                                            "RegistrationEmail=" + avm.Email, 
                                                            "RegistrationCompanyName=" + avm.Company, 
                                                            "RegistrationComments=" + avm.Comments,
                                                            "RegistrationSource=" + RegistrationSource,
                                                            "SKU="+systemDescription,
                                                            "Version=" + productVersion}
                                    );
                                    newKey = true;
                                }
                            }
                            else                                                    // the stickers don't match, the act file is invalid
                            {
                                // The .act sticker does not match the license key, so the .act
                                // data is ignored and a fresh activation (final argument false) is
                                // requested.
                                response = client.Activate(avm.ProductKey.Trim(), avm.Oem, hwdid,
                                    avm.Quantity,  // Add the quantity
                                    new string[] { "RegistrationFirstName=" + avm.FirstName, 
                                                            "RegistrationLastName=" + avm.LastName,
                                                            "RegistrationEmail=" + avm.Email, 
                                                            "RegistrationCompanyName=" + avm.Company, 
                                                            "RegistrationComments=" + avm.Comments,
                                                            "RegistrationSource=" + RegistrationSource,
                                                            "SKU="+systemDescription,
                                                            "Version=" + productVersion}, false);
                                newKey = true;
                            }
                        }
                        catch (Exception e)
                        {
                            Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                                new StackFrame(true).GetFileLineNumber(), "ERROR", "ActivateButton_Click: Error in calling the Activate method on the server (for reactivation) - " + e.Message);
                            this.shownMessage = true;
                            this.ShowConnectionError();
                        }
                    }
                    else                                            //  no .act file, but has RegistrationInfo in registry
                    {
                        // Offline with only registry registration info: treated as a renewal of
                        // the existing key, so the final argument is true and newKey is false.
                        try
                        {
                            response = client.Activate(avm.ProductKey.Trim(), avm.Oem, hwdid,
                                avm.Quantity,  // Add the quantity
                                new string[] { "RegistrationFirstName=" + avm.FirstName, 
                                                        "RegistrationLastName=" + avm.LastName,
                                                        "RegistrationEmail=" + avm.Email, 
                                                        "RegistrationCompanyName=" + avm.Company, 
                                                        "RegistrationComments=" + avm.Comments,
                                                        "RegistrationSource=" + RegistrationSource,
                                                        "SKU="+systemDescription,
                                                        "Version=" + productVersion}, true);
                            newKey = false;
                        }
                        catch (Exception e)
                        {
                            Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                                new StackFrame(true).GetFileLineNumber(), "ERROR", "ActivateButton_Click: Error in calling the Activate method on the server - " + e.Message);
                            this.shownMessage = true;
                            this.ShowConnectionError();
                        }
                    }
                }
            }
            else            //  no local reg info => new activation
            {
                try
                {
                    // No usable local registration: a first activation, with the final argument
                    // false and newKey true.
                    response = client.Activate(avm.ProductKey.Trim(), avm.Oem, hwdid,
                                avm.Quantity,  // Add the quantity
                                new string[] { "RegistrationFirstName=" + avm.FirstName, 
                                                "RegistrationLastName=" + avm.LastName,
                                                "RegistrationEmail=" + avm.Email, 
                                                "RegistrationCompanyName=" + avm.Company, 
                                                "RegistrationComments=" + avm.Comments,
                                                "RegistrationSource=" + RegistrationSource,
                                                "SKU="+systemDescription,
                                                "Version=" + productVersion}, false);
                    newKey = true;
                }
                catch (Exception e)
                {
                    Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                        new StackFrame(true).GetFileLineNumber(), "ERROR", "ActivateButton_Click: Error in calling the Activate method on the server - " + e.Message);
                    this.shownMessage = true;
                    this.ShowConnectionError();
                }
            }
            return response;
        }
        /// <summary>
        /// Reads stored license keys to decide whether a blocked license may get an unblocking end
        /// date. It acts only when Client.IsUnlicensingAllowed refuses, the license is not in trial
        /// (KTR is not "1"), the license type is 0 or 6, and a future KAU end date is stored.
        /// </summary>
        private void TryUnblockLicensing()
        {
            ActivationViewModel avm = this.DataContext as ActivationViewModel;
            int blockedDrive = Convert.ToInt32(UtilOps.GetKey(avm.Oem, "KBD"));
            int blockedUsers = Convert.ToInt32(UtilOps.GetKey(avm.Oem, "KBU"));
            // The owner is user only when KBU is 1 or 2 and KBD is 0. For example, KBU=2, KBD=0
            // gives user; KBU=1, KBD=1 gives system.
            ServiceClient.WAFService.OwnerType ownerType = (((blockedUsers == 1 || blockedUsers == 2) && blockedDrive == 0) ?
                ServiceClient.WAFService.OwnerType.user : ServiceClient.WAFService.OwnerType.system);
            string trialTimeLine = UtilOps.GetKey(avm.Oem, "KTR");
            // HasActivation is true only for the exact string "1" in KOV.
            avm.HasActivation = UtilOps.GetKey(avm.Oem, "KOV") == "1" ? true : false;
            avm.LicenseType = Convert.ToInt32(UtilOps.GetKey(avm.Oem, "KLT"));
            // Int32.MaxValue is kept when KCA cannot be read or converted, because the empty catch
            // swallows the error.
            int licenseCount = Int32.MaxValue;
            try
            {
                licenseCount = Convert.ToInt32(UtilOps.GetKey(avm.Oem, "KCA"));

            }
            catch
            { }
            bool isUnlicensingAllowed = Client.IsUnlicensingAllowed(avm.Oem, ownerType, licenseCount);

            if (!isUnlicensingAllowed && !trialTimeLine.Equals("1"))
            {
                if ((avm.LicenseType == 0 || avm.LicenseType == 6))
                {
                    // Stays null if reading KAU throws, and then the null and empty check below
                    // skips the unblock step.
                    string unblockEndDate = null;
                    try
                    {
                        unblockEndDate = UtilOps.GetKey(avm.Oem, "KAU");
                    }
                    catch { }
                    if (unblockEndDate != null && unblockEndDate != string.Empty)
                    {
                        // KAU holds a Windows file time as a decimal string, converted here to a
                        // UTC DateTime; a non-numeric value throws from Convert.ToInt64.
                        DateTime dt = DateTime.FromFileTimeUtc(Convert.ToInt64(unblockEndDate));
                        dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
                        // CompareTo returns a positive value only when the stored end date is
                        // later than now, so an expired date does nothing.
                        if (dt.CompareTo(DateTime.Now) > 0)
                        {
                            // The raw KAU string is passed on unchanged, and the licence change is
                            // reset only when setting the end date reports success.
                            if (Client.SetUnblockingEndDate(avm.Oem, unblockEndDate))
                                Client.ResetLicenceChange(avm.Oem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens a file dialog filtered to .lic files, pre-filled with the current license path
        /// when that file still exists. On OK it stores the chosen path and tries to read the
        /// product key from it.
        /// </summary>
        private void BuyLicBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            ActivationViewModel avm = this.DataContext as ActivationViewModel;
            WinForms.OpenFileDialog ofd = new WinForms.OpenFileDialog();
            ofd.Filter = _resources["LicenseFilter"].ToString() + " (.lic)|*.lic";
            ofd.Multiselect = false;

            if (!string.IsNullOrEmpty(avm.LicenseFilePath) && System.IO.File.Exists(avm.LicenseFilePath))
            {
                // Splits the path at the last backslash. For "C:\Lic\a.lic" (length 12) the index
                // is 6, so the directory is "C:\Lic" and the file name takes 12-6-1=5 characters,
                // "a.lic".
                int indexOfSeparator = avm.LicenseFilePath.LastIndexOf("\\");
                // An index of -1 (no backslash) or 0 (leading backslash) falls through to the
                // user's Documents folder with no file preselected.
                if (indexOfSeparator > 0)
                {
                    ofd.InitialDirectory = avm.LicenseFilePath.Substring(0, indexOfSeparator);
                    ofd.FileName = avm.LicenseFilePath.Substring(indexOfSeparator + 1, avm.LicenseFilePath.Length - indexOfSeparator - 1);
                }
                else
                {
                    ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    ofd.FileName = string.Empty;
                }
            }
            else
            {
                ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                ofd.FileName = string.Empty;
            }

            WinForms.DialogResult result = ofd.ShowDialog();
            if (result == WinForms.DialogResult.OK)
            {
                // The path is updated even if reading the key fails; ProductKey then keeps its
                // previous value.
                avm.LicenseFilePath = ofd.FileName;
                try
                {
                    avm.ProductKey = UtilOps.GetKeyFromCustomPath("KLK", avm.LicenseFilePath);
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Builds the manual activation request and opens the default mail client with it
        /// Base64-encoded in the body, between BEGIN and END markers. Too large a request only
        /// shows a message and returns. Otherwise the license is copied, the third manual grid is
        /// shown, the request start date is recorded and the registration description is saved with
        /// error "0".
        /// </summary>
        private void SendEmailRequestButton_Click(object sender, RoutedEventArgs e)
        {
            XDocument xReq = GenerateActivationRequest();
            if (xReq != null)
            {
                // Base64 turns every 3 bytes into 4 characters, e.g. 300 bytes of UTF-8 XML become
                // 400 characters.
                string encReq = Convert.ToBase64String(Encoding.UTF8.GetBytes(xReq.ToString()));
                // GenerateActivationRequest has already tried to shrink the request below this
                // same limit; this check catches a request that is still too long.
                if (encReq.Length > (3 * MAX_REQUEST_LENGTH / 4))
                {
                    MessageBoxWindow messageBox = new MessageBoxWindow(MessageBoxWindow.MessageType.Info, MessageBoxWindow.BoxType.Ok)
                    {
                        MessageCaption = string.Format(_resources["ApplicationTitle"].ToString(), Assembly.GetEntryAssembly().GetName().Version.Major.ToString()),
                        MessageText = _resources["CannotSendEmailError"].ToString()
                    };
                    // Any failure while setting the icon or owner is swallowed so the message box
                    // is still shown.
                    try
                    {
                        messageBox.Icon = Icon;
                        messageBox.Owner = this;
                        messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    }
                    catch
                    { }
                    messageBox.ShowDialog();
                    return;
                }
                else
                {
                    StringBuilder sb = new StringBuilder();
                    // The subject and body are escaped with Uri.EscapeDataString so the line
                    // breaks and Base64 padding survive inside the mailto URI.
                    sb.Append("mailto:").Append((this.DataContext as ActivationViewModel).ManualActivationEmail)
                        .Append("?subject=").Append(Uri.EscapeDataString("Manual activation request"))
                        .Append("&Body=")
                        .Append(Uri.EscapeDataString("-----BEGIN ACTIVATION REQUEST-----\r\n" + encReq + "\r\n-----END ACTIVATION REQUEST-----"));
                    // UseShellExecute hands the mailto URI to the shell's registered mail handler;
                    // the Process object is disposed without waiting for that handler.
                    using (Process process = new Process())
                    {
                        process.StartInfo.FileName = sb.ToString();
                        process.StartInfo.UseShellExecute = true;
                        process.StartInfo.RedirectStandardOutput = false;
                        process.Start();
                    }

                }
            }
            OverwriteLicense();
            ManualActivationGrid2.Visibility = Visibility.Collapsed;
            ManualActivationGrid3.Visibility = Visibility.Visible;
            Client.AddStartDate((this.DataContext as ActivationViewModel).Oem, DateTime.UtcNow.ToString(), StartDateType.RequestManualActivation);
            this.SaveRegDescription("0");
        }

        /// <summary>
        /// Saves the generated request as an XML file the user chooses. The license copy, grid
        /// switch, start date and description save happen only when the save dialog returns OK, so
        /// cancelling leaves the window unchanged.
        /// </summary>
        private void SaveRequestButton_Click(object sender, RoutedEventArgs e)
        {
            XDocument xReq = GenerateActivationRequest();
            if (xReq != null)
            {
                WinForms.SaveFileDialog sfd = new WinForms.SaveFileDialog();
                sfd.Filter = _resources["ActivationFilter"].ToString() + " (.xml)|*.xml";
                sfd.FileName = "activation-request.xml";

                WinForms.DialogResult result = sfd.ShowDialog();
                if (result == WinForms.DialogResult.OK)
                {
                    xReq.Save(sfd.FileName);
                    OverwriteLicense();
                    ManualActivationGrid2.Visibility = Visibility.Collapsed;
                    ManualActivationGrid3.Visibility = Visibility.Visible;
                    Client.AddStartDate((this.DataContext as ActivationViewModel).Oem, DateTime.UtcNow.ToString(), StartDateType.RequestManualActivation);
                    this.SaveRegDescription("0");
                }
            }
        }

        /// <summary>
        /// Writes the registration fields and an error code, message and timestamp into the
        /// Activation section of the description INI file in the per-OEM folder. Defaults mean
        /// success: error "0" and an empty message.
        /// </summary>
        private void SaveRegDescription(string errorNr = "0", string errorMsg = "")
        {
            string descriptionPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Prilaria\\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + "\\" + (this.DataContext as ActivationViewModel).Oem + "\\";
            if (!System.IO.File.Exists(descriptionPath + ACTIVATION_DESC))
            {
                // File.Create returns an open stream; closing it at once frees the file so
                // IniParser can open it.
                System.IO.File.Create(descriptionPath + ACTIVATION_DESC).Close();
            }
            IniParser regSettings = new IniParser((descriptionPath + ACTIVATION_DESC), true);
            regSettings.AddSetting("Activation", "RegQuantity", (this.DataContext as ActivationViewModel).Quantity.ToString());
            regSettings.AddSetting("Activation", "RegFirstName", (this.DataContext as ActivationViewModel).FirstName);
            regSettings.AddSetting("Activation", "RegLastName", (this.DataContext as ActivationViewModel).LastName);
            regSettings.AddSetting("Activation", "RegCompany", (this.DataContext as ActivationViewModel).Company);
            regSettings.AddSetting("Activation", "RegEmail", (this.DataContext as ActivationViewModel).Email);
            regSettings.AddSetting("Activation", "RegComment", (this.DataContext as ActivationViewModel).Comments);
            regSettings.AddSetting("Activation", "ActError", errorNr);
            regSettings.AddSetting("Activation", "ActErrorMsg", errorMsg);
            // Seconds since the Unix epoch in UTC, truncated to an int by the cast.
            regSettings.AddSetting("Activation", "ActLastErrDate", ((int)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds)).ToString());
            regSettings.SaveSettings();
        }

        /// <summary>
        /// Acts only when no .act file exists and a license path was chosen. It copies the chosen
        /// license into the per-OEM folder, overwriting any existing copy and skipping the copy
        /// when the path is already that file. It then records the manual activation start once.
        /// </summary>
        private void OverwriteLicense()
        {
            ActivationViewModel avm = this.DataContext as ActivationViewModel;
            string strLocalLicenseFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Prilaria\\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + "\\" + (this.DataContext as ActivationViewModel).Oem + "\\" + (this.DataContext as ActivationViewModel).Oem + ".lic";
            if (!System.IO.File.Exists(strLocalLicenseFilePath.Substring(0, strLocalLicenseFilePath.Length - 4) + ".act") && avm.LicenseFilePath != "")
            {
                if (avm.LicenseFilePath != strLocalLicenseFilePath)
                    System.IO.File.Copy(avm.LicenseFilePath, strLocalLicenseFilePath, true);

                // DateTime.MinValue means no manual activation start is stored yet, so the start
                // date, the flag and the encrypted product key in the "Manual" registry value are
                // written only the first time.
                if (Client.GetManualActivationStartDate((this.DataContext as ActivationViewModel).Oem) == DateTime.MinValue)
                {
                    Client.AddStartDate((this.DataContext as ActivationViewModel).Oem, DateTime.UtcNow.ToString(), StartDateType.ManualActivation);
                    avm.ManualActivationStarted = true;
                    UtilOps.AddRegistryInfo("Manual", NovaCryptUtil.EncryptString((this.DataContext as ActivationViewModel).ProductKey, NovaCryptUtil.ENCRYPTION_PASSWORD));
                }
            }
        }

        /// <summary>
        /// Builds the XML activation request, or returns null after showing an information box when
        /// validation fails. Later activations need a non-empty .act file, whose sticker becomes
        /// OldSticker. The license file must be UTF-16 text whose first line is "SLIC#01" followed
        /// by Base64 license data and whose second line is a Base64 signature. When the SHA1/RSA
        /// signature verifies, the license's KLK value is sent as the sticker.
        /// </summary>
        private System.Xml.Linq.XDocument GenerateActivationRequest()
        {

            ActivationViewModel avm = this.DataContext as ActivationViewModel;
            string sticker = string.Empty;
            if (!avm.FirstActivation)
            {
                string licenseFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Prilaria\\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + "\\" + avm.Oem + "\\" + avm.Oem + ".act";
                // A later activation needs an existing .act file with at least one line, read as
                // UTF-16.
                if (!System.IO.File.Exists(licenseFilePath) || System.IO.File.ReadAllLines(licenseFilePath, Encoding.Unicode) == null || System.IO.File.ReadAllLines(licenseFilePath, Encoding.Unicode).Count() == 0)
                {
                    MessageBoxWindow m = new MessageBoxWindow(MessageBoxWindow.MessageType.Info, MessageBoxWindow.BoxType.Ok)
                    {
                        MessageCaption = string.Format(_resources["ApplicationTitle"].ToString(), Assembly.GetEntryAssembly().GetName().Version.Major.ToString()),
                        MessageText = _resources["InvalidActivationFileMessage"].ToString()
                    };
                    try
                    {
                        m.Icon = Icon;
                        m.Owner = this;
                        m.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    }
                    catch
                    { }
                    m.ShowDialog();
                    return null;
                }
                try
                {
                    // If the sticker cannot be read, it stays empty and an empty OldSticker
                    // element is sent.
                    sticker = UtilOps.GetKey(avm.Oem, "StickerCode", FileType.ACT);
                }
                catch
                { }
            }
            // A first activation cannot proceed without a chosen license file.
            if (avm.LicenseFilePath == string.Empty && avm.FirstActivation)
            {
                MessageBoxWindow m = new MessageBoxWindow(MessageBoxWindow.MessageType.Info, MessageBoxWindow.BoxType.Ok)
                {
                    MessageCaption = string.Format(_resources["ApplicationTitle"].ToString(), Assembly.GetEntryAssembly().GetName().Version.Major.ToString()),
                    MessageText = _resources["NoLicFileErrorMessage"].ToString()
                };
                try
                {
                    m.Icon = Icon;
                    m.Owner = this;
                    m.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                catch
                { }
                m.ShowDialog();
                return null;
            }
            // The trimmed product key is the sticker fallback; it is replaced only by a KLK value
            // from a license whose signature verifies.
            string oemid = avm.ProductKey.Trim();
            string[] licLines = null;
            try
            {
                licLines = System.IO.File.ReadAllLines(avm.LicenseFilePath, Encoding.Unicode);
                // Any first line not starting with "SLIC#" is rejected, and a "SLIC#" line is then
                // rejected unless it starts with "SLIC#01".
                if (!licLines[0].StartsWith("SLIC#"))
                {
                    MessageBoxWindow m = new MessageBoxWindow(MessageBoxWindow.MessageType.Info, MessageBoxWindow.BoxType.Ok)
                    {
                        MessageCaption = string.Format(_resources["ApplicationTitle"].ToString(), Assembly.GetEntryAssembly().GetName().Version.Major.ToString()),
                        MessageText = _resources["InvalidLicFileErrorMessage"].ToString()
                    };
                    try
                    {
                        m.Icon = Icon;
                        m.Owner = this;
                        m.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    }
                    catch
                    { }
                    m.ShowDialog();
                    return null;
                }
                else
                {
                    if (!licLines[0].StartsWith("SLIC#01"))
                    {
                        MessageBoxWindow m = new MessageBoxWindow(MessageBoxWindow.MessageType.Info, MessageBoxWindow.BoxType.Ok)
                        {
                            MessageCaption = string.Format(_resources["ApplicationTitle"].ToString(), Assembly.GetEntryAssembly().GetName().Version.Major.ToString()),
                            MessageText = _resources["InvalidLicFileErrorMessage"].ToString()
                        };
                        try
                        {
                            m.Icon = Icon;
                            m.Owner = this;
                            m.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        }
                        catch
                        { }
                        m.ShowDialog();
                        return null;
                    }
                    // Removes the 7 characters of "SLIC#01", so "SLIC#01xyz" becomes "xyz",
                    // leaving only the Base64 payload.
                    licLines[0] = licLines[0].Substring(7);
                }
            }
            catch
            {
                // Any exception while reading or checking the file, such as a missing file or an
                // empty file (licLines[0] then throws), shows the same invalid-license message.
                MessageBoxWindow m = new MessageBoxWindow(MessageBoxWindow.MessageType.Info, MessageBoxWindow.BoxType.Ok)
                {
                    MessageCaption = string.Format(_resources["ApplicationTitle"].ToString(), Assembly.GetEntryAssembly().GetName().Version.Major.ToString()),
                    MessageText = _resources["InvalidLicFileErrorMessage"].ToString()
                };
                try
                {
                    m.Icon = Icon;
                    m.Owner = this;
                    m.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                catch
                { }
                m.ShowDialog();
                return null;
            }
            if (licLines == null || licLines.Count() == 0)
            {
                MessageBoxWindow m = new MessageBoxWindow(MessageBoxWindow.MessageType.Info, MessageBoxWindow.BoxType.Ok)
                {
                    MessageCaption = string.Format(_resources["ApplicationTitle"].ToString(), Assembly.GetEntryAssembly().GetName().Version.Major.ToString()),
                    MessageText = _resources["InvalidLicFileErrorMessage"].ToString()
                };
                try
                {
                    m.Icon = Icon;
                    m.Owner = this;
                    m.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                catch
                { }
                m.ShowDialog();
                return null;
            }

            // The first line decodes to UTF-8 license text, which is re-encoded to bytes below as
            // the data the signature is checked against.
            string decodedLicInfo = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(licLines[0]));

            UTF8Encoding myEncoder = new UTF8Encoding();
            byte[] licInfo = myEncoder.GetBytes(decodedLicInfo);
            byte[] signature = Convert.FromBase64String(licLines[1]);
            // The public key comes from Cryptography.DecodeRSAPublicKey. Init(false, ...) puts the
            // signer in verify mode, and BlockUpdate feeds the license bytes before
            // VerifySignature compares them with the second line.
            RsaKeyParameters publicKey = Cryptography.DecodeRSAPublicKey();
            ISigner signer = SignerUtilities.GetSigner("Sha1WithRSAEncryption");

            signer.Init(false, publicKey);
            signer.BlockUpdate(licInfo, 0, licInfo.Length);

            bool verifies = signer.VerifySignature(signature);

            // If verification fails, no message is shown and the request keeps the trimmed product
            // key as its sticker.
            if (verifies)
            {
                StringReader sr = new StringReader(decodedLicInfo);
                bool foundOemId = false;
                string fileLine = sr.ReadLine();
                while (fileLine != null)
                {
                    // Takes the first line starting with "KLK" and uses the trimmed text after its
                    // first '=', e.g. "KLK = 1234" gives "1234".
                    if (fileLine.StartsWith("KLK"))
                    {
                        oemid = fileLine.Substring(fileLine.IndexOf('=') + 1).Trim();
                        foundOemId = true;
                        break;
                    }
                    fileLine = sr.ReadLine();
                }
                // A verified license without a KLK line is rejected as invalid.
                if (!foundOemId)
                {
                    MessageBoxWindow m = new MessageBoxWindow(MessageBoxWindow.MessageType.Info, MessageBoxWindow.BoxType.Ok)
                    {
                        MessageCaption = string.Format(_resources["ApplicationTitle"].ToString(), Assembly.GetEntryAssembly().GetName().Version.Major.ToString()),
                        MessageText = _resources["InvalidLicFileErrorMessage"].ToString()
                    };
                    try
                    {
                        m.Icon = Icon;
                        m.Owner = this;
                        m.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    }
                    catch
                    { }
                    m.ShowDialog();
                    return null;
                }
                sr.Close();
            }
            string hwid = UtilOps.GetHardwareId();
            // 0 marks a first activation and 1 a later check, sent as IsReccurentCheck.
            int isReccurentCheck = avm.FirstActivation ? 0 : 1;
            // The request always allows the quantity to change ("1"), sends an empty
            // RegistrationName, and uses a fixed RegistrationSource so requests built here can be
            // told apart from online calls.
            XDocument xRequest = new XDocument(
                new XDeclaration("1.0", "utf-8", "yes"),
                new XElement("ActivationRequest",
                new XElement("Sticker", oemid),
                new XElement("OEMID", avm.Oem),
                new XElement("HWID", hwid),
                new XElement("Quantity", avm.Quantity.ToString()), // Add the quantity element
                new XElement("CanModifyQuantity", "1"),
                new XElement("OldSticker", sticker),
                new XElement("RegistrationInfo",
                   new XElement("RegistrationName",""),
                   new XElement("RegistrationFirstName", avm.FirstName),
                   new XElement("RegistrationLastName", avm.LastName),
                   new XElement("RegistrationEmail", avm.Email),
                   new XElement("RegistrationCompanyName", avm.Company),
                   new XElement("RegistrationComments", avm.Comments),
                   new XElement("RegistrationSource", "GenerateActivationRequest"),
                   new XElement("SKU", UtilOps.GetSystemDescription()),
                   new XElement("Version", UtilOps.GetProductVersion())
                       ),
                   new XElement("IsReccurentCheck", isReccurentCheck.ToString())
                ));
            // Shrinks the request in steps until its Base64 form fits three quarters of
            // MAX_REQUEST_LENGTH: first SKU becomes the machine name, then comments are cleared,
            // then SKU is cleared. Each step runs only if the size is still over the limit.
            if (Convert.ToBase64String(Encoding.UTF8.GetBytes(xRequest.ToString())).Length > (3 * MAX_REQUEST_LENGTH / 4))
            {
                xRequest.Root.Element("RegistrationInfo").Element("SKU").Value = System.Environment.MachineName;
            }
            if (Convert.ToBase64String(Encoding.UTF8.GetBytes(xRequest.ToString())).Length > (3 * MAX_REQUEST_LENGTH / 4))
            {
                xRequest.Root.Element("RegistrationInfo").Element("RegistrationComments").Value = string.Empty;
            }
            if (Convert.ToBase64String(Encoding.UTF8.GetBytes(xRequest.ToString())).Length > (3 * MAX_REQUEST_LENGTH / 4))
            {
                xRequest.Root.Element("RegistrationInfo").Element("SKU").Value = string.Empty;
            }
            // The returned request may still exceed the limit; SendEmailRequestButton_Click checks
            // it again, while SaveRequestButton_Click saves it regardless.
            return xRequest;
        }
    }
}
