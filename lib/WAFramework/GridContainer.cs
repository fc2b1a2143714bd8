using System.Windows.Controls;

namespace WAFramework
{
    /// <summary>
    /// The kind of object a preview shows
    /// </summary>
    public enum ObjectType
    {
        TextWatermark,
        ImageWatermark,
        Signature,
        Overlay,
        Content
    }

    /// <summary>
    /// A grid that holds the preview of one object
    /// </summary>
    public class GridContainer : Grid
    {
        public ObjectType ObjectType { get; set; }
    }
}
