using System;

namespace NovaPDFComponent.FontComponentNamespace
{
    /// <summary>
    /// The style of a font, combined as flags
    /// </summary>
    [Flags]
    public enum FontStyle
    {
        Regular = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        Strikeout = 8
    }
}
