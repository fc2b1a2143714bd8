/*
 * Lists three operation modes: Select (0), Transform, and Pan.
 */
namespace LayoutEditor
{
    public enum OperationMode
    {
        Select,
        Transform,
        Pan
    }
}
