namespace ActivationClientLibrary
{
    /// <summary>
    /// Error codes of the activation web service that CheckState reads back from activation.desc (ActError).
    /// 40: the computer is blocked (ActivateApp deletes the .lic, the result page offers only to uninstall);
    /// 4: the key is blocked (uninstall, or change the key).
    /// </summary>
    public enum API_ERROR_CODES
    {
        API_BLOCKED_KEY = 4,
        API_BLACKLISTED_LICENSE = 6,
        API_HD_BLOCKED = 40
    }
}
