using System;
using WAFramework;

namespace NovaPDFComponent.SignaturesComponentNamespace
{
    /// <summary>
    /// The digital signatures of a profile
    /// </summary>
    public class SignaturesComponent : Component
    {
        public SignaturesComponent()
        {
            GUID = new Guid("b031158d12e74a5482d595420e73a321");
        }

        /// <summary>
        /// The image file of the current preset
        /// </summary>
        public string ImageFileNameView
        {
            get
            {
                SignaturesPreset preset = CurrentPreset as SignaturesPreset;
                return preset != null ? preset.ImageFileName : null;
            }
            set
            {
                SignaturesPreset preset = CurrentPreset as SignaturesPreset;
                if (preset != null)
                {
                    preset.ImageFileName = value;
                    OnPropertyChanged("ImageFileNameView");
                }
            }
        }

        /// <summary>
        /// The current preset drawn as a signature, in a PreviewAtom
        /// </summary>
        public override object GetPreview(double width, double height)
        {
            SignaturesPreset preset = CurrentPreset as SignaturesPreset;
            if (preset == null)
            {
                return null;
            }
            return new PreviewAtom(preset);
        }
    }
}
