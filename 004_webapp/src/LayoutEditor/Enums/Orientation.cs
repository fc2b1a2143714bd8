/*
 * Lists two orientations, Portrait (0) and Landscape (1).
 */
namespace LayoutEditor
{
    public enum Orientation
    {
        Portrait,
        Landscape
    }
}
