/*
 * Shows a modal dialog for changing an admin password through a service client. The constructor
 * loads localized strings and keeps the service client and oemID. OK first checks that the two
 * new-password boxes match. It then sends SHA1 hex digests of the old and new passwords, together
 * with the oemID. An empty reply closes the dialog with DialogResult true; otherwise an error box
 * is shown and the dialog stays open. Help opens an OEM-specific compiled help file at a fixed
 * topic.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Resources;
using NovaPDFUtils.NovaCustomControls;

namespace Ops
{
    /// <summary>
    /// Interaction logic for ChangePasswordWindow.xaml
    /// </summary>
    public partial class ChangePasswordWindow : Window
    {
        /// <summary>
        /// Service proxy supplied by the caller; SetAdminPassword calls it directly, and the string
        /// it returns decides the outcome.
        /// </summary>
        private ServiceClient.WAFService.WAFServiceContract client;
        private System.Windows.ResourceDictionary resources;
        /// <summary>
        /// Sent with each password request and also used for both the folder and the file name of
        /// the help file.
        /// </summary>
        private string oemID;

        /// <summary>
        /// Constructor.
        /// Initialize the window to the correct resources for the current language and the application icon.
        /// </summary>
        /// <param name="icon">The application icon</param>
        public ChangePasswordWindow(System.Windows.Media.ImageSource icon, 
            ServiceClient.WAFService.WAFServiceContract client, 
            string oemID)
        {
            
            InitializeComponent();

            // Initialize language resources
            resources = new System.Windows.ResourceDictionary();
            // Both the title lookup and the error texts in OKButton_Click read this dictionary;
            // the indexer returns null for a missing key, so ToString throws while "as string"
            // leaves an empty message.
            resources.Source = new Uri("pack://application:,,,/Ops;component/Resources.xaml");

            this.Title  = resources["ChangePasswordTitle"].ToString();

            // CenterOwner only takes effect if the caller sets Owner before showing the dialog.
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            this.Icon = icon;
            this.client = client;
            this.oemID = oemID;
       }

        /// <summary>
        /// Button OK on click event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // The mismatch check runs before any service call and returns early, so mismatched
            // entries are never sent and the user can retry in place.
            if (NewPasswordBox.Password != ReNewPasswordBox.Password)
            {
               
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                {
                    MessageCaption = resources["ChangePasswordTitle"].ToString(),
                    MessageText = resources["ErrorMatch"] as string
                };
                
                messageBoxWindow.Owner = this;
                messageBoxWindow.Icon = this.Icon;
                messageBoxWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                messageBoxWindow.ShowDialog();
                return;
            }

            // Any non-empty reply from the service is reported with the "ErrorOld" message,
            // whatever its text.
            if (SetAdminPassword(OldPasswordBox.Password, NewPasswordBox.Password))
            {
                // Setting DialogResult closes a window opened with ShowDialog and hands true back
                // to the caller.
                this.DialogResult = true;
                return;
            }
            else
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                {
                    MessageCaption = resources["ChangePasswordTitle"].ToString(),
                    MessageText = resources["ErrorOld"] as string
                };

                messageBoxWindow.Owner = this;
                messageBoxWindow.Icon = this.Icon;
                messageBoxWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                messageBoxWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Button EXIT on click event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog and returns false to the ShowDialog caller.
            this.DialogResult = false;
         }

        /// <summary>
        /// Change the password
        /// </summary>
        /// <param name="oldPass">the old password</param>
        /// <param name="newPass">the new password</param>
        /// <returns>the result of the operation</returns>
        public bool SetAdminPassword(string oldPass, string newPass)
        {
            string err="";
            
            // SHA1Hash encodes the text as UTF-8 and returns 40 lowercase hex characters, so the
            // service only receives digests.
            err = client.SetAdminPassword(new ServiceClient.WAFService.PasswordPair()
            {
                OldPassword = Cryptography.SHA1Hash(oldPass),
                NewPassword = Cryptography.SHA1Hash(newPass)
            }, oemID);
            
            // Success is an empty error string; a null reply would throw here.
            return err.Length == 0;
        }

        /// <summary>
        /// launches the help file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            this.OpenHelp();
        }

        /// <summary>
        /// show the help file
        /// </summary>
        private void OpenHelp()
        {
            // Example: with entry assembly major version 10 and oemID "abc", this is
            // CommonApplicationData\Prilaria\novaPDF 10\abc\abc.chm.
            string helpFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                    "\\Prilaria\\novaPDF " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + "\\" +
                    oemID + "\\" + oemID + ".chm";

            // With HelpNavigator.TopicId, this value is taken as the numeric topic id to open.
            int htmlHelp = 1610;
            Help.ShowHelp(null, helpFile, HelpNavigator.TopicId, htmlHelp.ToString());
        
        }
    }
}
