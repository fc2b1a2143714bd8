// Stand-in for the namespaces Microsoft.WindowsAPICodePack.Shell and Microsoft.WindowsAPICodePack.Dialogs (Windows API
// Code Pack, not served here). 001 imports both (MainWindow.ActivationResponse.cs, MainWindow.State.cs) and uses
// none of their types: each namespace holds one empty internal class only so that it exists.
namespace Microsoft.WindowsAPICodePack.Shell
{
    internal static class NamespaceMarker
    {
    }
}

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    internal static class NamespaceMarker
    {
    }
}
