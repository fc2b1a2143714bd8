/*
 * Declares six named page selections with fixed integer values zero through five.
 */
namespace LayoutEditor
{
    public enum Pages
    {
        First = 0,
        Last = 1,
        Odd = 2,
        Even = 3,
        All = 4,
        Ranges = 5
    }
}
