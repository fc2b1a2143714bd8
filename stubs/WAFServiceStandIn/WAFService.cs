// Stand-in for the product's local Windows service (novaPDF <major> Service), not the real service: it serves
// ServiceClient.WAFService.WAFServiceContract and keeps what the clients send in memory for as long as it runs.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using Microsoft.Win32;
using ServiceClient.WAFService;

namespace WAFServiceStandIn
{
    /// <summary>
    /// The local service's answers, worked out from what the clients store through it. One instance serves every call, one at a time.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, Namespace = "http://www.novapdf.com/WAFService")]
    public class WAFService : WAFServiceContract
    {
        // novaPDF's trial lasts 30 days from the first start of the trial
        private const int TRIAL_DAYS = 30;

        private readonly Dictionary<string, DateTime> trialStartDates = new Dictionary<string, DateTime>();
        private readonly Dictionary<string, DateTime> manualActivationStartDates = new Dictionary<string, DateTime>();
        private readonly Dictionary<string, DateTime> requestManualActivationStartDates = new Dictionary<string, DateTime>();
        private readonly Dictionary<string, DateTime> unblockingEndDates = new Dictionary<string, DateTime>();
        private readonly Dictionary<string, ProxyData> proxySettings = new Dictionary<string, ProxyData>();
        private readonly Dictionary<string, string> adminPasswords = new Dictionary<string, string>();
        private readonly Dictionary<string, List<KeyValuePair<string, DateTime>>> telemetryData = new Dictionary<string, List<KeyValuePair<string, DateTime>>>();

        public DateTime GetManualActivationStartDate(string oemID)
        {
            return GetDate(manualActivationStartDates, oemID);
        }

        /// <param name="startDate">DateTime.UtcNow.ToString() on the client (same machine, same culture)</param>
        public void AddStartDate(string oemID, string startDate, StartDateType type)
        {
            DateTime date = DateTime.SpecifyKind(DateTime.Parse(startDate, CultureInfo.CurrentCulture), DateTimeKind.Utc).ToLocalTime();
            if (type == StartDateType.ManualActivation)
            {
                manualActivationStartDates[oemID] = date;
            }
            else
            {
                requestManualActivationStartDates[oemID] = date;
            }
        }

        /// <summary>
        /// The stand-in serves no licence management, so it counts no licence changes: unlicensing is allowed while the
        /// licence count is not used up, or until the unblocking end date.
        /// </summary>
        public bool IsUnlicensingAllowed(string oemID, OwnerType ownerType, int licenseCount)
        {
            return licenseCount > 0 || GetDate(unblockingEndDates, oemID) > DateTime.Now;
        }

        /// <param name="endDate">a UTC file time (the licence's KAU)</param>
        /// <returns>True when the end date is ahead and was kept</returns>
        public bool SetUnblockingEndDate(string oemID, string endDate)
        {
            long fileTime;
            if (!long.TryParse(endDate, out fileTime) || DateTime.FromFileTimeUtc(fileTime) <= DateTime.UtcNow)
            {
                return false;
            }
            unblockingEndDates[oemID] = DateTime.FromFileTimeUtc(fileTime).ToLocalTime();
            return true;
        }

        public void ResetLicenceChange(string oemID)
        {
            // no licence change is counted here (see IsUnlicensingAllowed), so there is none to reset
        }

        public void TryAddTrialData(string oemID)
        {
            if (!trialStartDates.ContainsKey(oemID))
            {
                trialStartDates[oemID] = DateTime.Now;
            }
        }

        public ProxyData GetProxySettings(string oemID)
        {
            ProxyData proxyData;
            return proxySettings.TryGetValue(oemID, out proxyData) ? proxyData : null;
        }

        public void SetProxySettings(string oemID, ProxyData proxyData)
        {
            proxySettings[oemID] = proxyData;
        }

        /// <summary>
        /// Reactivation starts when the user, told that the online reactivation failed, requests a manual activation.
        /// </summary>
        public DateTime GetReactivationStartDate(string oemID)
        {
            return GetDate(requestManualActivationStartDates, oemID);
        }

        public void DeleteReactivationStartDate(string oemID)
        {
            requestManualActivationStartDates.Remove(oemID);
        }

        public bool IsTrialDataAdded(string oemID)
        {
            return trialStartDates.ContainsKey(oemID);
        }

        public bool IsTrialExpired(string oemID)
        {
            return IsTrialDataAdded(oemID) && GetExpirationDate(oemID) < DateTime.Now;
        }

        /// <returns>The end of the trial, DateTime.MinValue when no trial was started</returns>
        public DateTime GetExpirationDate(string oemID)
        {
            return IsTrialDataAdded(oemID) ? trialStartDates[oemID].AddDays(TRIAL_DAYS) : DateTime.MinValue;
        }

        /// <summary>
        /// Changes the administrator password when the old one matches; until one is set the password is empty.
        /// </summary>
        public string SetAdminPassword(PasswordPair passwords, string oemID)
        {
            string current;
            if (!adminPasswords.TryGetValue(oemID, out current))
            {
                current = SHA1Hash(string.Empty);
            }
            if (passwords == null || !string.Equals(passwords.OldPassword, current, StringComparison.OrdinalIgnoreCase))
            {
                return "The old password does not match.";
            }
            adminPasswords[oemID] = passwords.NewPassword;
            return string.Empty;
        }

        /// <summary>
        /// Reads the machine's telemetry settings where the product keeps them: HKLM\SOFTWARE\Prilaria\novaPDF major\oemID.
        /// </summary>
        public KeyValuePair<string, string>? GetLocalMachineTelemetrySettings(string oemID, string flagValueName, string dateValueName)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Program.RegistryPath + "\\" + oemID))
            {
                object flag = key == null ? null : key.GetValue(flagValueName);
                if (flag == null)
                {
                    return null;
                }
                return new KeyValuePair<string, string>(flag.ToString(), Convert.ToString(key.GetValue(dateValueName)));
            }
        }

        public void AddTelemetryData(string oemID, Collection<KeyValuePair<string, DateTime>> data)
        {
            if (!telemetryData.ContainsKey(oemID))
            {
                telemetryData[oemID] = new List<KeyValuePair<string, DateTime>>();
            }
            telemetryData[oemID].AddRange(data);
            Console.WriteLine("Telemetry for " + oemID + ": " + string.Join(", ", data.Select(item => item.Key)));
        }

        private static DateTime GetDate(Dictionary<string, DateTime> dates, string oemID)
        {
            DateTime date;
            return dates.TryGetValue(oemID, out date) ? date : DateTime.MinValue;
        }

        private static string SHA1Hash(string input)
        {
            using (SHA1 sha = SHA1.Create())
            {
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }
    }
}
