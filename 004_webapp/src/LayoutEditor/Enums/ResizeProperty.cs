/*
 * Lists three resize properties: Width (0), Height, and Stretching.
 */
namespace LayoutEditor
{
    public enum ResizeProperty
    {
        Width,
        Height,
        Stretching
    }
}
