using System;

namespace Telemetry
{
    /// <summary>
    /// What ControlsManagement asks of the application whose controls it records.
    /// </summary>
    public interface IAppData
    {
        string GetOemID();

        string GetAppName();

        string GetRemoteAddress();

        Version GetAppVersion();

        /// <summary>
        /// False while the application itself changes controls (loading), so only the user's changes are recorded.
        /// </summary>
        bool IsUserInteraction();

        string GetPredefinedSelectedValue();

        void SetEmptyPredefinedSelectedValue();

        string GetAdditionalInfo();

        string GetSecondAdditionalInfo();
    }
}
