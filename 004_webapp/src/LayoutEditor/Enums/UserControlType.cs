/*
 * User control kind: None (0, the default), Object, Control, or Border.
 */
namespace LayoutEditor
{
    public enum UserControlType
    {
        None,
        Object,
        Control,
        Border
    }
}
