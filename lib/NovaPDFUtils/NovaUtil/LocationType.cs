namespace NovaPDFUtils.NovaUtil
{
    /// <summary>
    /// Where a file or the service is: on this computer or on the network
    /// </summary>
    public enum LocationType
    {
        LOCAL,
        Network
    }
}
