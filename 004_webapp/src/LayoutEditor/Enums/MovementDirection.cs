/*
 * Lists two movement directions, Up (0) and Down (1).
 */
namespace LayoutEditor
{
    public enum MovementDirection
    {
        Up,
        Down
    }
}
