/*
 * Lists two edit kinds, Add (0) and Delete (1).
 */
namespace LayoutEditor
{
    public enum AddDeleteType
    {
        Add,
        Delete
    }
}
