/*
 * Horizontal anchor choice: None (0, the default), Left, or Right.
 */
namespace LayoutEditor
{
    public enum HorizontalAnchorType
    {
        None,
        Left,
        Right
    }
}
