using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ServiceModel;

namespace ServiceClient.WAFService
{
    /// <summary>
    /// Contract of the product's local Windows service (http://localhost:ServicePort/novaPDF major Service/Soap).
    /// </summary>
    [ServiceContract(Namespace = "http://www.novapdf.com/WAFService", ConfigurationName = "WAFService.WAFServiceContract")]
    public interface WAFServiceContract
    {
        [OperationContract]
        DateTime GetManualActivationStartDate(string oemID);

        [OperationContract]
        void AddStartDate(string oemID, string startDate, StartDateType type);

        [OperationContract]
        bool IsUnlicensingAllowed(string oemID, OwnerType ownerType, int licenseCount);

        [OperationContract]
        bool SetUnblockingEndDate(string oemID, string endDate);

        [OperationContract]
        void ResetLicenceChange(string oemID);

        [OperationContract]
        void TryAddTrialData(string oemID);

        [OperationContract]
        ProxyData GetProxySettings(string oemID);

        [OperationContract]
        void SetProxySettings(string oemID, ProxyData proxyData);

        [OperationContract]
        DateTime GetReactivationStartDate(string oemID);

        [OperationContract]
        void DeleteReactivationStartDate(string oemID);

        [OperationContract]
        bool IsTrialDataAdded(string oemID);

        [OperationContract]
        bool IsTrialExpired(string oemID);

        [OperationContract]
        DateTime GetExpirationDate(string oemID);

        /// <returns>An empty string when the password was changed, else the error</returns>
        [OperationContract]
        string SetAdminPassword(PasswordPair passwords, string oemID);

        /// <returns>Key: the send telemetry flag ("true"/"false"), Value: the last send date (dd/MM/yyyy HH:mm:ss)</returns>
        [OperationContract]
        KeyValuePair<string, string>? GetLocalMachineTelemetrySettings(string oemID, string flagValueName, string dateValueName);

        [OperationContract]
        void AddTelemetryData(string oemID, Collection<KeyValuePair<string, DateTime>> data);
    }
}
