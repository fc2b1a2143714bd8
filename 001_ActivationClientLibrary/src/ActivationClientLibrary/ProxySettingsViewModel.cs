using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ActivationClientLibrary
{
    /// <summary>
    /// Data of the proxy settings dialog.
    /// </summary>
    public class ProxySettingsViewModel : INotifyPropertyChanged
    {
        private bool useProxy;
        private string server;
        private int port;
        private bool requireAuthentication;
        private string username;
        private string pass;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool UseProxy { get => useProxy; set => Set(ref useProxy, value); }
        public string Server { get => server; set => Set(ref server, value); }
        public int Port { get => port; set => Set(ref port, value); }
        public bool RequireAuthentication { get => requireAuthentication; set => Set(ref requireAuthentication, value); }
        public string Username { get => username; set => Set(ref username, value); }
        public string Pass { get => pass; set => Set(ref pass, value); }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
