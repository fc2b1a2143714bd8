namespace Ops
{
    /// <summary>
    /// File of the product's data folder that UtilOps.GetKey reads a key from
    /// </summary>
    public enum FileType
    {
        License,
        ACT,
        Ctm
    }
}
