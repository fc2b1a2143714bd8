namespace ActivationClientLibrary
{
    /// <summary>
    /// Licence states of the product, as CheckState finds them.
    /// </summary>
    public enum States
    {
        None,
        Unknown,
        ActiveTrial,
        ExpiredCurrentTrial,
        ExpiredOldTrial,
        BlockedHDWID,
        BlockedKey,
        UnlicensedMagazine,
        MagazineWithOtherActiveTrial,
        BlacklistedLicense,
        ExpiredLicense,
        LicenseIncomplete,
        GraceExpiredLicenseIncomplete,
        ActiveLicense,
        GracePeriodLicense,
        MustReactivateLicense,
        ErrorLicense,
        ActiveLicenseMagazine,
        ValidLicense
    }
}
