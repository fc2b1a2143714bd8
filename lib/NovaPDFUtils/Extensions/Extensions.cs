namespace NovaPDFUtils.Extensions
{
    /// <summary>
    /// Extension methods of the utilities; the layout editor only imports the namespace.
    /// </summary>
    internal static class Extensions
    {
    }
}
