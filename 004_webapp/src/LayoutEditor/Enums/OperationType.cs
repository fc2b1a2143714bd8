/*
 * Operation outcome: None (0, the default), Save, or Cancel.
 */
namespace LayoutEditor
{
    public enum OperationType
    {
        None,
        Save,
        Cancel
    }
}
