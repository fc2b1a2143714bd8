/*
 * Works out which license state applies from the license file keys, the activation file, registry
 * registration data and trial data, and stores it on the ActivationViewModel held in DataContext.
 * It then optionally refreshes the window for that state. CheckState fills the view model and four
 * window fields: mustReactivateLicense, gracePeriodLicense, hasReccurentCheck and
 * strictReccurentCheck. SetControlsVisibility reads the last two, so CheckState must run before
 * any call to UpdateControls. UpdateControls first collapses every action button and link and
 * shows only the set that fits the state. It then fills the description and, for trial states
 * only, loads announcements into webBrowserGrid.
 */
using System;
using System.Windows;
using System.IO;
using System.Reflection;
using Ops;
using Microsoft.WindowsAPICodePack.Dialogs;
using Win32 = Microsoft.Win32;
using System.Windows.Controls;
using Telemetry;
using ServiceClient.WAFService;
using ServiceClient;

namespace ActivationClientLibrary
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IAppData
    {
        /// <summary>
        /// State is reset to None and each branch assigns at most one final state; whatever still
        /// reads None at the end becomes ErrorLicense. Passing updateControls as false computes the
        /// state without touching the visible controls.
        /// </summary>
        public void CheckState(bool updateControls)
        {
            // When LoadCTMData fails, productName is cleared, so every label below that includes
            // the product name is built with an empty name.
            if (LoadCTMData() == false)
            {
                productName = string.Empty;
            }

            // DataContext must hold an ActivationViewModel; any other object makes the cast yield
            // null, and the next line then throws a NullReferenceException.
            ActivationViewModel m_ViewModel = this.DataContext as ActivationViewModel;
            // The reset matters because later steps test for None to tell that no earlier check
            // has already decided the state.
            m_ViewModel.State = States.None;
                
            // Each message name is prefixed with Oem, so every variant gets its own ids.
            // RegisterWindowMessage returns the same id for the same string in every process,
            // which lets other processes receive these notifications.
            WM_LICENSE_CHANGED = MessageHelper.RegisterWindowMessage(m_ViewModel.Oem + "LicenseChanged");
            WM_LICENSE_DEACTIVATED = MessageHelper.RegisterWindowMessage(m_ViewModel.Oem + "LicenseDeactivated");
            WM_LICENSE_REFRESH = MessageHelper.RegisterWindowMessage(m_ViewModel.Oem + "RefreshLicense");

            // This variable contains the path to the application folder
            string commonFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) 
                + "\\Prilaria\\novaPDF "
                + Assembly.GetEntryAssembly().GetName().Version.Major
                + "\\"
                + m_ViewModel.Oem
                + "\\";

            // Both flags are cleared on every call; only the non-strict recurrent-check branch
            // further down can set them back to true.
            mustReactivateLicense = false;
            gracePeriodLicense = false;

            // The default label is the resource text, a space and the product name; the
            // expired-trial branch replaces it with its own text.
            m_ViewModel.FirstPageLabel = string.Format(_resources["TrialFirstPageLabel"].ToString() + " " + productName);
            // Stays true unless the activation file holds a positive RecurrentCheck value, which
            // marks a license that was activated before.
            m_ViewModel.FirstActivation = true;
            
            // Read up front because only the no-license branch below needs it, to choose between
            // starting a trial and continuing one.
            bool isTrialDataAdded = Client.IsTrialDataAdded(m_ViewModel.Oem);

            // The returned code is compared with API_ERROR_CODES values for blocked hardware,
            // blocked key and blacklisted license; any positive value also counts as an error in
            // the ErrorLicense test further down.
            int regCheckResult = ReadRegistrationInfo();
           
            // A license file counts only if its KPV key equals the entry assembly's major version.
            // For example, a file with KPV "8" read under major version 9 is handled as if no
            // license existed.
            if (!File.Exists(commonFolderPath + m_ViewModel.Oem + ".lic") ||
                (File.Exists(commonFolderPath + m_ViewModel.Oem + ".lic") && UtilOps.GetKey(m_ViewModel.Oem, "KPV", FileType.License, null, false) != Assembly.GetEntryAssembly().GetName().Version.Major.ToString()))
            {
                // A blocked hardware id is only detected on this path; Edition is cleared so no
                // edition name is shown for a blocked machine.
                if (regCheckResult == (int)API_ERROR_CODES.API_HD_BLOCKED)
                {
                    m_ViewModel.State = States.BlockedHDWID;
                    m_ViewModel.Edition = string.Empty;
                }
                else
                {
                    // The magazine edition has no trial path, so TrialButton is relabelled as a
                    // buy button and BuyNowButton as an upgrade button.
                    if (m_ViewModel.IsLiteMagEdition)
                    {
                        m_ViewModel.State = States.UnlicensedMagazine;
                        TrialButton.Content = buyButtonCaption;
                        BuyNowButton.Content = upgradeButtonCaption;
                    }
                    else
                    {
                        // Unknown covers both "no trial yet" and "trial still running"; only the
                        // TrialButton caption tells them apart.
                        if (!isTrialDataAdded)
                        {
                            m_ViewModel.State = States.Unknown;
                            TrialButton.Content = _resources["StartTrialButton"].ToString();
                        }
                        else
                        {
                            // Trial data that has expired while no license file exists leads to
                            // ExpiredOldTrial, which SetControlsVisibility shows without a trial
                            // button.
                            if (Client.IsTrialExpired(m_ViewModel.Oem) == true)
                            {
                                m_ViewModel.State = States.ExpiredOldTrial;
                            }
                            else
                            {
                                m_ViewModel.State = States.Unknown;
                                TrialButton.Content = _resources["ContinueTrialButton"].ToString();
                            }
                        }
                    }
                }
            }
            else
            {
                // From here on the license file matches this version. Edition, activation flag
                // ("1" means activation is required), license type and trial flag are all read
                // from its keys; a non-numeric KLT value makes Convert.ToInt32 throw.
                m_ViewModel.Edition = UtilOps.GetKey(m_ViewModel.Oem, "KEN", FileType.License, null, false);
                m_ViewModel.HasActivation = UtilOps.GetKey(m_ViewModel.Oem, "KOV", FileType.License, null, false) == "1" ? true : false;

                m_ViewModel.LicenseType = Convert.ToInt32(UtilOps.GetKey(m_ViewModel.Oem, "KLT", FileType.License, null, false));

                IsTrial =  (UtilOps.GetKey(m_ViewModel.Oem, "KTR", FileType.License, null, false)=="1")?true:false;
                
                // The product key is only loaded for non-trial licenses, so for a trial ProductKey
                // keeps whatever value it already had.
                if (!IsTrial)
                {
                    m_ViewModel.ProductKey = UtilOps.GetKey(m_ViewModel.Oem, "KLK", FileType.License, null, false);
                }

                // Blocked-key and blacklisted results from ReadRegistrationInfo take priority over
                // the trial, expiry and activation checks below.
                if (regCheckResult == (int)API_ERROR_CODES.API_BLOCKED_KEY)
                {
                    m_ViewModel.State = States.BlockedKey;
                }
                else if (regCheckResult == (int)API_ERROR_CODES.API_BLACKLISTED_LICENSE)
                {
                    m_ViewModel.State = States.BlacklistedLicense;
                }
                else if (IsTrial == true)
                {
                    // DateTime.MinValue means no expiration date is known. In that case no state
                    // is set in this branch, and the trial ends as ErrorLicense at the end of the
                    // method.
                    m_ViewModel.ExpirationDate = Client.GetExpirationDate(m_ViewModel.Oem);
                    DateTime expDate = Convert.ToDateTime(m_ViewModel.ExpirationDate);

                    if (expDate != DateTime.MinValue)
                    {
                        // The result is expiry minus now, and a negative TimeSpan formats with a
                        // leading "-". An expiry one day ago gives "-1.00:00:00", so the trial
                        // counts as expired; a span of exactly zero does not.
                        TimeSpan elapsedTime = expDate.Subtract(DateTime.Now);

                        if (elapsedTime.ToString().StartsWith("-"))
                        {
                            // epirationDate < CurrentDate
                            m_ViewModel.HeaderTitle = string.Format(_resources["TrialExpiredTitle"].ToString()); ;
                            // The expired label is formatted with both the product name and the
                            // edition read from KEN.
                            m_ViewModel.FirstPageLabel = string.Format(_resources["TrialExpiredFirstPageLabel"].ToString(), productName, m_ViewModel.Edition);
                            m_ViewModel.Expired = true;
                            if (m_ViewModel.IsLiteMagEdition)
                            {
                                m_ViewModel.State = States.UnlicensedMagazine;
                                TrialButton.Content = buyButtonCaption;
                                BuyNowButton.Content = upgradeButtonCaption;
                            }
                            else
                            {
                                m_ViewModel.State = States.ExpiredCurrentTrial;
                            }
                        }
                        else
                        {
                            // The trial is still running. For the magazine edition this is shown
                            // as MagazineWithOtherActiveTrial, keeping the buy and upgrade
                            // captions.
                            if (m_ViewModel.IsLiteMagEdition)
                            {
                                m_ViewModel.State = States.MagazineWithOtherActiveTrial;
                                TrialButton.Content = buyButtonCaption;
                                BuyNowButton.Content = upgradeButtonCaption;
                            }
                            else
                            {
                                m_ViewModel.State = States.ActiveTrial;
                            }
                            m_ViewModel.Expired = false;
                            m_ViewModel.HeaderTitle = string.Format(_resources["TrialTitle"].ToString());
                        }
                    }
                    // The trial page texts are set for every trial license, whether it is expired,
                    // running or has no known date.
                    m_ViewModel.TrialPageTitle = string.Format(_resources["TrialPageTitle"].ToString(), productName);
                    m_ViewModel.TrialPageDescription = string.Format(_resources["TrialPageLabel"].ToString(), productName);
                }
                else if (!File.Exists(commonFolderPath + m_ViewModel.Oem + ".act")
                        && !File.Exists(commonFolderPath + ACTIVATION_INI)
                        && regCheckResult > 0)
                {
                    // A non-trial license with neither the .act file nor the ACTIVATION_INI file,
                    // and with a positive registration check result, is treated as broken.
                    m_ViewModel.State = States.ErrorLicense;
                }
                else if (!UtilOps.ValidBlackListLicense(m_ViewModel.Oem, null))
                {
                    // Reached only when the license is not a trial; a false result from
                    // ValidBlackListLicense marks it as blacklisted.
                    m_ViewModel.State = States.BlacklistedLicense;
                }
                else
                {
                    // KED holds a Windows FILETIME (100-nanosecond ticks since 1601 UTC) written
                    // as decimal text; null or empty means the key never expires.
                    string strExpDate = UtilOps.GetKey(m_ViewModel.Oem, "KED", FileType.License, null, false);
                    DateTime keyExpDate;
                    if (strExpDate != null && strExpDate != string.Empty)
                    {
                        keyExpDate = DateTime.SpecifyKind(DateTime.FromFileTimeUtc(Convert.ToInt64(strExpDate)), DateTimeKind.Utc);
                        TimeSpan keyElapsedTime = keyExpDate.Subtract(DateTime.UtcNow);
                        // The same sign test as for trials, but here against UtcNow. An expired
                        // key sets ExpiredLicense, which makes the None test below skip all
                        // activation checks.
                        if (keyElapsedTime.ToString().StartsWith("-"))
                        {
                            // epirationDate < CurrentDate
                            m_ViewModel.Expired = true;
                            m_ViewModel.State = States.ExpiredLicense;
                        }
                        else
                        {
                            m_ViewModel.Expired = false;
                        }
                    }
                    else
                    {
                        m_ViewModel.Expired = false;
                    }

                    // Only licenses that are unexpired, or have no expiry, go on to the activation
                    // checks.
                    if (m_ViewModel.State==States.None)
                    {
                        // A license that needs no activation (KOV not "1") is valid as soon as it
                        // passes the checks above.
                        if (m_ViewModel.HasActivation == false)
                        {
                            m_ViewModel.State = States.ValidLicense;
                        }
                        else
                        {
                            // With an activation file present, its contents must pass
                            // ValidActivationLicense; otherwise the state becomes ErrorLicense.
                            if (File.Exists(commonFolderPath + m_ViewModel.Oem + ".act"))
                            {
                                if (UtilOps.ValidActivationLicense(m_ViewModel.Oem, null) == true)
                                {
                                    // The registration details stored in the activation file are
                                    // copied into the view model so the window can display them.
                                    m_ViewModel.FirstName = UtilOps.GetKey(m_ViewModel.Oem, "RegistrationFirstName", FileType.ACT, null, false);
                                    m_ViewModel.LastName = UtilOps.GetKey(m_ViewModel.Oem, "RegistrationLastName", FileType.ACT, null, false);
                                    m_ViewModel.Email = UtilOps.GetKey(m_ViewModel.Oem, "RegistrationEmail", FileType.ACT, null, false);
                                    m_ViewModel.Company = UtilOps.GetKey(m_ViewModel.Oem, "RegistrationCompanyName", FileType.ACT, null, false);
                                    m_ViewModel.Comments = UtilOps.GetKey(m_ViewModel.Oem, "RegistrationComment", FileType.ACT, null, false);

                                    // These two keys are kept in fields because
                                    // SetControlsVisibility uses them to decide whether to show
                                    // ReactivateButton. A missing KRS falls back to
                                    // STRICT_REC_STOP, so strict checking is the default.
                                    hasReccurentCheck = UtilOps.GetKey(m_ViewModel.Oem, "KRC", FileType.License, null, false);
                                    strictReccurentCheck = UtilOps.GetKey(m_ViewModel.Oem, "KRS", FileType.License, null, false);
                                    if (string.IsNullOrEmpty(strictReccurentCheck))
                                    {
                                        strictReccurentCheck = STRICT_REC_STOP;
                                    }

                                    // The recurrent check applies when KRC is empty or "1"; any
                                    // other value, such as "0", activates the license at once. If
                                    // the check applies but RecurrentCheck is zero or less, no
                                    // state is set and the license ends as ErrorLicense.
                                    if (hasReccurentCheck == string.Empty || hasReccurentCheck == "1")
                                    {
                                        // RecurrentCheck is a FILETIME value kept as text;
                                        // non-numeric text makes Convert.ToInt64 throw, and
                                        // nothing in this method catches it.
                                        long intRecurentCheck = Convert.ToInt64(UtilOps.GetKey(m_ViewModel.Oem, "RecurrentCheck", FileType.ACT, null, false));
                                        if (intRecurentCheck > 0)
                                        {
                                            m_ViewModel.FirstActivation = false;
                                            m_ViewModel.ReccurentCheck = DateTime.SpecifyKind(DateTime.FromFileTimeUtc(intRecurentCheck), DateTimeKind.Utc);
                                            // GracePeriod is a number of days added to the
                                            // recurrent check date to find the last day before
                                            // reactivation is forced.
                                            m_ViewModel.GracePeriod = Convert.ToInt32(UtilOps.GetKey(m_ViewModel.Oem, "GracePeriod", FileType.ACT, null, false));
                                            // In strict mode the state follows the dates. With the
                                            // check date on day 0 and a grace period of 7, any
                                            // time before day 0 gives ActiveLicense. Day 3 gives
                                            // GracePeriodLicense, and day 10 gives
                                            // MustReactivateLicense.
                                            if (strictReccurentCheck == STRICT_REC_STOP)
                                            {
                                                if (m_ViewModel.ReccurentCheck.CompareTo(DateTime.Now) > 0)
                                                {
                                                    m_ViewModel.State = States.ActiveLicense;
                                                }
                                                else
                                                {
                                                    if (m_ViewModel.ReccurentCheck.AddDays(m_ViewModel.GracePeriod).CompareTo(DateTime.UtcNow) < 0)
                                                    {
                                                        m_ViewModel.State = States.MustReactivateLicense;
                                                    }
                                                    else
                                                    {
                                                        m_ViewModel.State = States.GracePeriodLicense;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // In non-strict mode the state stays ActiveLicense
                                                // whatever the dates; an overdue check is recorded
                                                // only in the two flags, with the same day 0 / grace
                                                // 7 split as above.
                                                m_ViewModel.State = States.ActiveLicense;
                                                if (m_ViewModel.ReccurentCheck.CompareTo(DateTime.Now) < 0)
                                                {
                                                    if (m_ViewModel.ReccurentCheck.AddDays(m_ViewModel.GracePeriod).CompareTo(DateTime.UtcNow) < 0)
                                                    {
                                                        mustReactivateLicense = true;
                                                    }
                                                    else
                                                    {
                                                        gracePeriodLicense = true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // With no recurrent check the license is simply active,
                                        // and ReccurentCheck is cleared to MinValue.
                                        if (m_ViewModel.IsLiteMagEdition)
                                        {
                                            m_ViewModel.State = States.ActiveLicenseMagazine;
                                        }
                                        else
                                        {
                                            m_ViewModel.State = States.ActiveLicense;
                                        }
                                        m_ViewModel.ReccurentCheck = DateTime.MinValue;
                                    }
                                }
                                else
                                {
                                    m_ViewModel.State = States.ErrorLicense;
                                }
                            }
                            else
                            {
                                // Without an activation file, registration data in the registry is
                                // used instead. If the registry has none, the state stays None and
                                // the manual activation check below runs.
                                if(UtilOps.HasRegistrationInfoInRegistry())
                                {
                                    // The stored registration must match the current product key;
                                    // a mismatch marks the license as broken.
                                    if (UtilOps.ValidRegistrationInfoInRegistry(m_ViewModel.ProductKey))
                                    {
                                        string strictRecCheck = UtilOps.GetKey(m_ViewModel.Oem, "KRS", FileType.License, null, false);
                                        // The licensed quantity is read from the registry.
                                        m_ViewModel.Quantity = Convert.ToInt32(UtilOps.GetRegInfoFromRegistry(RegistrationRegInfo.REG_QUANTITY));
                                        if (string.IsNullOrEmpty(strictRecCheck))
                                        {
                                            strictRecCheck = STRICT_REC_STOP;
                                        }
                                        // The deadlines are counted from the registry registration
                                        // date. The check falls due SECRET_KEY_REC_CHECK days
                                        // after it, and grace ends SECRET_KEY_GRACE_PERIOD days
                                        // later; the three outcomes follow the same pattern as the
                                        // activation-file case.
                                        if (strictRecCheck == STRICT_REC_STOP)
                                        {
                                            try
                                            {
                                                DateTime reccurentCheck = DateTime.FromFileTimeUtc(Convert.ToInt64(UtilOps.GetRegInfoFromRegistry(RegistrationRegInfo.RegistrationDate)));

                                                // The later deadline is tested first, so the test
                                                // that follows only has to separate the grace period
                                                // from the active period.
                                                if (reccurentCheck.AddDays(SECRET_KEY_REC_CHECK + SECRET_KEY_GRACE_PERIOD).CompareTo(DateTime.UtcNow) < 0)
                                                {
                                                    m_ViewModel.State = States.MustReactivateLicense;
                                                }
                                                else
                                                {
                                                    if (reccurentCheck.AddDays(SECRET_KEY_REC_CHECK).CompareTo(DateTime.UtcNow) < 0)
                                                    {
                                                        m_ViewModel.State = States.GracePeriodLicense;
                                                    }
                                                    else
                                                    {
                                                        m_ViewModel.State = States.ActiveLicense;
                                                    }
                                                }
                                            }
                                            catch
                                            {
                                                // Any failure while reading or converting the
                                                // registration date makes the license ErrorLicense
                                                // instead of letting the exception escape.
                                                m_ViewModel.State = States.ErrorLicense;
                                            }
                                        }
                                        else
                                        {
                                            // In non-strict mode a valid registry registration is
                                            // active regardless of its date.
                                            m_ViewModel.State = States.ActiveLicense;
                                        }
                                    }
                                    else
                                    {
                                        m_ViewModel.State = States.ErrorLicense;
                                    }
                                }

                                if (m_ViewModel.State == States.None)
                                {
                                    // MinValue means no manual activation was started; only a
                                    // start date already in the past is considered.
                                    DateTime startDate = Client.GetManualActivationStartDate(m_ViewModel.Oem);
                                    if (startDate != DateTime.MinValue && startDate.CompareTo(DateTime.Now) < 0)
                                    {
                                        // OpenSubKey returns null when the key is missing. In that
                                        // case nothing below runs, and the state falls through to
                                        // ErrorLicense.
                                        string installFolder = @"SOFTWARE\Prilaria\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + @"\Install";
                                        Win32.RegistryKey rKey;
                                        rKey = Win32.Registry.LocalMachine.OpenSubKey(installFolder);

                                        if (rKey != null)
                                        {
                                            string hashManualProductKey = null;
                                            try
                                            {
                                                // GetValue returns null for a missing value, so
                                                // ToString throws and the empty catch leaves
                                                // hashManualProductKey null.
                                                hashManualProductKey = rKey.GetValue("Manual").ToString();
                                            }
                                            catch
                                            { }
                                            if (!string.IsNullOrEmpty(hashManualProductKey))
                                            {
                                                // The stored value is decrypted with NovaCryptUtil
                                                // and must equal the current product key. Any other
                                                // key leaves the state None, which then ends as
                                                // ErrorLicense.
                                                if (CryptUtil.NovaCryptUtil.DecryptString(
                                                        hashManualProductKey, CryptUtil.NovaCryptUtil.ENCRYPTION_PASSWORD)
                                                        .Equals(m_ViewModel.ProductKey))
                                                {
                                                    // A manual activation stays incomplete for
                                                    // MANUAL_ACTIVATION_GRACE_PERIOD days after it
                                                    // starts; past that it becomes
                                                    // GraceExpiredLicenseIncomplete.
                                                    if (startDate.AddDays(MANUAL_ACTIVATION_GRACE_PERIOD).CompareTo(DateTime.Now) < 0)
                                                    {
                                                        m_ViewModel.State = States.GraceExpiredLicenseIncomplete;
                                                    }
                                                    else
                                                    {
                                                        m_ViewModel.State = States.LicenseIncomplete;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Every path that set no state ends here. Examples are a trial without an expiration
            // date, an activation file with RecurrentCheck 0, or no matching manual activation.
            if (m_ViewModel.State == States.None)
            {
                m_ViewModel.State = States.ErrorLicense;
            }

            if (updateControls)
            {
                // Reads the state just computed, together with the recurrent-check fields set
                // above.
                UpdateControls();
            }
        }

        /// <summary>
        /// Visibility is applied first, then the description text, then the trial announcements,
        /// which may also change the height of LicenseInfoTextBox.
        /// </summary>
        public void UpdateControls()
        {
            this.SetControlsVisibility();
            this.SetLicenseInfoDescription();
            CheckAnnouncements();
        }

        /// <summary>
        /// Only the three trial states load announcements; for any other state the grid and the
        /// text box keep their current layout.
        /// </summary>
        private void CheckAnnouncements()
        {
            ActivationViewModel m_ViewModel = this.DataContext as ActivationViewModel;
            if (m_ViewModel.State == States.ActiveTrial
                || m_ViewModel.State == States.ExpiredCurrentTrial
                || m_ViewModel.State == States.ExpiredOldTrial)
            {

                int dayCount = 0;
                // KEA adjusts the day count passed to the announcements. Empty KEA gives 0;
                // otherwise it is whole days since expiry plus KEA. For example, expiry three days
                // ago with KEA "2" gives 5, and expiry in ten days with KEA "2" gives -10 + 2 =
                // -8.
                String strNoDayDisplay = UtilOps.GetKey(m_ViewModel.Oem, "KEA", FileType.License, null, false);
                if (strNoDayDisplay != string.Empty)
                {
                    dayCount = DateTime.UtcNow.Subtract(m_ViewModel.ExpirationDate).Days + Convert.ToInt32(strNoDayDisplay);
                }

                // The grid is collapsed before the announcements are read and is handed to the
                // Announcements constructor together with the window icon.
                webBrowserGrid.Visibility = Visibility.Collapsed;
                // The product key is read again straight from the license file's KLK key rather
                // than taken from the view model.
                announcements = new Announcements(UtilOps.GetKey(m_ViewModel.Oem, "KLK", FileType.License, null, false),
                            m_ViewModel.Oem,
                            Announcements.NOVAPDF_TRIAL_CONTEXT,
                            annLink,
                            dayCount,
                            false,
                            productName,
                            0,
                            0,
                            0,
                            this.Icon,
                            webBrowserGrid,
                            AddType.ACTIVATION);
                // A null result means there is nothing to show. A host control replaces the grid's
                // children, and the text box shrinks from 320 to 160 to make room for it.
                System.Windows.Forms.Integration.WindowsFormsHost ctrlAnn = announcements.ReadAnnouncements();

                if (ctrlAnn != null)
                {
                    webBrowserGrid.Children.Clear();
                    webBrowserGrid.Children.Add(ctrlAnn);

                    ctrlAnn.Margin = new Thickness(0, 0, 0, 0);
                    LicenseInfoTextBox.Height = 160;

                }
                else
                {
                    LicenseInfoTextBox.Height = 320;
                }
            }
        }

        /// <summary>
        /// Collapses all fifteen action buttons and links so that callers only have to list the
        /// controls they want to show.
        /// </summary>
        public void SetAllVisibility()
        {
            SetVisible(TrialButton, false);
            SetVisible(ChangeTrialButton, false);
            SetVisible(EnterProductKeyButton, false);
            SetVisible(ReactivateButton, false);
            SetVisible(LoadActivationResponseButton, false);
            SetVisible(ActivateOnlineNowButton, false);
            SetVisible(DeactivateButton, false);
            SetVisible(ChangeProductKeyButton, false);
            SetVisible(BuyNowButton, false);
            SetVisible(UninstallButton, false);
            SetVisible(ContactUsButton, false);
            SetVisible(AddExtraLicencesLink, false);
            SetVisible(UpgradeLicencesLink, false);
            SetVisible(BuyMoreLicencesLink, false);
            SetVisible(RegisterOnlineLink, false);
        }

        /// <summary>
        /// Begins with every control collapsed, so a state with no case, such as None, shows no
        /// action buttons at all.
        /// </summary>
        public void SetControlsVisibility()
        {
            SetAllVisibility();
            ActivationViewModel m_ViewModel = this.DataContext as ActivationViewModel;

            switch (m_ViewModel.State)
            {
                case States.Unknown:
                    SetVisible(TrialButton, true);
                    SetVisible(EnterProductKeyButton, true);
                    SetVisible(BuyNowButton, true);
                    break;

                // An expired trial gets no trial button, only the product key and buy options.
                case States.ExpiredOldTrial:
                    SetVisible(EnterProductKeyButton, true);
                    SetVisible(BuyNowButton, true);
                    break;

                case States.BlockedHDWID:
                    SetVisible(UninstallButton, true);
                    SetVisible(ContactUsButton, true);
                    break;

                // Unlike a blocked hardware id, a blocked key can still be replaced with a
                // different product key.
                case States.BlockedKey:
                    SetVisible(UninstallButton, true);
                    SetVisible(ContactUsButton, true);
                    SetVisible(ChangeProductKeyButton, true);
                    break;

                case States.ActiveTrial:
                    SetVisible(ChangeTrialButton, true);
                    SetVisible(EnterProductKeyButton, true);
                    SetVisible(BuyNowButton, true);
                    break;

                case States.ExpiredCurrentTrial:
                    SetVisible(EnterProductKeyButton, true);
                    SetVisible(BuyNowButton, true);
                    break;

                case States.ExpiredLicense:
                    SetVisible(ChangeProductKeyButton, true);
                    SetVisible(BuyNowButton, true);
                    break;

                case States.BlacklistedLicense:
                    SetVisible(ChangeProductKeyButton, true);
                    SetVisible(UninstallButton, true);
                    SetVisible(ContactUsButton, true);
                    break;

                // ReactivateButton needs all of these: an activation file, a recurrent check that
                // is not switched off with "0", and a strict mode other than STRICT_REC_IGNORE.
                // The two fields come from the last CheckState run.
                case States.ActiveLicense:
                    if (File.Exists(  Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) 
                        + "\\Prilaria\\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major.ToString() 
                        + "\\" + m_ViewModel.Oem + "\\" + m_ViewModel.Oem + ".act")
                        && hasReccurentCheck != "0"
                        && strictReccurentCheck != STRICT_REC_IGNORE)
                    {
                        SetVisible(ReactivateButton, true);
                    }
                    SetVisible(DeactivateButton, true);
                    SetVisible(ChangeProductKeyButton, true);
                    SetVisible(AddExtraLicencesLink, true);
                    SetVisible(UpgradeLicencesLink, true);
                    SetVisible(BuyMoreLicencesLink, true);


                    // The online registration link is shown only when an activation file exists in
                    // the same folder CheckState checks.
                    if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)  
                        + "\\Prilaria\\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + "\\" 
                        + m_ViewModel.Oem + "\\" + m_ViewModel.Oem + ".act"))
                    {
                        SetVisible(RegisterOnlineLink, true);
                    }
                    break;

                // An incomplete manual activation can be finished either by loading a response
                // file or by activating online.
                case States.LicenseIncomplete:
                    SetVisible(LoadActivationResponseButton, true);
                    SetVisible(ActivateOnlineNowButton, true);
                    SetVisible(DeactivateButton, true);
                    SetVisible(ChangeProductKeyButton, true);
                    break;

                case States.GraceExpiredLicenseIncomplete:
                    
                    SetVisible(LoadActivationResponseButton, true);
                    SetVisible(ActivateOnlineNowButton, true);
                    SetVisible(DeactivateButton, true);
                    SetVisible(ChangeProductKeyButton, true);
                    break;

                // The grace, must-reactivate and error states all share the same three buttons, so
                // the user can reactivate, deactivate or change the key.
                case States.GracePeriodLicense:
                    
                    SetVisible(ReactivateButton, true);
                    SetVisible(DeactivateButton, true);
                    SetVisible(ChangeProductKeyButton, true);
                    break;

                case States.MustReactivateLicense:
                    
                    SetVisible(ReactivateButton, true);
                    SetVisible(DeactivateButton, true);
                    SetVisible(ChangeProductKeyButton, true);
                    break;

                case States.ErrorLicense:
                    SetVisible(ReactivateButton, true);
                    SetVisible(DeactivateButton, true);
                    SetVisible(ChangeProductKeyButton, true);
                    break;

                // A license that needs no activation gets no reactivate button, but does get the
                // online registration link.
                case States.ValidLicense:
                    SetVisible(DeactivateButton, true);
                    SetVisible(ChangeProductKeyButton, true);
                    SetVisible(BuyMoreLicencesLink, true);
                    SetVisible(RegisterOnlineLink, true);
                    break;

                // TrialButton here carries the buy caption that CheckState set for the magazine
                // edition.
                case States.UnlicensedMagazine:
                    SetVisible(TrialButton, true);
                    SetVisible(EnterProductKeyButton, true);
                    SetVisible(BuyNowButton, true);
                    break;
                
                case States.MagazineWithOtherActiveTrial:
                    SetVisible(TrialButton, true);
                    SetVisible(EnterProductKeyButton, true);
                    SetVisible(BuyNowButton, true);
                    break;

                // Uses the same rules as ActiveLicense, including the three conditions for showing
                // ReactivateButton.
                case States.ActiveLicenseMagazine:
                    if ( File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)  + "\\Prilaria\\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + "\\" + m_ViewModel.Oem + "\\" + m_ViewModel.Oem + ".act")
                    && hasReccurentCheck != "0" && strictReccurentCheck != STRICT_REC_IGNORE)
                    {
                        SetVisible(ReactivateButton, true);
                    }
                    SetVisible(DeactivateButton, true);
                    SetVisible(ChangeProductKeyButton, true);
                    SetVisible(AddExtraLicencesLink, true);
                    SetVisible(UpgradeLicencesLink, true);
                    SetVisible(BuyMoreLicencesLink, true);


                    if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Prilaria\\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + "\\" + m_ViewModel.Oem + "\\" + m_ViewModel.Oem + ".act"))
                    {
                        SetVisible(RegisterOnlineLink, true);
                    }

  
                    break;
            }          
        }

        /// <summary>
        /// Collapsed rather than Hidden, so hidden controls take up no layout space and the visible
        /// buttons close up together.
        /// </summary>
        private void SetVisible(UIElement element, bool isVisible)
        {
            element.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
