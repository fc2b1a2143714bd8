/*
 * Lists two history directions, Undo (0) and Redo (1).
 */
namespace LayoutEditor
{
    public enum ActionType
    {
        Undo,
        Redo
    }
}
