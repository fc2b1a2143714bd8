// Namespaces of the maker's libraries that the layout editor imports without using a type of them.

namespace ExceptionManagement
{
    internal static class NamespaceHolder
    {
    }
}

namespace NovaPDF.Common.Model
{
    internal static class NamespaceHolder
    {
    }
}
