/*
 * Vertical anchor choice: None (0, the default), Top, or Bottom.
 */
namespace LayoutEditor
{
    public enum VerticalAnchorType
    {
        None,
        Top,
        Bottom
    }
}
