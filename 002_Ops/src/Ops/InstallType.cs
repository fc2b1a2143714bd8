namespace Ops
{
    /// <summary>
    /// What an advertised feature button does: open its link, download and install the upgrade, or open the upgrade prices for the key
    /// </summary>
    public enum InstallType
    {
        Link,
        Upgrade,
        UpgradeKey
    }
}
