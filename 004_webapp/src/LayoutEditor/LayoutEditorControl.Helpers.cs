/*
 * Helper routines for the layout editor control that place new items in the z-ordered
 * LayoutEditorComponents list, pick a type icon per preset, look up form margins and indexes in
 * the Forms list (loaded on first use), and build unique "name_NN" names for presets added more
 * than once. GenerateName relies on ExistName to classify the names in use and on GetMaxCounter to
 * find the highest numeric suffix. The GeneratePreviewsFor... methods walk every preset of one
 * component, make it that component's CurrentPreset, render its preview into a fixed-size Grid and
 * add it under the preset Id to a per-kind dictionary, which GetPreviewContainer searches. These
 * preview methods share the _previewComboContainer field, and they catch exceptions and write them
 * to the log, returning whatever was built before the failure.
 */
using System;
using System.Xaml;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using System.Xml.Xsl;
using NovaPDFUtils;
using Microsoft.Win32;
using WAFramework;
using NovaPDFComponent;
using NovaPDFComponent.SignaturesComponentNamespace;
using NovaPDFComponent.OverlaysComponentNamespace;
using NovaPDFComponent.TextWatermarksComponentNamespace;
using NovaPDFComponent.ImageWatermarksComponentNamespace;
using NovaPDFComponent.ContentComponentNamespace;
using NovaPDFComponent.FontComponentNamespace;
using NovaPDFComponent.LayoutComponentNamespace;
using NovaPDFComponent.OutputProfileComponentNamespace;
using NovaPDFComponent.OutputProfileComponentNamespace.AnalogPrintingProfileNamespace;
using FontStyle = NovaPDFComponent.FontComponentNamespace.FontStyle;

using ServiceClient;
using System.Windows.Media.Effects;


namespace LayoutEditor
{
    /// <summary>
    /// Interaction logic for LayoutEditorControl.xaml
    /// </summary>
    public partial class LayoutEditorControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Returns the position at which an item using the given preset should be inserted into
        /// LayoutEditorComponents so the list stays ordered by ascending ZIndex. Example with
        /// ZIndexes [1, 3, 5]: a preset with ZIndex 5 or more gets 3 (appended after the last
        /// item); a preset with ZIndex 3 scans past 1, stops at the existing 3 and gets 1, so in
        /// the middle of the list it goes before items of equal z.
        /// </summary>
        private int GetInsertIndex(LayoutsPreset preset)
        {
            // Stays 0 when the list is null or empty, and also when an exception is thrown before
            // an index is assigned, for example when an item's CurrentPreset is not a
            // LayoutsPreset and the cast yields null.
            int index = 0;
            try
            {

                if (LayoutEditorComponents != null && LayoutEditorComponents.Count > 0)
                {
                    //if the z-index of the given preset is greater than the z-index of the item z-ordered last then the given preset should be
                    //added after the item z-ordered last in the list
                    if (preset.ZIndex >=
                        ((LayoutEditorComponents[LayoutEditorComponents.Count - 1].LayoutComponent).CurrentPreset as LayoutsPreset).ZIndex)
                    {
                        index = LayoutEditorComponents.Count;
                    }
                    //else compute index of new item to be added to list of added items, considering z-order
                    else
                    {
                        // Scans from the front while the new ZIndex is strictly greater, stopping
                        // at the first item with equal or higher z. For a sorted list this stops
                        // at the last item at the latest, since the branch above already took
                        // every ZIndex at or above the last one.
                        int i = 0;
                        while (preset.ZIndex > ((LayoutEditorComponents[i].LayoutComponent).CurrentPreset as LayoutsPreset).ZIndex &&
                               i < LayoutEditorComponents.Count)
                        {
                            i++;
                        }
                        index = i;
                    }
                }
            }
            catch (Exception)
            {
                // Failures are only logged; the caller still receives the index computed so far.
                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetInsertIndex: start");
            }
            return index;
        }

        /// <summary>
        /// Maps the runtime type of a preset to the pack URI of its 16x16 icon in the LayoutEditor
        /// assembly's Images folder. The checks run in order and the first matching type wins; a
        /// null preset matches none of them because "is" is false for null.
        /// </summary>
        private String GetPresetImage(Preset preset)
        {
            try
            {
                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetPresetImage: start");
                if (preset is ContentPreset)
                {
                    return "pack://application:,,,/LayoutEditor;component/Images/1-content-16x16.png";
                }
                if (preset is SignaturesPreset)
                {
                    return "pack://application:,,,/LayoutEditor;component/Images/1-signature-16x16.png";
                }
                if (preset is OverlaysPreset)
                {
                    return "pack://application:,,,/LayoutEditor;component/Images/1-overlay-16x16.png";
                }
                if (preset is TextWatermarksPreset)
                {
                    return "pack://application:,,,/LayoutEditor;component/Images/1-text-watermark-16x16.png";
                }
                if (preset is ImageWatermarksPreset)
                {
                    return "pack://application:,,,/LayoutEditor;component/Images/1-image-watermark-16x16.png";
                }
            }
            catch (Exception us)
            {
                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetPresetImage: exception " + us.Message);
            }
            // Empty string for a preset of any other type and after a logged exception, so callers
            // must handle an empty icon path.
            return "";
        }

        /// <summary>
        /// Finds the form whose printable area, its dimension minus both side margins, equals the
        /// given size in either orientation, records its margins on workspace.FormMargin and
        /// returns them. Example: a 210 x 297 form with 10 on every side has a printable area of
        /// 190 x 277, so both (190, 277) and (277, 190) match. The comparison is exact double
        /// equality, and the first matching form wins.
        /// </summary>
        private Thickness GetFormMargins(double formWidth, double formHeight)
        {
            // Forms is filled from LayoutEditorData on first use and reused afterwards.
            if (null == Forms)
            {
                Forms = Form.GetAvailableForms(LayoutEditorData);
            }
            foreach (var form in Forms)
            {
                // Because && binds tighter than ||, this reads as (width and height match) or
                // (width and height match swapped), which accepts landscape as well as portrait
                // sizes.
                if (form.Dimension.Width - form.Margins.Left - form.Margins.Right == formWidth &&
                    form.Dimension.Height - form.Margins.Top - form.Margins.Bottom == formHeight
                    || form.Dimension.Width - form.Margins.Left - form.Margins.Right == formHeight &&
                    form.Dimension.Height - form.Margins.Top - form.Margins.Bottom == formWidth)
                {
                    workspace.FormMargin = form.Margins;
                    return form.Margins;
                }
            }
            // No match returns a zero Thickness and leaves workspace.FormMargin as it was.
            return new Thickness(0);
        }

        /// <summary>
        /// Returns the position in Forms of the first form whose FormNo equals id, or -1 when none
        /// does. Any negative id returns -1 without scanning.
        /// </summary>
        public int GetFormIndex(int id)
        {
            if (null == Forms)
            {
                Forms = Form.GetAvailableForms(LayoutEditorData);
            }

            if (id > -1)
            {
                for (int entry = 0; entry < Forms.Count; entry++)
                {
                    if (Forms[entry].FormNo == id)
                    {
                        return entry;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Each item whose ActualPreset Id matches has its current name split on '_' and the last
        /// part parsed as an integer. Example: names "Stamp_03" and "Stamp_12" give 12; a name
        /// without an underscore is skipped, and one whose last part is not a number, such as
        /// "My_Stamp", throws inside Convert.ToInt32 and is ignored. Returns 0 when no name yields
        /// a positive number.
        /// </summary>
        private int GetMaxCounter(Preset preset)
        {
            //compute the maximum value of "counter" for the already existing presets, having the same name(to avoid reusing "old" values of counters)
            int maxCounter = 0;
            for (int i = 0; i < LayoutEditorComponents.Count; i++)
            {
                // Items are matched by ActualPreset Id, but the name examined is that of the
                // item's LayoutComponent.CurrentPreset.
                if (LayoutEditorComponents[i].ActualPreset.Id == preset.Id)
                {
                    if (i < LayoutEditorComponents.Count)
                    {
                        String[] children = LayoutEditorComponents[i].LayoutComponent.CurrentPreset.Metadata.Name.Split(new Char[] { '_' });
                        if (children.Length >= 2)
                        {
                            try
                            {
                                if (maxCounter < Convert.ToInt32(children[children.Length - 1]))
                                {
                                    maxCounter = Convert.ToInt32(children[children.Length - 1]);
                                }
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }
                }
            }
            return maxCounter;
        }

        /// <summary>
        /// Classifies the names already used by items sharing the preset's Id: -1 when no item
        /// shares the Id or none of those names qualifies, 0 when one has exactly the preset's
        /// name, 1 as soon as one contains an underscore. Any underscore counts, including one in
        /// the base name itself.
        /// </summary>
        private int ExistName(Preset preset)
        {
            int existName = -1;
            // Only the first item with a matching Id starts the inner scan; the inner loop then
            // covers every later item with that Id.
            for (int i = 0; i < LayoutEditorComponents.Count; i++)
            {
                if (LayoutEditorComponents[i].ActualPreset.Id == preset.Id)
                {
                    for (int j = i; j < LayoutEditorComponents.Count; j++)
                    {
                        if (LayoutEditorComponents[j].ActualPreset.Id == preset.Id)
                        {

                            // Once an underscored name is found the result is 1 and scanning
                            // stops, even if an exact name match was recorded earlier.
                            if (j < LayoutEditorComponents.Count && LayoutEditorComponents[j].LayoutComponent.CurrentPreset.Metadata.Name.Contains("_"))
                            {
                                existName = 1; //already exists an item with the same name followed by _01.._99
                                break;
                            }

                            // An exact match sets 0 but keeps scanning, so a later underscored
                            // name can still raise the result to 1.
                            if (j < LayoutEditorComponents.Count && LayoutEditorComponents[j].LayoutComponent.CurrentPreset.Metadata.Name == preset.Metadata.Name)
                            {
                                existName = 0;  //already exists an item with the same name                    
                            }
                        }
                    }
                    // The outer loop stops after the first matching item because the inner loop
                    // has already examined all later items.
                    break;
                }

                if (existName == 1)
                    break;
            }

            return existName;
        }

        //generates a name for a preset, using schema "name_01" through "name_99", to avoid duplications of names
        private String GenerateName(Preset preset)
        {
            // Traced by ExistName's result: -1 keeps the name, so "Stamp" stays "Stamp"; 0 gives
            // "Stamp_01"; 1 continues from the highest suffix, so a maximum of 4 gives "Stamp_05".
            // When every underscored name has a non-numeric suffix, GetMaxCounter returns 0 and
            // the result is "Stamp_01".
            int existName = ExistName(preset);
            if (existName == -1)
            {
                return preset.Metadata.Name;
            }
            if (existName == 0)
            {
                return preset.Metadata.Name + "_01";
            }
            if (existName == 1)
            {
                int maxCounter = GetMaxCounter(preset);
                // Counters 1 to 9 are padded with a leading zero to keep two digits, so a maximum
                // of 8 gives "_09"; from a maximum of 9 the next counter is appended as is, giving
                // "_10".
                if (maxCounter < 9)
                {
                    return preset.Metadata.Name + "_0" + (maxCounter + 1);
                }
                return preset.Metadata.Name + "_" + (maxCounter + 1);
            }
            return null;
        }

        /// <summary>
        /// Counts presets in the collection whose name equals the given preset's name, using
        /// case-sensitive ordinal string equality; the given preset is counted too if it is in the
        /// collection.
        /// </summary>
        private int GetNumberOfOccurencesByName(Preset givenPreset, Collection<Preset> presets)
        {
            int count = 0;
            foreach (Preset preset in presets)
            {
                if (preset.Metadata.Name == givenPreset.Metadata.Name)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Counts layout items whose ActualPreset Id equals the given preset's Id, so several items
        /// placed from one preset all count.
        /// </summary>
        private int GetNumberOfOccurencesById(Preset preset, Collection<LayoutItemTemplate> presets)
        {
            int count = 0;
            foreach (LayoutItemTemplate layoutItemTemplate in presets)
            {
                if (layoutItemTemplate.ActualPreset.Id.Equals(preset.Id))
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// For each text watermark preset, renders its text geometry to a bitmap at the main
        /// window's display scale and stores it in a 330 x 85 Grid under the preset Id in
        /// _textWTMsPreviews. The component's CurrentPreset is left on the last preset processed.
        /// If _textWTMsPreviews already holds an Id, Add throws, the catch logs it and the
        /// remaining presets are skipped.
        /// </summary>
        private Dictionary<Guid, Grid> GeneratePreviewsForTextWTMsPresets()
        {
             ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GeneratePreviewsForTextWTMsPresets: start");
            try
            {
                foreach (var preset in TextWTMsComponent.Presets)
                {
                    ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GeneratePreviewsForTextWTMsPresets: start for preset " + preset.Id.ToString());
                    // GetPreview builds its result from CurrentPreset, so the preset must be
                    // selected before the call.
                    TextWTMsComponent.CurrentPreset = preset;
                    NovaPDFUtils.NovaCustomControls.TextFormatter tf = TextWTMsComponent.GetPreview(-1, -1) as NovaPDFUtils.NovaCustomControls.TextFormatter;

                    ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GeneratePreviewsForTextWTMsPresets: after getting preview");

                    RenderTargetBitmap rtb;

                    DrawingVisual drawingVisual = new DrawingVisual();
                    DrawingContext drawingContext = drawingVisual.RenderOpen();

                    // With Outline set the geometry is filled with the Fill brush, otherwise with
                    // the Stroke brush; in both cases it is outlined by a pen of the Stroke brush
                    // and StrokeThickness.
                    drawingContext.DrawGeometry(tf.Outline ? tf.Fill : tf.Stroke, new Pen(tf.Stroke, tf.StrokeThickness), tf.TextGeometry);
                    // A DrawingVisual's content is committed only when its context is closed, so
                    // Close must come before rendering it.
                    drawingContext.Close();

                    double dpiX = 1, dpiY = 1;
                    // M11 and M22 of TransformToDevice are the horizontal and vertical device
                    // scale factors, for example 1.0 at 96 DPI and 1.5 at 144 DPI.
                    // PresentationSource.FromVisual returns null for a main window that is not yet
                    // shown, and the resulting exception ends the loop through the catch.
                    Matrix m = PresentationSource.FromVisual(Application.Current.MainWindow).CompositionTarget.TransformToDevice;

                    ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GeneratePreviewsForTextWTMsPresets: after getting matrix");

                    dpiX = m.M11;
                    dpiY = m.M22;
                    // Width is the larger of the geometry bounds width and MinWidth when MinWidth
                    // truncates to a positive value, otherwise 1; height is MinHeight or 1.
                    // Example: MinWidth 120.6 and bounds width 200.3 give 200 pixels. The bitmap
                    // is created with 96 times the scale factor as its DPI, so the drawing is
                    // scaled by that factor into its pixels.
                    int width = (int)tf.MinWidth > 0 ? (int)Math.Max(tf.TextGeometry.Bounds.Width, tf.MinWidth) : 1;
                    int height = (int)tf.MinHeight > 0 ? (int)tf.MinHeight : 1;

                    rtb = new RenderTargetBitmap(width, height, 96 * dpiX, 96 * dpiY, PixelFormats.Pbgra32);
                    rtb.Render(drawingVisual);

                    Image image = new Image();
                    image.Source = rtb;
                    image.Stretch = Stretch.None;

                    // _previewComboContainer is replaced on every iteration; each dictionary entry
                    // holds its own Grid, and the field ends up holding the last one built.
                    _previewComboContainer = new Grid();
                    _previewComboContainer.Children.Add(image);
                    _previewComboContainer.Height = 85;
                    _previewComboContainer.Width = 330;

                    ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GeneratePreviewsForTextWTMsPresets: after setting preview container size");
                    _textWTMsPreviews.Add(preset.Id, _previewComboContainer);
                }
            }
            catch (Exception exception)
            {
                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GeneratePreviewsForTextWTMsPresets: error generate preview - " + exception.Message);
            }

            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GeneratePreviewsForTextWTMsPresets: end");
            return _textWTMsPreviews;
        }

        /// <summary>
        /// Scans every entry and returns the Grid stored under id, or null when the id is absent;
        /// dictionary keys are unique, so at most one entry matches.
        /// </summary>
        private Grid GetPreviewContainer(Dictionary<Guid, Grid> previews, Guid id)
        {
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetPreviewContainer: start");
            Grid grid = null;
            foreach (KeyValuePair<Guid, Grid> kvp in previews)
            {
                if (kvp.Key == id)
                {
                    grid = kvp.Value;
                }
            }
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetPreviewContainer: end");
            return grid;
        }

        /// <summary>
        /// For each image watermark preset, builds the preview Image into a 200 x 200 Grid stored
        /// under the preset Id in _imageWTMsPreviews. A preset without an image file temporarily
        /// points to DefaultFiles\default.png under LayoutEditorData.GetFilesPath() so the preview
        /// has something to show, and its original null or empty value is put back afterwards.
        /// Network locations are connected before the preview and disconnected after it.
        /// </summary>
        private Dictionary<Guid, Grid> GeneratePreviewsForImageWTMsPresets()
        {
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GeneratePreviewsForImageWTMsPresets: start");
            try
            {
                foreach (var preset in ImageWTMsComponent.Presets)
                {
                    ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GeneratePreviewsForImageWTMsPresets: start for " + preset.Id.ToString());
                    bool restoreImageFile = false;
                    string oldImageFile = null;

                    // The old value, null or empty, is kept so the preset can be returned to it
                    // once the preview is built.
                    if (((ImageWatermarksPreset)preset).ImageFile == null || ((ImageWatermarksPreset)preset).ImageFile.Length == 0)
                    {
                        oldImageFile = ((ImageWatermarksPreset)preset).ImageFile;
                        ((ImageWatermarksPreset)preset).ImageFile = LayoutEditorData.GetFilesPath() + "\\DefaultFiles\\default.png";
                        restoreImageFile = true;
                    }

                    // nPos is the last backslash; for a network file the part before it is the
                    // folder passed to ConnectToServer with the preset's credentials, for example
                    // "\\server\share" for "\\server\share\logo.png". A path without a backslash
                    // skips the connection.
                    int nPos = ((ImageWatermarksPreset)preset).ImageFile.LastIndexOf("\\");

                    if (((ImageWatermarksPreset)preset).Location == NovaPDFUtils.NovaUtil.LocationType.Network && nPos >= 0)
                    {
                        ConnectToServer(((ImageWatermarksPreset)preset).ImageFile.Substring(0, nPos), ((ImageWatermarksPreset)preset).UserName, ((ImageWatermarksPreset)preset).Password);
                    }

                    ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GeneratePreviewsForImageWTMsPresets: after getting image");

                    ImageWTMsComponent.CurrentPreset = preset;
                    Image imageWTMCombo = ImageWTMsComponent.GetPreview(-1, -1) as Image;

                    ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GeneratePreviewsForImageWTMsPresets: after getting preview");

                    _previewComboContainer = new Grid();
                    _previewComboContainer.Children.Add(imageWTMCombo);
                    _previewComboContainer.Width = 200;
                    _previewComboContainer.Height = 200;

                    ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GeneratePreviewsForImageWTMsPresets: before setting preview size");

                    _imageWTMsPreviews.Add(preset.Id, _previewComboContainer);

                    // If an exception is thrown between the substitution and this point, the catch
                    // ends the loop and the preset keeps the default image path.
                    if (restoreImageFile)
                    {
                        ((ImageWatermarksPreset)preset).ImageFile = oldImageFile;
                    }

                    ImageWTMsComponent.CurrentPreset = preset;

                    if (((ImageWatermarksPreset)preset).Location == NovaPDFUtils.NovaUtil.LocationType.Network)
                    {
                        DisconnectFromServer(((ImageWatermarksPreset)preset).ImageFile);
                    }
                }
            }
            catch (Exception exception)
            {
                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GeneratePreviewsForImageWTMsPresets: error generate preview for - " + exception.Message);
            }
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GeneratePreviewsForImageWTMsPresets: end");
            return _imageWTMsPreviews;
        }

        /// <summary>
        /// For each overlay preset, builds a preview at the form size held in Workspace._formWidth
        /// and _formHeight, renders it to a 96 DPI bitmap and stores it in a 100 x 50 Grid under
        /// the preset Id in _overlaysPreviews. The component's CurrentPreset is left on the last
        /// preset.
        /// </summary>
        private Dictionary<Guid, Grid> GeneratePreviewsForOverlaysPresets()
        {
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GeneratePreviewsForOverlaysPresets: start");
            try
            {
                foreach (var preset in OverlaysComponent.Presets)
                {
                    ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GeneratePreviewsForOverlaysPresets: start for " + preset.Id.ToString());
                    OverlaysComponent.CurrentPreset = preset;
                    GridContainer overlayCombo = OverlaysComponent.GetPreview(Workspace._formWidth, Workspace._formHeight) as GridContainer;

                    ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GeneratePreviewsForOverlaysPresets: after getting preview");

                    // The element is not part of any visual tree, so the Viewbox is measured,
                    // arranged and updated by hand to give it a layout before RenderTargetBitmap
                    // draws it.
                    Viewbox viewBox = new Viewbox();
                    viewBox.Child = overlayCombo;
                    viewBox.Measure(new Size(overlayCombo.Width, overlayCombo.Height));
                    viewBox.Arrange(new Rect(0, 0, overlayCombo.Width, overlayCombo.Height));
                    viewBox.UpdateLayout();

                    // The bitmap is sized from the preview's Width and Height truncated to whole
                    // pixels, so the preview must have both set.
                    RenderTargetBitmap rtb = new RenderTargetBitmap((int)overlayCombo.Width, (int)overlayCombo.Height, 96, 96, PixelFormats.Pbgra32);
                    rtb.Render(viewBox);

                    Image targetImage = new Image();
                    targetImage.Source = rtb;

                    _previewComboContainer = new Grid();
                    _previewComboContainer.Children.Add(targetImage);
                    _previewComboContainer.Width = 100;
                    _previewComboContainer.Height = 50;

                    _overlaysPreviews.Add(preset.Id, _previewComboContainer);
                }
            }
            catch (Exception exception)
            {
                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GeneratePreviewsForOverlaysPresets: error generate preview - " + exception.Message);
            }
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GeneratePreviewsForOverlaysPresets: end");
            return _overlaysPreviews;
        }

        /// <summary>
        /// For each signature preset of _comboSignatureComponent, renders its preview to a 96 DPI
        /// bitmap stored in a 379.22 x 105.84 Grid under the preset Id in _signaturesPreviews. An
        /// empty ImageFileName is temporarily replaced by the default image and put back
        /// afterwards, and network image locations are connected and disconnected around the
        /// preview, as for image watermarks.
        /// </summary>
        private Dictionary<Guid, Grid> GeneratePreviewsForSignaturesPresets()
        {
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GeneratePreviewsForSignaturesPresets: start");
            try
            {
                foreach (var preset in _comboSignatureComponent.Presets)
                {
                    ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GeneratePreviewsForSignaturesPresets: start for " + preset.Id.ToString());
                    bool restoreImageFile = false;
                    string oldImageFile = null;

                    if (((SignaturesPreset)preset).ImageFileName == null || ((SignaturesPreset)preset).ImageFileName.Length == 0)
                    {
                        oldImageFile = ((SignaturesPreset)preset).ImageFileName;
                        ((SignaturesPreset)preset).ImageFileName = LayoutEditorData.GetFilesPath() + "\\DefaultFiles\\default.png";
                        restoreImageFile = true;
                    }

                    // Unlike the image watermark loop, the preset is selected before the network
                    // connection is made; both happen before GetPreview, which is what needs them.
                    _comboSignatureComponent.CurrentPreset = preset;

                    int nPos = ((SignaturesPreset)preset).ImageFileName.LastIndexOf("\\");

                    if (((SignaturesPreset)preset).ImageLocation == NovaPDFUtils.NovaUtil.LocationType.Network && nPos >= 0)
                    {
                        ConnectToServer(((SignaturesPreset)preset).ImageFileName.Substring(0, nPos), ((SignaturesPreset)preset).ImageUserName, ((SignaturesPreset)preset).ImagePassword);
                    }

                    ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GeneratePreviewsForSignaturesPresets: before getting preview");

                    PreviewAtom signatureCombo = _comboSignatureComponent.GetPreview(-1, -1) as PreviewAtom;

                    ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GeneratePreviewsForSignaturesPresets: after getting preview");

                    // Measure, Arrange and UpdateLayout give the detached Viewbox a layout so
                    // RenderTargetBitmap has something to draw at the preview's own Width and
                    // Height.
                    Viewbox viewBox = new Viewbox();
                    viewBox.Child = signatureCombo;
                    viewBox.Measure(new Size(signatureCombo.Width, signatureCombo.Height));
                    viewBox.Arrange(new Rect(0, 0, signatureCombo.Width, signatureCombo.Height));
                    viewBox.UpdateLayout();

                    RenderTargetBitmap rtb = new RenderTargetBitmap((int)signatureCombo.Width, (int)signatureCombo.Height, 96, 96, PixelFormats.Pbgra32);
                    rtb.Render(viewBox);

                    Image targetImage = new Image();
                    targetImage.Source = rtb;

                    _previewComboContainer = new Grid();
                    _previewComboContainer.Children.Add(targetImage);
                    _previewComboContainer.Height = 105.84;
                    _previewComboContainer.Width = 379.22;
                    _signaturesPreviews.Add(preset.Id, _previewComboContainer);

                    // The null or empty original name is restored so the preset does not keep the
                    // default image path.
                    if (restoreImageFile)
                    {
                        ((SignaturesPreset)preset).ImageFileName = oldImageFile;
                    }

                    _comboSignatureComponent.CurrentPreset = preset;

                    if (((SignaturesPreset)preset).ImageLocation == NovaPDFUtils.NovaUtil.LocationType.Network)
                    {
                        // DisconnectFromServer receives the full image path, whereas
                        // ConnectToServer received only its folder part.
                        DisconnectFromServer(((SignaturesPreset)preset).ImageFileName);
                    }
                }
            }
            catch (Exception exception)
            {
                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GeneratePreviewsForSignaturesPresets: error generate preview - " + exception.Message);
            }
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GeneratePreviewsForSignaturesPresets: end");
            return _signaturesPreviews;
        }

    }
}
