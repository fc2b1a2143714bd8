/*
 * Hosts announcement content in a user control. The full constructor loads its markup, builds an
 * Announcements object of the News kind from the product details it is given, and places whatever
 * view that object returns into webBrowserGrid.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ops
{
    /// <summary>
    /// Interaction logic for NewsControl.xaml
    /// </summary>
    public partial class NewsControl : UserControl
    {
        #region fields
        public Announcements announcements;
        private string oemID;

        #endregion
        /// <summary>
        /// Creates the control without loading its markup or any announcements.
        /// </summary>
        public NewsControl()
        {
        }
        public NewsControl(string productKey, string oemID, string context, string ctmAnnLink, int trialDay, bool isUserContext, 
            string productName, int major, int minor, int build, ImageSource icon, UIElement parent)
        {
            InitializeComponent();

            this.oemID = oemID;
            announcements = new Announcements(productKey, oemID, context, ctmAnnLink, trialDay, isUserContext, productName,
                major, minor, build, icon, parent, AddType.News);
            
            // ReadAnnouncements can return null, and in that case the grid stays empty.
            var host = announcements.ReadAnnouncements();
            if (host != null)
                webBrowserGrid.Children.Add(host);
        }
    }
}
