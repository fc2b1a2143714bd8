/*
 * Builds the human-readable license summary shown in the activation window and drives automatic
 * activation from an ini file dropped into the product's per-OEM folder under
 * CommonApplicationData. GetLicensingInfoDescription reads everything from the ActivationViewModel
 * held in DataContext, plus the window's grace and reactivation fields, the localized _resources
 * dictionary and license keys fetched through UtilOps. SetLicenseInfoDescription pushes that text
 * into LicenseInfoTextBox. TryActivateLicense first calls ReadIniFile, which fills the view model.
 * It then either starts an online activation through ActivateButton_Click or validates an existing
 * license file for a manual activation. ReadRegistrationInfo separately reloads saved registration
 * details and the last activation error from the description ini.
 */
using System;
using System.Text;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.ServiceModel;
using System.Reflection;
using Telemetry;
using System.IO;
using System.Diagnostics;
using System.Security.Principal;
using System.IO.Pipes;
using Ops;
using ServiceClient.WAFService;
using System.Security.Cryptography;
using NovaPDFUtils.NovaCustomControls;
using System.Windows.Automation.Peers;
using NovaPDFUtils;
using System.Windows.Data;
using System.Windows.Threading;
using CryptUtil;


namespace ActivationClientLibrary
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, Telemetry.IAppData
    {
        /// <summary>
        /// Assembles the text block section by section: product line, key and quantity, license
        /// kind, activation status, user details, computer code, and two status lines. Each section
        /// appends to the same string, so the order of the blocks below is the order on screen.
        /// </summary>
        public string GetLicensingInfoDescription()
        {
            ActivationViewModel viewModel = this.DataContext as ActivationViewModel;
            string info = String.Empty;

            // LicenseType values 1, 2 and 3 add a site, country or worldwide suffix to the edition
            // name. Any other value leaves the edition as it is.
            string license = viewModel.Edition;
            if (viewModel.LicenseType == 1) license += " " + _resources["SiteLicense"].ToString();
            else if (viewModel.LicenseType == 2) license += " " + _resources["CountryLicense"].ToString();
            if (viewModel.LicenseType == 3) license += " " + _resources["WorldwideLicense"].ToString();

            // Only the Major.Minor.Build parts of the entry assembly's version are printed; the
            // revision is left out. A blank line follows the product line.
            info += productName + " " + license + " " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major + "." + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Minor + "." + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Build + Environment.NewLine + Environment.NewLine;
            // The key line is skipped for trial, unknown, blocked, unlicensed-magazine and
            // magazine-with-trial states, where no purchased key applies.
            if (viewModel.State != States.ActiveTrial && viewModel.State != States.ExpiredCurrentTrial && viewModel.State != States.Unknown && viewModel.State != States.ExpiredOldTrial && viewModel.State != States.BlockedHDWID 
                && viewModel.State != States.BlockedKey && viewModel.State != States.UnlicensedMagazine && viewModel.State != States.MagazineWithOtherActiveTrial)
            { 
                info += _resources["KeyLabel"].ToString() + ": " + viewModel.ProductKey + Environment.NewLine;
            }
            // Uses the same state filter as the key line, so the quantity line appears exactly
            // when the key line does.
            if (viewModel.State != States.ActiveTrial && viewModel.State != States.ExpiredCurrentTrial && viewModel.State != States.Unknown && viewModel.State != States.ExpiredOldTrial && viewModel.State != States.BlockedHDWID 
                && viewModel.State != States.BlockedKey && viewModel.State != States.UnlicensedMagazine && viewModel.State != States.MagazineWithOtherActiveTrial)
            { 
                // License types 1 to 3 print the localized "unlimited" text instead of the numeric
                // Quantity.
                if (viewModel.LicenseType >= 1 && viewModel.LicenseType <= 3)
                {
                    info += _resources["QuantityLabel"].ToString() + ": " + _resources["UnlimitedLabel"].ToString() + Environment.NewLine;
                }
                else
                {
                    info += _resources["QuantityLabel"].ToString() + ": " + viewModel.Quantity + Environment.NewLine;
                }
            }

            // The label is always written here, and exactly one of the branches below supplies its
            // value.
            info += _resources["LicenseLabel"].ToString() + ": ";

            if (viewModel.State == States.Unknown || viewModel.State == States.ExpiredOldTrial || viewModel.State == States.UnlicensedMagazine)
            {
                info += _resources["NoneLabel"].ToString() + Environment.NewLine + Environment.NewLine;
            }
            else if (viewModel.State == States.BlockedKey || viewModel.State == States.BlockedHDWID)
            {
                info += _resources["UnknownLabel"].ToString() + Environment.NewLine + Environment.NewLine;
            }
            else if (viewModel.State == States.BlacklistedLicense)
            {
                // If ErrorDate cannot be parsed as a date, the empty catch leaves days at 0. The
                // blacklist line is then still written.
                int days = 0;
                try { days = DateTime.Now.Subtract(Convert.ToDateTime(viewModel.ErrorDate)).Days; }
                catch { }
                info += _resources["InvalidLabel"].ToString() + ". " + string.Format(_resources["BlacklistedOnLabel"].ToString(), viewModel.ErrorDate, days) + Environment.NewLine + Environment.NewLine;
            }
            else if (viewModel.State == States.ActiveTrial || viewModel.State == States.MagazineWithOtherActiveTrial || viewModel.State == States.ExpiredCurrentTrial)
            {
                if (!viewModel.Expired)
                {
                    // TimeSpan.Days truncates, so an expiry 10 hours away gives 0. The next line
                    // shows that as 1 so a trial still running never reads "0 days left".
                    int days = viewModel.ExpirationDate.Subtract(DateTime.Now).Days;
                    if (days == 0) days++;
                    info += _resources["TrialLabel"].ToString() + ". " + string.Format(_resources["ExpiresOnLabel"].ToString(), viewModel.ExpirationDate.ToString("yyyy MMMM dd"), days) + Environment.NewLine;
                }
                else
                {
                    // For an expired trial, the number of whole days since ExpirationDate is
                    // passed as the second format argument.
                    int days = DateTime.Now.Subtract(viewModel.ExpirationDate).Days;
                    info += _resources["TrialLabel"].ToString() + ". " + string.Format(_resources["ExpiredOnLabel"].ToString(), viewModel.ExpirationDate.ToString("yyyy MMMM dd"), days) + Environment.NewLine;
                }
            }
            else
            {
                // The "KED" key from the license file decides the kind of license. An empty value
                // on a state other than ExpiredLicense means permanent. Otherwise the value is
                // parsed as a Windows file time, in 100-nanosecond ticks since 1601 UTC, and
                // treated as the expiry date.
                string period = UtilOps.GetKey(viewModel.Oem, "KED", FileType.License, null);
                if (String.IsNullOrEmpty(period) && viewModel.State != States.ExpiredLicense)
                {
                    info += _resources["PermanentLabel"].ToString() + Environment.NewLine;
                }
                else if (viewModel.Expired)
                {
                    // Counts whole days elapsed since the expiry date decoded from the "KED"
                    // value.
                    int days = DateTime.Now.Subtract(DateTime.SpecifyKind(DateTime.FromFileTimeUtc(Convert.ToInt64(period)), DateTimeKind.Utc)).Days;
                    info += _resources["TemporaryLabel"].ToString() + ". " + string.Format(_resources["ExpiredOnLabel"].ToString(), DateTime.SpecifyKind(DateTime.FromFileTimeUtc(Convert.ToInt64(period)), DateTimeKind.Utc).ToString("yyyy MMMM dd"), days) + Environment.NewLine;
                }
                else
                {
                    // Counts whole days remaining until the expiry date decoded from the "KED"
                    // value.
                    int days = DateTime.SpecifyKind(DateTime.FromFileTimeUtc(Convert.ToInt64(period)), DateTimeKind.Utc).Subtract(DateTime.Now).Days;
                    info += _resources["TemporaryLabel"].ToString() + ". " + string.Format(_resources["ExpiresOnLabel"].ToString(), DateTime.SpecifyKind(DateTime.FromFileTimeUtc(Convert.ToInt64(period)), DateTimeKind.Utc).ToString("yyyy MMMM dd"), days) + Environment.NewLine;
                } 
            }

            // The activation status line is produced only when the view model reports an
            // activation. Each state below writes its own label and date detail.
            if (viewModel.HasActivation)
            {
                if (viewModel.State == States.LicenseIncomplete)
                {
                    // Remaining days equal the grace constant minus the days since manual
                    // activation started. For example, a 30-day grace and a start 10 days ago show
                    // 20 days, with the deadline printed as start plus the grace.
                    DateTime startDate = Client.GetManualActivationStartDate(viewModel.Oem);
                    info += _resources["ActivationLabel"].ToString() + ": " + _resources["IncompleteLabel"].ToString() + ". " + string.Format(_resources["ExpiresOnLabel"].ToString(), startDate.AddDays(MANUAL_ACTIVATION_GRACE_PERIOD).ToString("yyyy MMMM dd"), MANUAL_ACTIVATION_GRACE_PERIOD - DateTime.Now.Subtract(startDate).Days);
                }
                else if (viewModel.State == States.GraceExpiredLicenseIncomplete)
                {
                    info += _resources["ActivationLabel"].ToString() + ": " + _resources["IncompleteLabel"].ToString();
                }
                else if (viewModel.State == States.ActiveLicense)
                {
                    // For an active license, the window-level flags choose the wording.
                    // gracePeriodLicense takes precedence over mustReactivateLicense, and with
                    // neither set the activation is shown as valid.
                    if (this.gracePeriodLicense)
                    {
                        info += _resources["ActivationLabel"].ToString() + ": " + _resources["WarningLabel"].ToString() + ". ";
                    }
                    else if (this.mustReactivateLicense)
                    {
                        info += _resources["ActivationLabel"].ToString() + ": " + _resources["ErrorLabel"].ToString() + ". ";
                    }
                    else
                    {
                        info += _resources["ActivationLabel"].ToString() + ": " + _resources["ValidLabel"].ToString() + ". ";
                    }

                    // Date details are added only when a recurrent check date is set and the "KOV"
                    // license key equals "1".
                    if (viewModel.ReccurentCheck != DateTime.MinValue && UtilOps.GetKey(viewModel.Oem, "KOV", FileType.License, null) == "1")
                    {
                        if (this.gracePeriodLicense)
                        {
                            // If the <Oem>.act file exists, the dates come from ReccurentCheck and
                            // the view model's GracePeriod. Otherwise they are derived from the
                            // registry registration date plus SECRET_KEY_REC_CHECK, and the
                            // reactivation deadline adds SECRET_KEY_GRACE_PERIOD on top.
                            if (System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Prilaria\novaPDF " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major + @"\" + viewModel.Oem + @"\" + viewModel.Oem + ".act"))
                            {
                                info += string.Format(_resources["ExpiredOnLabel"].ToString(), viewModel.ReccurentCheck.ToString("yyyy MMMM dd"), DateTime.Now.Subtract(viewModel.ReccurentCheck).Days) + ". " + string.Format(_resources["MustReactivateLabel"].ToString(), viewModel.ReccurentCheck.AddDays(viewModel.GracePeriod).Subtract(DateTime.Now).Days);
                            }
                            else
                            {
                                // The registry value is read as a file-time tick count and
                                // converted to a UTC DateTime before the constants are added.
                                DateTime regDate = DateTime.FromFileTimeUtc(Convert.ToInt64(UtilOps.GetRegInfoFromRegistry(RegistrationRegInfo.RegistrationDate)));
                                info += string.Format(_resources["ExpiredOnLabel"].ToString(), regDate.AddDays(SECRET_KEY_REC_CHECK).ToString("yyyy MMMM dd"), DateTime.Now.Subtract(regDate.AddDays(SECRET_KEY_REC_CHECK)).Days) + ". " + string.Format(_resources["MustReactivateLabel"].ToString(), regDate.AddDays(SECRET_KEY_REC_CHECK + SECRET_KEY_GRACE_PERIOD).Subtract(DateTime.Now).Days);
                            }
                        }
                        else if (this.mustReactivateLicense)
                        {
                            if (System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Prilaria\novaPDF " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major + @"\" + viewModel.Oem + @"\" + viewModel.Oem + ".act"))
                            {
                                // In the must-reactivate case, only the expiry date and the days
                                // since it are shown, with no reactivation countdown.
                                info += string.Format(_resources["ExpiredOnLabel"].ToString(), viewModel.ReccurentCheck.ToString("yyyy MMMM dd"), DateTime.Now.Subtract(viewModel.ReccurentCheck).Days);
                            }
                            else
                            {
                                DateTime regDate = DateTime.FromFileTimeUtc(Convert.ToInt64(UtilOps.GetRegInfoFromRegistry(RegistrationRegInfo.RegistrationDate)));
                                info += string.Format(_resources["ExpiredOnLabel"].ToString(), regDate.AddDays(SECRET_KEY_REC_CHECK).ToString("yyyy MMMM dd"), DateTime.Now.Subtract(regDate.AddDays(SECRET_KEY_REC_CHECK)).Days);
                            }
                        }
                        else if (this.hasReccurentCheck != "0" && this.strictReccurentCheck != STRICT_REC_IGNORE)
                        {
                            // Days until the next check use the same truncation, so a check later
                            // today shows 0.
                            info += string.Format(_resources["NextCheckLabel"].ToString(), viewModel.ReccurentCheck.ToString("yyyy MMMM dd"), viewModel.ReccurentCheck.Subtract(DateTime.Now).Days);
                        }
                    }
                }
                else if (viewModel.State == States.GracePeriodLicense)
                {
                    // This produces the same text as the grace branch of ActiveLicense, but is
                    // chosen by the state itself rather than by the gracePeriodLicense field.
                    info += _resources["ActivationLabel"].ToString() + ": " + _resources["WarningLabel"].ToString() + ". ";

                    // Uses the same .act file test as above to choose between the ReccurentCheck
                    // date and the registry-based date.
                    if (System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Prilaria\novaPDF " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major + @"\" + viewModel.Oem + @"\" + viewModel.Oem + ".act"))
                    {
                        info += string.Format(_resources["ExpiredOnLabel"].ToString(), viewModel.ReccurentCheck.ToString("yyyy MMMM dd"), DateTime.Now.Subtract(viewModel.ReccurentCheck).Days) + ". " + string.Format(_resources["MustReactivateLabel"].ToString(), viewModel.ReccurentCheck.AddDays(viewModel.GracePeriod).Subtract(DateTime.Now).Days);
                    }
                    else
                    {
                        DateTime regDate = DateTime.FromFileTimeUtc(Convert.ToInt64(UtilOps.GetRegInfoFromRegistry(RegistrationRegInfo.RegistrationDate)));
                        info += string.Format(_resources["ExpiredOnLabel"].ToString(), regDate.AddDays(SECRET_KEY_REC_CHECK).ToString("yyyy MMMM dd"), DateTime.Now.Subtract(regDate.AddDays(SECRET_KEY_REC_CHECK)).Days) + ". " + string.Format(_resources["MustReactivateLabel"].ToString(), regDate.AddDays(SECRET_KEY_REC_CHECK + SECRET_KEY_GRACE_PERIOD).Subtract(DateTime.Now).Days);
                    }
                }
                else if (viewModel.State == States.MustReactivateLicense)
                {
                    // Same output as the mustReactivateLicense branch of ActiveLicense: an error
                    // label plus the expiry date and the days since it.
                    info += _resources["ActivationLabel"].ToString() + ": " + _resources["ErrorLabel"].ToString() + ". ";
                    // The <Oem>.act file test again selects the stored check date or the
                    // registry-derived one.
                    if (System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Prilaria\novaPDF " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major + @"\" + viewModel.Oem + @"\" + viewModel.Oem + ".act"))
                    {
                        info += string.Format(_resources["ExpiredOnLabel"].ToString(), viewModel.ReccurentCheck.ToString("yyyy MMMM dd"), DateTime.Now.Subtract(viewModel.ReccurentCheck).Days);
                    }
                    else
                    {
                        DateTime regDate = DateTime.FromFileTimeUtc(Convert.ToInt64(UtilOps.GetRegInfoFromRegistry(RegistrationRegInfo.RegistrationDate)));
                        info += string.Format(_resources["ExpiredOnLabel"].ToString(), regDate.AddDays(SECRET_KEY_REC_CHECK).ToString("yyyy MMMM dd"), DateTime.Now.Subtract(regDate.AddDays(SECRET_KEY_REC_CHECK)).Days);
                    }
                }
                else if (viewModel.State == States.ErrorLicense)
                {
                    // If ErrorDate fails to parse, the catch swallows the exception. The
                    // "Activation: Error." prefix, already appended by the first statement, stays
                    // without a message or date.
                    try
                    {
                        info += _resources["ActivationLabel"].ToString() + ": " + _resources["ErrorLabel"].ToString() + ". ";
                        // Shows the stored server error message, then the date of the first failed
                        // attempt and the days since then.
                        info += viewModel.ErrorMessage + ". " + string.Format(_resources["TryingSinceLabel"].ToString(), Convert.ToDateTime(viewModel.ErrorDate).ToString("yyyy MMMM dd"), DateTime.Now.Subtract(Convert.ToDateTime(viewModel.ErrorDate)).Days);
                    }
                    catch { }
                }
            }
            // Always appended, so the user section below is separated by a blank line even when no
            // activation text was written.
            info += Environment.NewLine + Environment.NewLine;

            if (viewModel.HasActivation)
            {
                // User details are listed only for the licensed states named here; trial, unknown
                // and blocked states never show them.
                if (viewModel.State == States.ExpiredLicense || viewModel.State == States.BlacklistedLicense || viewModel.State == States.LicenseIncomplete || viewModel.State == States.GraceExpiredLicenseIncomplete ||
                    viewModel.State == States.ActiveLicense || viewModel.State == States.GracePeriodLicense || viewModel.State == States.ExpiredLicense || viewModel.State == States.ErrorLicense || viewModel.State == States.ActiveLicenseMagazine)
                {
                    // When both names are empty, one "not available" replaces the whole name.
                    // Otherwise each missing half is replaced on its own.
                    if (String.IsNullOrEmpty(viewModel.FirstName) && String.IsNullOrEmpty(viewModel.LastName))
                    {
                        info += _resources["UsernameLabel"].ToString() + ": " + _resources["NotAvailableLabel"].ToString() + Environment.NewLine;
                    }
                    else
                    {
                        info += _resources["UsernameLabel"].ToString() + ": " + (String.IsNullOrEmpty(viewModel.FirstName) ? _resources["NotAvailableLabel"].ToString() : viewModel.FirstName) + " " + (String.IsNullOrEmpty(viewModel.LastName) ? _resources["NotAvailableLabel"].ToString() : viewModel.LastName) + Environment.NewLine;
                    }
                    info += _resources["CompanyLabel"].ToString() + ": " + (String.IsNullOrEmpty(viewModel.Company) ? _resources["NotAvailableLabel"].ToString() : viewModel.Company) + Environment.NewLine;
                    info += _resources["EmailLabel"].ToString() + ": " + (String.IsNullOrEmpty(viewModel.Email) ? _resources["NotAvailableLabel"].ToString() : viewModel.Email) + Environment.NewLine;
                    // Comments is written as stored, without the "not available" substitution used
                    // for the other fields.
                    info += _resources["CommentLabel"].ToString() + ": " + viewModel.Comments + Environment.NewLine + Environment.NewLine;
                }
            }

            string sCode = string.Empty;
            // If no computer code is cached yet, GetHardwareId is asked to produce one. The code
            // is checked again afterwards because it may still be empty, in which case the
            // computer code line stays blank.
            if (UtilOps.ComputerCode == null || UtilOps.ComputerCode == string.Empty)
            {
                UtilOps.GetHardwareId();
            }

            if (UtilOps.ComputerCode != string.Empty && UtilOps.ComputerCode != null)
            {
                // The displayed code is a CRC32 of the UTF-8 computer code, not the raw hardware
                // id.
                Ops.Crc32 crc32 = new Ops.Crc32();
                byte[] hash = crc32.ComputeHash(UTF8Encoding.UTF8.GetBytes(UtilOps.ComputerCode));
                String hashCode = "";

                foreach (byte b in hash)
                {
                    // Each hash byte becomes two hex digits, so a 4-byte hash gives an 8-character
                    // string.
                    hashCode += b.ToString("x2").ToLower();
                }

                // Splits the hex string into upper-cased groups of four, each followed by a dash.
                // Any tail shorter than four characters is dropped. For example, "1a2b3c4d"
                // becomes "1A2B-3C4D-".
                while (hashCode.Length >= 4)
                {
                    sCode += hashCode.Substring(0, 4).ToUpper() + "-";
                    hashCode = hashCode.Substring(4);
                }
            }

            // Removes the trailing dash left by the loop, so "1A2B-3C4D-" becomes "1A2B-3C4D".
            if (sCode.EndsWith("-"))
            {
                sCode = sCode.Substring(0, sCode.Length - 1);
            }

            info += _resources["ComputerCodeLabel"].ToString() + ": " + (sCode) + Environment.NewLine;
            // The machine name is printed as reported by the environment, followed by a blank line
            // before the status messages.
            info += _resources["ComputerNameLabel"].ToString() + ": " + (Environment.MachineName) + Environment.NewLine + Environment.NewLine;

            {//add notification messages
                // Reuses the two status converters from the window's bindings. Each is called
                // directly with only the state, and the results become the final two lines.
                IValueConverter converter = new FirstStatusConverter();
                info += converter.Convert(viewModel.State, null, null, null) + Environment.NewLine;

                converter = new SecondStatusConverter();
                info += converter.Convert(viewModel.State, null, null, null);                
            }

            return info;
        }

        /// <summary>
        /// Writes the summary into the text box; as a WPF control it must be updated on the
        /// window's UI thread.
        /// </summary>
        public void SetLicenseInfoDescription()
        {
            LicenseInfoTextBox.Text = GetLicensingInfoDescription();
        }

        /// <summary>
        /// Loads key, quantity, contact details, secret and proxy settings from the activation ini
        /// into the view model and returns the product key. Any exception is logged and yields
        /// null, so a parse failure anywhere, such as an unreadable Port, discards the whole read.
        /// </summary>
        private string ReadIniFile(String filePath)
        {
            try
            {
                ActivationViewModel viewModel = this.DataContext as ActivationViewModel;
                IniParser ini = new IniParser(filePath + ACTIVATION_INI, false);

                viewModel.ProductKey = ini.GetSetting("Activation", "Key");
                viewModel.Quantity = Convert.ToInt32(ini.GetSetting("Activation", "Quantity"));
                // When no key is given but a license file exists and its "KTR" key is not "1", the
                // requested quantity is capped by the "KLC" value. For example, an ini quantity of
                // 10 and a "KLC" of 5 give 5.
                if (String.IsNullOrEmpty(viewModel.ProductKey) == true && File.Exists(filePath + viewModel.Oem + ".lic") && UtilOps.GetKey(viewModel.Oem, "KTR", FileType.License) != "1")
                {
                    Int32 limit = Convert.ToInt32(UtilOps.GetKey(viewModel.Oem, "KLC", FileType.License));
                    try
                    {
                        if (viewModel.Quantity > limit) viewModel.Quantity = limit;
                    }
                    catch
                    {
                        viewModel.Quantity = limit;
                    }
                }
                viewModel.Comments = ini.GetSetting("Activation", "Comment");
                viewModel.FirstName = ini.GetSetting("Activation", "FirstName");
                viewModel.LastName = ini.GetSetting("Activation", "LastName");
                viewModel.Email = ini.GetSetting("Activation", "Email");
                viewModel.Company = ini.GetSetting("Activation", "Company");
                viewModel.SecretKey = ini.GetSetting("Activation", "Secret");

                String proxyUsed = ini.GetSetting("Proxy", "UseProxy");
                // Proxy data is created only when UseProxy is exactly "1". Authentication is
                // likewise required only when UseProxyAuth is exactly "1".
                if (String.IsNullOrEmpty(proxyUsed) == false && proxyUsed == "1")
                {
                    viewModel.ProxyData = new ServiceClient.WAFService.ProxyData
                    {
                        UseProxy = true,
                        Server = ini.GetSetting("Proxy", "Server"),
                        Port = Convert.ToInt32(ini.GetSetting("Proxy", "Port")),
                        RequireAuthentication = String.IsNullOrEmpty(ini.GetSetting("Proxy", "UseProxyAuth")) == false && ini.GetSetting("Proxy", "UseProxyAuth") == "1" ? true : false,
                        Username = ini.GetSetting("Proxy", "Username"),
                        Password = ini.GetSetting("Proxy", "Password")
                    };
                }

                return viewModel.ProductKey;
            }
            catch (Exception e)
            {
                ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "ReadActivationError: Error reading activation ini file - " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Reloads saved registration details and the last activation error from the description
        /// ini. Returns the error code when a nonzero one is stored. Returns -1 when the file is
        /// missing, when reading fails, or when no nonzero error code is present.
        /// </summary>
        private int ReadRegistrationInfo()
        {
            ActivationViewModel viewModel = this.DataContext as ActivationViewModel;

            string filePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Prilaria\novaPDF " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major + @"\" + viewModel.Oem + @"\";
            if (File.Exists(filePath + ACTIVATION_DESC))
            {
                try
                {
                    IniParser ini = new IniParser(filePath + ACTIVATION_DESC, true);

                    try { 
                        String qty = ini.GetSetting("Activation", "RegQuantity");
                        // A missing, "0" or unparsable quantity falls back to 1.
                        if (String.IsNullOrEmpty(qty) == false && qty != "0")
                        {
                            viewModel.Quantity = Convert.ToInt32(qty);
                        }
                        else viewModel.Quantity = 1;
                    }
                    catch 
                    {
                        viewModel.Quantity = 1;
                    }

                    viewModel.Comments = ini.GetSetting("Activation", "RegComment");
                    viewModel.FirstName = ini.GetSetting("Activation", "RegFirstName");
                    viewModel.LastName = ini.GetSetting("Activation", "RegLastName");
                    viewModel.Email = ini.GetSetting("Activation", "RegEmail");
                    viewModel.Company = ini.GetSetting("Activation", "RegCompany");

                    String errorCode = ini.GetSetting("Activation", "ActError");
                    // A stored "0" leaves ErrorCode untouched, while an empty value resets it to
                    // 0. Both cases fall through to return -1.
                    if (String.IsNullOrEmpty(errorCode) == false && errorCode != "0")
                    {
                        viewModel.ErrorCode = Convert.ToInt32(errorCode);
                        // Error code 40 is recorded without loading its message or date.
                        if (viewModel.ErrorCode != 40)
                        {
                            viewModel.ErrorMessage = ini.GetSetting("Activation", "ActErrorMsg");
                            try
                            {
                                int value = Convert.ToInt32(ini.GetSetting("Activation", "ActLastErrDate"));
                                // ActLastErrDate holds Unix seconds. For example, 86400 becomes
                                // 1970-01-02 00:00 UTC, then local time, stored as a string. A bad
                                // value leaves ErrorDate unchanged.
                                viewModel.ErrorDate = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc).AddSeconds((double)value).ToLocalTime().ToString();
                            }
                            catch
                            {
                            }
                        }
                        return viewModel.ErrorCode;
                    }
                    else if (String.IsNullOrEmpty(errorCode) == true)
                    {
                        viewModel.ErrorCode = 0;
                    }
                }
                catch (Exception e)
                {
                    ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "ReadActivationError: Error reading activation ini file - " + e.Message);
                    return -1;
                }
            }
            return -1;
        }

        /// <summary>
        /// Runs only when the activation ini exists. A key in it triggers online activation.
        /// Without a key, an existing license file is checked for manual activation. The ini is
        /// deleted on both paths, so it is consumed once.
        /// </summary>
        public void TryActivateLicense()
        {
            ActivationViewModel viewModel = this.DataContext as ActivationViewModel;

            string filePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Prilaria\novaPDF " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major + @"\" + viewModel.Oem + @"\";

            if (File.Exists(filePath + ACTIVATION_INI)) //try to parse the file and do the activation
            {
                // ReadIniFile must run first. It fills ProductKey, the contact fields and
                // ProxyData, which both the online and the manual paths below read.
                String key = ReadIniFile(filePath);
                if (String.IsNullOrEmpty(key) == false) //try the online activation
                {
                    // Setting OnlineAutoActivation before the direct call to ActivateButton_Click
                    // marks the activation as automatic. The call is made with null sender and
                    // arguments.
                    this.OnlineAutoActivation = true;                    
                    if (viewModel.ProxyData != null && viewModel.ProxyData.UseProxy == true)
                    {
                        // Proxy settings are applied to the client before the activation request
                        // so that request can use them.
                        Client.SetProxySettings(viewModel.Oem, viewModel.ProxyData);
                    }
                    ActivateButton_Click(null, null);
                    DeleteFile(filePath + ACTIVATION_INI);

                    return;                    
                }

                // Manual activation needs a license file whose "KTR" key is not "1" and whose
                // "KOV" key is "1".
                if (File.Exists(filePath + viewModel.Oem + ".lic") && UtilOps.GetKey(viewModel.Oem, "KTR", FileType.License) != "1" && UtilOps.GetKey(viewModel.Oem, "KOV", FileType.License) == "1") //try the manual activation
                {
                    if (UtilOps.ValidLicense(viewModel.Oem, null)) //is valid.lic 
                    {
                        // The product key is taken from the "KLK" value of the validated license
                        // file, replacing any key read from the ini.
                        viewModel.ProductKey = UtilOps.GetKey(viewModel.Oem, "KLK", FileType.License);
                        // Completes the activation only when first name, last name and email were
                        // supplied and ValidSecretKey succeeds. It then removes the old .act file,
                        // adds validation info and saves a description with error code "0".
                        if (String.IsNullOrEmpty(viewModel.FirstName) == false && String.IsNullOrEmpty(viewModel.LastName) == false && String.IsNullOrEmpty(viewModel.Email) == false && ValidSecretKey())
                        {
                            DeleteFile(filePath + viewModel.Oem + ".act");
                            AddValidationInfo(false);
                            SaveRegDescription("0", "");
                        }
                        else if (!ForceSilent)
                        {
                            // Incomplete or invalid ini data is reported in a dialog unless
                            // ForceSilent is set.
                            MessageBoxWindow cc = new MessageBoxWindow(MessageBoxWindow.MessageType.Important, MessageBoxWindow.BoxType.Ok)
                            {
                                MessageCaption = String.Format(_resources["ApplicationTitle"].ToString(), System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major),
                                MessageText = _resources["InvalidIniData"].ToString()
                                
                            };
                            // Failures while attaching the icon and owner are ignored, so the
                            // dialog is still shown modally.
                            try
                            {
                                cc.Icon = this.Icon;
                                cc.Owner = this;
                                cc.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            }
                            catch
                            {
                            }
                            cc.ShowDialog();
                        }
                    }
                    else //is not valid
                    {
                        // A license file that fails validation is deleted.
                        DeleteFile(filePath + viewModel.Oem + ".lic");
                    }
                }
                // Reached on the manual path whatever its outcome, so the ini is not processed
                // again.
                DeleteFile(filePath + ACTIVATION_INI);
            }
        }
    }
}
