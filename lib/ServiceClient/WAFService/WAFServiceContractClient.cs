using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ServiceModel;

namespace ServiceClient.WAFService
{
    /// <summary>
    /// Client of the product's local Windows service; the endpoint comes from the program's configuration.
    /// </summary>
    public partial class WAFServiceContractClient : ClientBase<WAFServiceContract>, WAFServiceContract
    {
        public WAFServiceContractClient(string endpointConfigurationName) :
                base(endpointConfigurationName)
        {
        }

        public WAFServiceContractClient(string endpointConfigurationName, string remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public DateTime GetManualActivationStartDate(string oemID)
        {
            return base.Channel.GetManualActivationStartDate(oemID);
        }

        public void AddStartDate(string oemID, string startDate, StartDateType type)
        {
            base.Channel.AddStartDate(oemID, startDate, type);
        }

        public bool IsUnlicensingAllowed(string oemID, OwnerType ownerType, int licenseCount)
        {
            return base.Channel.IsUnlicensingAllowed(oemID, ownerType, licenseCount);
        }

        public bool SetUnblockingEndDate(string oemID, string endDate)
        {
            return base.Channel.SetUnblockingEndDate(oemID, endDate);
        }

        public void ResetLicenceChange(string oemID)
        {
            base.Channel.ResetLicenceChange(oemID);
        }

        public void TryAddTrialData(string oemID)
        {
            base.Channel.TryAddTrialData(oemID);
        }

        public ProxyData GetProxySettings(string oemID)
        {
            return base.Channel.GetProxySettings(oemID);
        }

        public void SetProxySettings(string oemID, ProxyData proxyData)
        {
            base.Channel.SetProxySettings(oemID, proxyData);
        }

        public DateTime GetReactivationStartDate(string oemID)
        {
            return base.Channel.GetReactivationStartDate(oemID);
        }

        public void DeleteReactivationStartDate(string oemID)
        {
            base.Channel.DeleteReactivationStartDate(oemID);
        }

        public bool IsTrialDataAdded(string oemID)
        {
            return base.Channel.IsTrialDataAdded(oemID);
        }

        public bool IsTrialExpired(string oemID)
        {
            return base.Channel.IsTrialExpired(oemID);
        }

        public DateTime GetExpirationDate(string oemID)
        {
            return base.Channel.GetExpirationDate(oemID);
        }

        public string SetAdminPassword(PasswordPair passwords, string oemID)
        {
            return base.Channel.SetAdminPassword(passwords, oemID);
        }

        public KeyValuePair<string, string>? GetLocalMachineTelemetrySettings(string oemID, string flagValueName, string dateValueName)
        {
            return base.Channel.GetLocalMachineTelemetrySettings(oemID, flagValueName, dateValueName);
        }

        public void AddTelemetryData(string oemID, Collection<KeyValuePair<string, DateTime>> data)
        {
            base.Channel.AddTelemetryData(oemID, data);
        }
    }
}
