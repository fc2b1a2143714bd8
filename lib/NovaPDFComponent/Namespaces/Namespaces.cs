// The component namespaces that the layout editor imports without using a type of them.

namespace NovaPDFComponent.BorderComponentNamespace
{
    internal static class NamespaceHolder
    {
    }
}

namespace NovaPDFComponent.ColorComponentNamespace
{
    internal static class NamespaceHolder
    {
    }
}

namespace NovaPDFComponent.ImageComponentNamespace
{
    internal static class NamespaceHolder
    {
    }
}

namespace NovaPDFComponent.SizeComponentNamespace
{
    internal static class NamespaceHolder
    {
    }
}

namespace NovaPDFComponent.TextComponentNamespace
{
    internal static class NamespaceHolder
    {
    }
}

namespace NovaPDFComponent.OutputProfileComponentNamespace.AnalogPrintingProfileNamespace
{
    internal static class NamespaceHolder
    {
    }
}

namespace NovaPDFComponent.DocumentOptionsComponentNamespace
{
    internal static class NamespaceHolder
    {
    }
}

namespace NovaPDFComponent.FontsManagerComponentNamespace
{
    internal static class NamespaceHolder
    {
    }
}

namespace NovaPDFComponent.TransformationComponentNamespace
{
    internal static class NamespaceHolder
    {
    }
}
