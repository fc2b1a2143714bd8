/*
 * Lists six anchor kinds: four edges plus Vertical and Horizontal.
 */
namespace LayoutEditor
{
    public enum AnchorType
    {
        Left,
        Right,
        Top,
        Bottom,
        Vertical,
        Horizontal
    }
}
