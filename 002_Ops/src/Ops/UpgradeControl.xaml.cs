/*
 * Reads upgrade information from a changelog.xml in a common application data folder named by
 * oemID, decides whether a newer major version should be advertised, and builds a grid of
 * clickable feature buttons for it. CheckForUpdates must run first: it fills the icons and
 * advertiseGroups lists, the major, minor and build fields and the bindable link properties that
 * AddFeatures and the button clicks later read. A current-user registry value, written by the hide
 * button, turns the whole check off. Plain data classes for icons, features, groups and number
 * pairs, and an additive checksum routine, sit alongside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using System.Xml;
using System.ComponentModel;
using System.Security.Cryptography;
using ServiceClient;

namespace Ops
{
    /// <summary>
    /// Interaction logic for UpgradeControl.xaml
    /// </summary>
    public partial class UpgradeControl : UserControl, INotifyPropertyChanged
    {
        #region properties externally managed
        /// <summary>
        /// Raised by each bindable property setter below, even when the new value equals the old
        /// one.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; with none it does nothing.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool _hasMajorVersionInfo;

        /// <summary>
        /// True only while CheckForUpdates has found a majorver greater than this assembly's
        /// product major version; the hide button clears it.
        /// </summary>
        public bool HasMajorVersionInfo
        {
            get { return this._hasMajorVersionInfo; }
            set
            {
                this._hasMajorVersionInfo = value;
                OnPropertyChanged("HasMajorVersionInfo");
            }
        }

        private string _upgradeLink;

        /// <summary>
        /// Holds the setuplink text, which is the download address used when an install-type
        /// feature is clicked.
        /// </summary>
        public string UpgradeLink
        {
            get { return this._upgradeLink; }
            set
            {
                this._upgradeLink = value;
                OnPropertyChanged("UpgradeLink");
            }
        }

        private string _upgradePrices;

        /// <summary>
        /// Holds the upgradelink text, which is used as a format string whose {0} receives the key
        /// when an upgradekey-type feature is clicked.
        /// </summary>
        public string UpgradePrices
        {
            get { return this._upgradePrices; }
            set
            {
                this._upgradePrices = value;
                OnPropertyChanged("UpgradePrices");
            }
        }

        private bool _hasAdvertiseGroups;

        /// <summary>
        /// Set at the end of CheckForUpdates to whether any group was parsed.
        /// </summary>
        public bool HasAdvertiseGroups
        {
            get { return this._hasAdvertiseGroups; }
            set
            {
                this._hasAdvertiseGroups = value;
                OnPropertyChanged("HasAdvertiseGroups");
            }
        }
        #endregion

        #region fields
        /// <summary>
        /// CheckForUpdates fills these lists and nothing clears them, so a second call appends the
        /// same groups and icons again; AddFeatures renders whatever is here.
        /// </summary>
        List<Group> advertiseGroups = new List<Group>();
        /// <summary>
        /// Only raw bytes are stored; GetIcon decodes them again on every lookup.
        /// </summary>
        List<FeatureIcon> icons = new List<FeatureIcon>();

        /// <summary>
        /// Read from the title attribute of the adevertisefeatures element; nothing in this class
        /// displays it.
        /// </summary>
        public string MainTitle;

        /// <summary>
        /// Version of the advertised release, parsed from majorver, minorver and build and passed
        /// to the installer on an install click; each stays 0 when its entry is absent.
        /// </summary>
        int major;
        int minor;
        int build;

        /// <summary>
        /// Captured by AddFeatures for later use by featureButton_Click.
        /// </summary>
        string productName;
        ImageSource icon;
        #endregion

        public UpgradeControl()
        {
            InitializeComponent();
            // Binding to itself lets data bindings on this control resolve against the notifying
            // properties above.
            this.DataContext = this;
        }

        /// <summary>
        /// Returns true only when the hide flag is not set, the changelog names a major version
        /// above this assembly's, and at least one feature group was parsed. Registry errors are
        /// logged and ignored, but exceptions from loading or reading the XML propagate to the
        /// caller: a missing attribute, a non-numeric number or bad base64 will throw.
        /// </summary>
        public bool CheckForUpdates(string oemID)
        {
            try
            {
                // The key includes the entry assembly's major version, so hiding applies to one
                // major release at a time.
                string subKeyName = @"SOFTWARE\Prilaria\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major;
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "CheckForUpdates: Before trying to open key " + subKeyName);
                RegistryKey currentUserKey = Registry.CurrentUser.OpenSubKey(subKeyName);
                if (currentUserKey != null)
                {
                    Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "CheckForUpdates: Key exists");
                    Object keyValue = currentUserKey.GetValue("HideUpgradeInfo");
                    currentUserKey.Close();

                    try
                    {
                        // Convert.ToInt32 turns a missing value (null) into 0, so only an explicit
                        // 1 hides. A non-numeric value throws, is logged, and the check carries
                        // on.
                        int value = Convert.ToInt32(keyValue);
                        if (value == 1)
                            return false;
                    }
                    catch (Exception ex)
                    {
                        Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "CheckForUpdates: Error converting value");
                    }
                }
                else
                    Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "CheckForUpdates: key is null");
            }
            catch (Exception ex)
            { 
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "CheckForUpdates: Error reading registry value " + ex.Message);
            }

            // Reset before parsing so that an earlier positive result does not survive a missing
            // or older changelog.
            HasMajorVersionInfo = false;

            string changelogxml = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Prilaria\\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major + "\\" + oemID + "\\changelog.xml";
            XmlDocument doc = new XmlDocument();
            // With no resolver, the loader does not fetch external entities or DTDs that the file
            // refers to.
            doc.XmlResolver = null;

            if (File.Exists(changelogxml))
            {
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "CheckForUpdates: changelog.xml file exists");
                doc.Load(changelogxml);

                // Walks the document's children past the XML declaration, then their children.
                // Only majorversion elements are read, and each entry inside is matched by its
                // lower-cased, trimmed name.
                XmlNodeList children = doc.ChildNodes;
                foreach (XmlNode child in children)
                {
                    if (child.NodeType == XmlNodeType.XmlDeclaration)
                        continue;
                    XmlNodeList nodes = child.ChildNodes;
                    foreach (XmlNode product in nodes)
                    {
                        if (product.Name.ToLower().Trim().Equals("majorversion"))
                        {
                            foreach (XmlNode entry in product)
                            {
                                if (entry.Name.ToLower().Trim().Equals("majorver") && entry.InnerText != null && entry.InnerText != string.Empty)
                                {
                                    FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                                    // The comparison uses the file version of the executing
                                    // assembly, not the entry assembly used for the paths.
                                    // Example: majorver 12 against product major part 11 marks an
                                    // upgrade and stores 12. Majorver 11 returns false at once,
                                    // skips the remaining entries and leaves HasAdvertiseGroups
                                    // unchanged.
                                    if (Convert.ToInt32(entry.InnerText) > myFileVersionInfo.ProductMajorPart)
                                    {
                                        HasMajorVersionInfo = true;
                                        major = Convert.ToInt32(entry.InnerText);
                                    }
                                    else
                                    {
                                        HasMajorVersionInfo = false;
                                        return HasMajorVersionInfo;
                                    }
                                }
                                // Entries are tested independently, so their order does not
                                // matter, except that values read before a non-newer majorver stay
                                // stored.
                                if (entry.Name.ToLower().Trim().Equals("minorver") && entry.InnerText != null && entry.InnerText != string.Empty)
                                    minor = Convert.ToInt32(entry.InnerText);
                                if (entry.Name.ToLower().Trim().Equals("build") && entry.InnerText != null && entry.InnerText != string.Empty)
                                    build = Convert.ToInt32(entry.InnerText);

                                if (entry.Name.ToLower().Trim().Equals("setuplink") && entry.InnerText != null && entry.InnerText != string.Empty)
                                    UpgradeLink = entry.InnerText;

                                if (entry.Name.ToLower().Trim().Equals("upgradelink") && entry.InnerText != null && entry.InnerText != string.Empty)
                                    UpgradePrices = entry.InnerText;

                                // The element needs non-empty inner text and a title attribute;
                                // reading a missing title throws.
                                if (entry.Name.ToLower().Trim().Equals("adevertisefeatures") && entry.InnerText != null && entry.InnerText != string.Empty)
                                {
                                    MainTitle = entry.Attributes["title"].Value;

                                    foreach (XmlNode node in entry.ChildNodes)
                                    {
                                        if (node.Name.ToLower().Equals("icons"))
                                        {
                                            foreach (XmlNode icon in node.ChildNodes)
                                            {
                                                if (icon.Name.ToLower().Equals("icon"))
                                                {
                                                    // Icons are kept as raw bytes keyed by index and
                                                    // size. A feature later picks one by its iconindex
                                                    // and by a size of 32 or 16, depending on large.
                                                    byte[] img = Convert.FromBase64String(icon.InnerText);
                                                    icons.Add(new FeatureIcon() { index = Convert.ToInt32(icon.Attributes["index"].Value), size = Convert.ToInt32(icon.Attributes["size"].Value), img = img });
                                                }
                                            }
                                        }

                                        if (node.Name.ToLower().Equals("group"))
                                        {
                                            List<Feature> features = new List<Feature>();
                                            foreach (XmlNode feature in node.ChildNodes)
                                            {
                                                if (feature.Name.ToLower().Equals("feature"))
                                                {
                                                    Feature f = new Feature();
                                                    // iconindex is mandatory, while type, large and link
                                                    // are optional. An absent or unrecognized type
                                                    // leaves installType at the enum's default value.
                                                    f.iconIndex = Convert.ToInt32(feature.Attributes["iconindex"].Value);

                                                    string type = string.Empty;
                                                    if (feature.Attributes["type"] != null)
                                                    {
                                                        type = feature.Attributes["type"].Value;

                                                        if (type.ToLower().Equals("install"))
                                                            f.installType = InstallType.Upgrade;
                                                        else if (type.ToLower().Equals("upgradekey"))
                                                            f.installType = InstallType.UpgradeKey;
                                                    }

                                                    // large counts only when its value is yes, in any
                                                    // letter case.
                                                    f.isLarge = false;
                                                    if (feature.Attributes["large"] != null)
                                                    {
                                                        type = feature.Attributes["large"].Value;

                                                        if (type.ToLower().Equals("yes"))
                                                            f.isLarge = true;
                                                    }

                                                    if (feature.Attributes["link"] != null)
                                                        f.link = feature.Attributes["link"].Value;

                                                    // Empty inner text leaves text null.
                                                    if (!string.IsNullOrEmpty(feature.InnerText))
                                                        f.text = feature.InnerText;

                                                    features.Add(f);
                                                }
                                            }
                                            var groupTitle = string.Empty;
                                            // A group without a title attribute gets an empty
                                            // title instead of throwing.
                                            try { groupTitle = node.Attributes["title"].Value; } catch { }
                                            advertiseGroups.Add(new Group() { features = features, title = groupTitle });
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
            }
            else
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "CheckForUpdates: changelog.xml file does not exists");

            // Reached with HasMajorVersionInfo true, or false when there is no file or no majorver
            // entry.
            HasAdvertiseGroups = advertiseGroups.Count > 0;

            if(HasMajorVersionInfo)
                return HasAdvertiseGroups;
            return false;
        }

        /// <summary>
        /// Reads the same file path as CheckForUpdates but touches no instance state. Returns the
        /// first non-empty upgradelink text under a majorversion element, or null when the file or
        /// entry is missing. Its log lines reuse the CheckForUpdates prefix.
        /// </summary>
        public static string GetUpgradeLink(string oemID)
        {
            string changelogxml = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Prilaria\\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major + "\\" + oemID + "\\changelog.xml";
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            if (File.Exists(changelogxml))
            {
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "CheckForUpdates: changelog.xml file exists");
                doc.Load(changelogxml);

                XmlNodeList children = doc.ChildNodes;
                foreach (XmlNode child in children)
                {
                    if (child.NodeType == XmlNodeType.XmlDeclaration)
                        continue;
                    XmlNodeList nodes = child.ChildNodes;
                    foreach (XmlNode product in nodes)
                    {
                        if (product.Name.ToLower().Trim().Equals("majorversion"))
                        {
                            foreach (XmlNode entry in product)
                            {
                                if (entry.Name.ToLower().Trim().Equals("upgradelink") && entry.InnerText != null && entry.InnerText != string.Empty)
                                    return entry.InnerText;
                            }
                        }
                    }
                }
            }
            else
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "CheckForUpdates: changelog.xml file does not exists");

            return null;
        }
        /// <summary>
        /// Renders advertiseGroups into UpgradeContentGrid, so it must follow a successful
        /// CheckForUpdates; each call appends rows rather than replacing them. Each group takes a
        /// 30-pixel title row and an 80-pixel button row, and one filler row closes the grid. Every
        /// button captures key for upgradekey clicks.
        /// </summary>
        public void AddFeatures(string key, double parentHeight, string productName, ImageSource icon)
        {
            this.productName = productName;
            this.icon = icon;

            foreach (Group g in advertiseGroups)
            {
                //title row
                //row definition
                RowDefinition rowDef1 = new RowDefinition();
                rowDef1.Height = new GridLength(30);
                UpgradeContentGrid.RowDefinitions.Add(rowDef1);

                Label lab = new Label()
                {
                    Content = g.title,
                    Margin = new Thickness(0, 5, 0, 0),
                    FontSize = 14,
                    FontWeight = FontWeights.DemiBold,
                    VerticalAlignment = VerticalAlignment.Bottom
                };
                UpgradeContentGrid.Children.Add(lab);
                Grid.SetColumn(lab, 0);
                // Row count minus one is the title row just added.
                Grid.SetRow(lab, UpgradeContentGrid.RowDefinitions.Count - 1);

                //features row
                //row definition
                RowDefinition rowDef = new RowDefinition();
                rowDef.Height = new GridLength(80);
                UpgradeContentGrid.RowDefinitions.Add(rowDef);

                StackPanel horizStk = new StackPanel();
                horizStk.Orientation = Orientation.Horizontal;

                // count tracks the small buttons in the current column, and wasLarge records the
                // previous feature's kind. A small feature joins the current column only when it
                // is not the first, the previous feature was also small and the column holds at
                // most two. Example: small, small, small, small, large gives the columns [3
                // small], [1 small], [large].
                int count = 0;
                bool? wasLarge = null;
                StackPanel verticalStk = new StackPanel();
                for (int i = 0; i < g.features.Count; i++)
                {
                    Button button = new Button();
                    button.HorizontalAlignment = HorizontalAlignment.Left;
                    button.Padding = new Thickness(5);

                    StackPanel containerStk = new StackPanel();

                    bool sameColumn = false;
                    if (i != 0 && !g.features[i].isLarge && count <= 2)
                    {
                        if (wasLarge == null || wasLarge == g.features[i].isLarge)
                            sameColumn = true;
                    }
                    if (!sameColumn)
                    {
                        // A column is committed only when it has buttons, so the empty starter
                        // stack is dropped.
                        if (verticalStk.Children.Count > 0)
                            horizStk.Children.Add(verticalStk);

                        verticalStk = new StackPanel();
                        count = 0;
                        verticalStk.VerticalAlignment = VerticalAlignment.Center;
                    }

                    if (g.features[i].isLarge)
                    {
                        // Large features always stand alone in a column, so the counter restarts.
                        count = 0;
                        button.Height = 75;
                        containerStk.VerticalAlignment = VerticalAlignment.Top;
                        containerStk.HorizontalAlignment = HorizontalAlignment.Center;
                    }
                    else
                    {
                        count++;

                        containerStk.Orientation = Orientation.Horizontal;
                        containerStk.HorizontalAlignment = HorizontalAlignment.Left;
                        button.Height = 23;
                    }

                    Image image = new Image();
                    // When no icon matches, GetIcon returns a null image with size 0, so the image
                    // takes no space.
                    var resImage = GetIcon(g.features[i].iconIndex, g.features[i].isLarge);
                    image.Source = resImage.Key;
                    image.Width = resImage.Value;
                    image.Height = resImage.Value;
                    image.Stretch = Stretch.UniformToFill;
                    containerStk.Children.Add(image);


                    TextBlock textBlock = new TextBlock()
                    {
                        Text = g.features[i].text,
                        TextWrapping = TextWrapping.Wrap,
                        TextAlignment = TextAlignment.Center,
                        Margin = g.features[i].isLarge ? new Thickness(0) : new Thickness(3, 0, 0, 0),
                    };

                    // Width is measured on one unwrapped line. Large captions wider than 100 are
                    // narrowed so they wrap: 150 becomes 100 and 300 becomes 150. A small button
                    // is sized to text plus icon plus 10, e.g. 60 + 16 + 10 = 86.
                    double width = this.MeasureString(textBlock).Width;
                    if (g.features[i].isLarge)
                    {
                        if (width > 100 && width <= 200)
                            textBlock.Width = 100;
                        else if (width > 200)
                            textBlock.Width = width / 2;
                    }
                    else
                    {
                        button.Width = width + image.Width + 10;
                        button.Padding = new Thickness(0);
                    }

                    containerStk.Children.Add(textBlock);

                    wasLarge = g.features[i].isLarge;
                    button.Content = containerStk;

                    button.VerticalContentAlignment = g.features[i].isLarge ? VerticalAlignment.Top : VerticalAlignment.Center;
                    button.Margin = new Thickness(0, 0, 10, 3);

                    var type = g.features[i].installType;
                    var link = g.features[i].link;

                    // type and link are copied into locals so that each handler keeps its own
                    // feature's values instead of reading through the shared loop index i.
                    button.Click += (sender, e) => featureButton_Click(sender, e, type, link, key);
                    verticalStk.Children.Add(button);
                }

                // Only each group's last column is checked here; if it holds exactly two buttons,
                // they get 3 on top and 7 below.
                if (verticalStk.Children.Count == 2)
                {
                    foreach (Button button in verticalStk.Children)
                    {
                        button.Margin = new Thickness(0, 3, 0, 7);
                    }
                }
                // The last column is added even when it is empty, as for a group with no features.
                horizStk.Children.Add(verticalStk);
                UpgradeContentGrid.Children.Add(horizStk);

                Grid.SetRow(horizStk, UpgradeContentGrid.RowDefinitions.Count - 1);
            }

            RowDefinition rowDef2 = new RowDefinition();
            {
                // Each group uses 110 pixels (30 + 80). What remains after a further 20 and 30
                // fills the final row, never less than 30. Example: parentHeight 400 with 2 groups
                // gives 400 - 240 - 30 = 130.
                double rowHeight = parentHeight - ((110 * advertiseGroups.Count) + 20) - 30;
                if (rowHeight >= 30)
                    rowDef2.Height = new GridLength(rowHeight);
                else
                    rowDef2.Height = new GridLength(30);

                UpgradeContentGrid.RowDefinitions.Add(rowDef2);
            }
        }

        /// <summary>
        /// Measures the caption as one line, using the TextBlock's font family, style, weight,
        /// stretch and size in the current culture; the brush does not affect the size.
        /// </summary>
        private Size MeasureString(TextBlock textBlock)
        {
            var formattedText = new FormattedText(
                textBlock.Text,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch),
                textBlock.FontSize,
                Brushes.Black);

            return new Size(formattedText.Width, formattedText.Height);
        }

        private void hideButton_Click(object sender, RoutedEventArgs e)
        {
            // Writes HideUpgradeInfo = 1 under the same versioned current-user key that
            // CheckForUpdates reads, creating the key if needed, so later checks return false. The
            // in-memory flag below is cleared even if the write fails.
            try
            {
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "hideButton_Click: try to set hide value in current user registry key");
                string subKeyName = @"SOFTWARE\Prilaria\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major;
                RegistryKey currentUserKey = Registry.CurrentUser.CreateSubKey(subKeyName);
                if (currentUserKey != null)
                {
                    currentUserKey.SetValue("HideUpgradeInfo", 1);
                    currentUserKey.Close();
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "WARNING", "hideButton_Click: error trying to set hide value in current user registry key");
            }

            this.HasMajorVersionInfo = false;
        }

        private void featureButton_Click(object sender, RoutedEventArgs e, InstallType installType, string link, string key)
        {
            // Upgrade downloads from UpgradeLink and installs using the version and product data
            // kept by CheckForUpdates and AddFeatures. UpgradeKey puts key in place of {0} in
            // UpgradePrices and opens the result. Any other type opens link directly.
            if (installType == InstallType.Upgrade)
            {
                Download download = new Download(this.UpgradeLink);
                download.DownloadAndInstall(productName, major, minor, build, icon, null);
            }
            else if (installType == InstallType.UpgradeKey)
            {
                Process.Start(string.Format(this.UpgradePrices, key));
            }
            else
                Process.Start(link);
        }

        private BitmapImage LoadImage(byte[] imageData)
        {
            // Returns null for null or empty data. OnLoad decodes during EndInit, so the stream
            // can be disposed right after; Freeze then makes the bitmap read-only and usable from
            // other threads.
            if (imageData == null || imageData.Length == 0) return null;
            var image = new BitmapImage();
            using (var mem = new MemoryStream(imageData))
            {
                mem.Position = 0;
                image.BeginInit();
                image.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = null;
                image.StreamSource = mem;
                image.EndInit();
            }
            image.Freeze();
            return image;
        }

        private KeyValuePair<BitmapImage, int> GetIcon(int iconIndex, bool isLarge)
        {
            // Returns the first icon with the requested index and a size of 32 for large or 16 for
            // small, decoded and paired with that size, or a default pair (null, 0) when none
            // matches.
            int size = isLarge ? 32 : 16;
            foreach (FeatureIcon ic in icons)
                if (ic.index == iconIndex && ic.size == size)
                    return new KeyValuePair<BitmapImage,int>(LoadImage(ic.img), size);

            return new KeyValuePair<BitmapImage,int>();
        }

        public uint ComputeCRC32(byte[] fileBytes)
        {
            // Feeds the bytes to GetCheckSum in chunks of 1024. Because the loop runs while more
            // than 1024 remain, the last chunk holds 1 to 1024 bytes: 2500 bytes give chunks of
            // 1024, 1024 and 452. An empty array returns 0, and a null array throws.
            int size = fileBytes.Length;
            uint crc = 0;
            int fileIndex = 0;
            while (size > 1024)
            {
                // The complemented result of one chunk becomes the starting sum of the next.
                crc = GetCheckSum(crc, fileBytes, fileIndex, 1024);
                size -= 1024;
                fileIndex += 1024;
            }

            if (size > 0)
                crc = GetCheckSum(crc, fileBytes, fileIndex, size);

            return crc;
        }

        /// <summary>
        /// compute the crc using customer compatibility function
        /// </summary>
        private uint GetCheckSum(uint startCRC, byte[] array, int startIndex, int count)
        {
            // Adds the bytes as 32-bit words in the machine's byte order, then adds any leftover
            // bytes one at a time. Whenever the running sum falls below the previous sum within
            // this call, a wrap is counted; the wrap count is added at the end and the bitwise
            // complement is returned. Example: bytes 1,0,0,0,2 on a little-endian machine sum to 1
            // + 2 = 3 and return ~3 = 0xFFFFFFFC.
            uint checkSum = startCRC;
            uint previous = 0;
            uint wrapped = 0;
            while (count > 3)
            {
                checkSum = checkSum + BitConverter.ToUInt32(array, startIndex);
                startIndex += 4;
                count -= 4;
                if (checkSum < previous)
                    wrapped++;
                previous = checkSum;
            }
            while (count > 0)
            {
                checkSum = checkSum + array[startIndex];
                startIndex += 1;
                count -= 1;
                if (checkSum < previous)
                    wrapped++;
                previous = checkSum;
            }
            checkSum += wrapped;
            return ~checkSum;
        }
    }

    /// <summary>
    /// Raw image bytes from one icon element, identified by its index and pixel size.
    /// </summary>
    public class FeatureIcon
    { 
        public int index;
        public int size;
        public byte[] img;
    }

    /// <summary>
    /// One advertised item parsed from a feature element; isLarge selects a 32-pixel icon and a
    /// 75-high button instead of 16 and 23.
    /// </summary>
    public class Feature
    {
        public int iconIndex;
        public bool isLarge;
        public InstallType installType;
        public string link;
        public string text;
    }

    /// <summary>
    /// A titled set of features that AddFeatures lays out as one title row and one button row.
    /// </summary>
    public class Group
    {
        public List<Feature> features;
        public string title;
    }

    /// <summary>
    /// A pair of 64-bit values; in this code it only serves as the entry type of
    /// BlackListClass.Keys.
    /// </summary>
    public class IntPair
    {
        public long first { get; set; }
        public long second { get; set; }
    }

    public class BlackListClass
    {
        /// <summary>
        /// The list is shared and static; readonly stops it from being replaced but not from having
        /// entries added or removed.
        /// </summary>
        public static readonly List<IntPair> Keys = new List<IntPair>();   // black list of blocked numbers

    }
}
