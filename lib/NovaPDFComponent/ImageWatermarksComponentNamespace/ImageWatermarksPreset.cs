using NovaPDFUtils.NovaUtil;
using WAFramework;

namespace NovaPDFComponent.ImageWatermarksComponentNamespace
{
    /// <summary>
    /// An image watermark: the image file and, for a network file, the user that reads it
    /// </summary>
    public class ImageWatermarksPreset : Preset
    {
        public string ImageFile { get; set; }

        public LocationType Location { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
