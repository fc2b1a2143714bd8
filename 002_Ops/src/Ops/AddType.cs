namespace Ops
{
    /// <summary>
    /// Where the announcements are shown
    /// </summary>
    public enum AddType
    {
        News,
        ACTIVATION
    }
}
