namespace Ops
{
    /// <summary>
    /// Dialog opened from the tools, so the host knows which help topic applies
    /// </summary>
    public enum HelpConstants
    {
        NoOpenWindow,
        Language,
        CheckUpdates,
        Password
    }
}
