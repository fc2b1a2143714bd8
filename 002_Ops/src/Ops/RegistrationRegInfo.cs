namespace Ops
{
    /// <summary>
    /// Part of the registration info kept in the registry (Install\AdditionalInfo)
    /// </summary>
    public enum RegistrationRegInfo
    {
        RegistrationDate,   // the date of the registration, from which the recurrent check counts
        REG_QUANTITY
    }
}
