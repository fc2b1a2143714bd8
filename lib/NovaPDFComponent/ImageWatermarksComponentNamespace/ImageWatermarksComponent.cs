using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WAFramework;

namespace NovaPDFComponent.ImageWatermarksComponentNamespace
{
    /// <summary>
    /// The image watermarks of a profile
    /// </summary>
    public class ImageWatermarksComponent : Component
    {
        public ImageWatermarksComponent()
        {
            GUID = new Guid("6a75c3ba38b04ed497b18610cfe74bac");
        }

        /// <summary>
        /// The image file of the current preset
        /// </summary>
        public string ImageFileView
        {
            get
            {
                ImageWatermarksPreset preset = CurrentPreset as ImageWatermarksPreset;
                return preset != null ? preset.ImageFile : null;
            }
            set
            {
                ImageWatermarksPreset preset = CurrentPreset as ImageWatermarksPreset;
                if (preset != null)
                {
                    preset.ImageFile = value;
                    OnPropertyChanged("ImageFileView");
                }
            }
        }

        /// <summary>
        /// The current preset's image file as an Image
        /// </summary>
        public override object GetPreview(double width, double height)
        {
            if (string.IsNullOrEmpty(ImageFileView))
            {
                return null;
            }
            return new Image() { Source = LoadImage(ImageFileView), Stretch = Stretch.Fill };
        }

        /// <summary>
        /// Reads an image file whole, so the file (or the share it is on) is free afterwards
        /// </summary>
        internal static BitmapImage LoadImage(string fileName)
        {
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.UriSource = new Uri(fileName, UriKind.RelativeOrAbsolute);
            bitmap.EndInit();
            bitmap.Freeze();
            return bitmap;
        }
    }
}
