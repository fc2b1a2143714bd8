// A namespace of the maker's library that the layout editor imports without using a type of it.

namespace ServiceClient.ServiceClientNamespace
{
    internal static class NamespaceHolder
    {
    }
}
