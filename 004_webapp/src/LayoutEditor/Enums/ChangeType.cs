/*
 * Lists three change kinds: anchor usage, anchor value, percentage usage.
 */
namespace LayoutEditor
{
    public enum ChangeType
    {
        CheckUncheckAnchorUsage,
        ChangeAnchorValue,
        CheckUncheckPercentageUsage
    }
}
