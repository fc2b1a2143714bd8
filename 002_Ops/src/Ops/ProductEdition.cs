namespace Ops
{
    /// <summary>
    /// Edition of the installed product
    /// </summary>
    public enum ProductEdition
    {
        demo,
        novaPDF,
        special
    }
}
