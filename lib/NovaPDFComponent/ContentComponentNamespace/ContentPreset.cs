using WAFramework;

namespace NovaPDFComponent.ContentComponentNamespace
{
    /// <summary>
    /// The content of the printed pages, placed on the form like the other objects
    /// </summary>
    public class ContentPreset : Preset
    {
    }
}
