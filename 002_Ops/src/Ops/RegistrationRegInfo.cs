namespace Ops
{
    /// <summary>
    /// Part of the registration info kept in the registry (Install\AdditionalInfo)
    /// </summary>
    public enum RegistrationRegInfo
    {
        RegistrationDate,
        REG_QUANTITY
    }
}
