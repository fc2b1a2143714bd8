namespace Ops
{
    /// <summary>
    /// File of the product's data folder that UtilOps.GetKey reads a key from
    /// </summary>
    public enum FileType
    {
        License,    // <oem>.lic (SLIC#01, signed)
        ACT,        // <oem>.act (SLIC#01, signed)
        Ctm         // <oem>.ctm (NCTM#01, encrypted)
    }
}
