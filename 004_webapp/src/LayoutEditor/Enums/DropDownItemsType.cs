/*
 * Lists seven dropdown item kinds plus a None value.
 */
namespace LayoutEditor
{
    public enum DropDownItemsType
    {
        /// <summary>
        /// None is -1, so TextWatermark starts at 0 and Form ends at 6.
        /// </summary>
        None = -1,
        TextWatermark,
        ImageWatermark,
        Overlay,
        Signature,
        Content,
        Orientation,
        Form
    }
}
