using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace NovaPDFUtils.NovaCustomControls
{
    /// <summary>
    /// The products' message box: an icon for the message type, an optional title, the text and the buttons of the box type
    /// </summary>
    public partial class MessageBoxWindow : Window
    {
        public enum MessageType
        {
            Info,
            Error,
            Question,
            Important
        }

        public enum BoxType
        {
            Ok,
            YesNo
        }

        public enum ActualResult
        {
            Yes,
            No
        }

        /// <summary>
        /// Yes when the user chose OK or Yes, else No
        /// </summary>
        public ActualResult Result { get; private set; }

        public string MessageCaption
        {
            get { return Title; }
            set { Title = value; }
        }

        public string MessageText
        {
            get { return MessageTextBlock.Text; }
            set { MessageTextBlock.Text = value; }
        }

        public string MessageTitle
        {
            get { return MessageTitleTextBlock.Text; }
            set { MessageTitleTextBlock.Text = value; }
        }

        public bool MessageTitleVisibility
        {
            get { return MessageTitleTextBlock.Visibility == Visibility.Visible; }
            set { MessageTitleTextBlock.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// Shows the link that copies the message to the clipboard
        /// </summary>
        public bool LinkVisibility
        {
            get { return LinkTextBlock.Visibility == Visibility.Visible; }
            set { LinkTextBlock.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public MessageBoxWindow(MessageType messageType, BoxType boxType)
        {
            InitializeComponent();

            Result = ActualResult.No;

            System.Drawing.Icon icon = messageType == MessageType.Error ? System.Drawing.SystemIcons.Error :
                messageType == MessageType.Question ? System.Drawing.SystemIcons.Question :
                messageType == MessageType.Important ? System.Drawing.SystemIcons.Warning : System.Drawing.SystemIcons.Information;
            MessageImage.Source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

            OkButton.Visibility = boxType == BoxType.Ok ? Visibility.Visible : Visibility.Collapsed;
            YesButton.Visibility = boxType == BoxType.YesNo ? Visibility.Visible : Visibility.Collapsed;
            NoButton.Visibility = boxType == BoxType.YesNo ? Visibility.Visible : Visibility.Collapsed;
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            Result = ActualResult.Yes;
            DialogResult = true;
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            Result = ActualResult.No;
            DialogResult = false;
        }

        private void CopyLink_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(MessageCaption + "\r\n" + MessageText);
        }
    }
}
