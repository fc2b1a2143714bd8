using WAFramework;

namespace NovaPDFComponent.OverlaysComponentNamespace
{
    /// <summary>
    /// An overlay: a PDF file printed over the pages
    /// </summary>
    public class OverlaysPreset : Preset
    {
        public string FileName { get; set; }
    }
}
