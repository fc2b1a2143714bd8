using System.Windows;

namespace ActivationClientLibrary
{
    /// <summary>
    /// Proxy settings dialog (DataContext: ProxySettingsViewModel); answers true when the user saves the settings.
    /// </summary>
    public partial class ProxySettings : Window
    {
        public ProxySettings()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            PasswordBox.Password = (DataContext as ProxySettingsViewModel).Pass;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as ProxySettingsViewModel).Pass = PasswordBox.Password;
            DialogResult = true;
        }
    }
}
