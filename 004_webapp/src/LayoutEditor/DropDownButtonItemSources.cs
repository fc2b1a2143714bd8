/*
 * Data objects for the entries of the editor's drop-down lists and its object list. A shared base
 * raises PropertyChanged whenever Name is assigned, and each subclass adds what its list shows:
 * icons and sizes for forms, icons for orientations, preview grids and descriptions for presets,
 * or the component and preset behind a layout entry. Only Name sends change notices; every other
 * property is a plain auto-property, so a bound view sees later changes to it only if it reads the
 * item again.
 */
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using NovaPDFComponent;
using NovaPDFComponent.LayoutComponentNamespace;

namespace LayoutEditor
{
    public class DropDownItemTemplate : INotifyPropertyChanged
    {
        private string _name;

        public DropDownItemTemplate()
        {

        }

        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                // Notifies even when the new value equals the old one.
                _name = value;
                NotifyPropertyChanged ("Name");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Takes the property name as a string; with no subscribers the event field is null and
        /// nothing is raised.
        /// </summary>
        public void NotifyPropertyChanged (string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged (this, new PropertyChangedEventArgs (property));
            }
        }
    }

    public class FormTemplate : DropDownItemTemplate
    {
        public FormTemplate ()
        {

        }

        /// <summary>
        /// Name goes through its setter and raises PropertyChanged, but no handler can be attached
        /// yet while the constructor runs.
        /// </summary>
        public FormTemplate (BitmapImage icon, string name, string size)
        {
            Icon = icon;
            Name = name;
            Size = size;
        }

        public BitmapImage Icon
        {
            get;
            set;
        }

        public string Size
        {
            get;
            set;
        }
    }

    public class OrientationTemplate : DropDownItemTemplate
    {
        public OrientationTemplate ()
        {

        }

        public OrientationTemplate (BitmapImage icon, string name)
        {
            Icon = icon;
            Name = name;
        }

        public BitmapImage Icon
        {
            get;
            set;
        }
    }

    public class ItemTemplate : DropDownItemTemplate
    {
        public ItemTemplate (Grid preview, string name)
        {
            Preview = preview;
            Name = name;
        }
        public ItemTemplate ()
        {

        }

        public Grid Preview
        {
            get;
            set;
        }
    }

    public class OverlayItemTemplate : DropDownItemTemplate
    {
        public OverlayItemTemplate (string name, string description)
        {
            Description = description;
            Name = name;
        }

        public OverlayItemTemplate ()
        {

        }
        public string Description
        {
            get;
            set;
        }
    }

    public class ImageItemTemplate : DropDownItemTemplate
    {
        public ImageItemTemplate (Grid preview, string name, string description)
        {
            Preview = preview;
            Name = name;
            Description = description;
        }
        public ImageItemTemplate ()
        {

        }

        public Grid Preview
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Entry of the object list: LayoutEditorControl shows it through
    /// LayoutComponent.PresetNameView and reads ActualPreset when editing.
    /// </summary>
    public class LayoutItemTemplate:DropDownItemTemplate
    {
        public LayoutItemTemplate ()
        {

        }

        public BitmapImage Icon
        {
            get;
            set;
        }

        public LayoutComponent LayoutComponent
        {
            get;
            set;
        }

        public WAFramework.Preset ActualPreset
        {
            get;
            set;
        }

        /// <summary>
        /// Computed on every read and never announced. True only for a temporary text watermark,
        /// image watermark, overlay or signature preset; a null preset, a non-temporary one, or a
        /// temporary preset of any other type gives false.
        /// </summary>
        public bool Locked
        {
            get
            {
                return ActualPreset != null && (ActualPreset.IsTemporary &&
                                                (ActualPreset is NovaPDFComponent.TextWatermarksComponentNamespace.
                                                        TextWatermarksPreset ||
                                                 ActualPreset is NovaPDFComponent.ImageWatermarksComponentNamespace.
                                                        ImageWatermarksPreset ||
                                                 ActualPreset is NovaPDFComponent.OverlaysComponentNamespace.OverlaysPreset ||
                                                 ActualPreset is NovaPDFComponent.SignaturesComponentNamespace.SignaturesPreset));
            }
        }
    }
}
