/*
 * Part of the layout editor control that rebuilds the editable page from the current profile.
 * RefreshLayoutPresets first reads the printer's paper size and orientation through the Win32
 * spooler calls in GetDefaultFormSize. It then creates one LayoutComponent per layout preset found
 * under the profile's content, overlay, image watermark, text watermark and signature references,
 * puts each into LayoutEditorComponents and registers it as a preview on the workspace. Overlays,
 * watermarks and signatures are only built when the matching license feature reads "1"; otherwise
 * their preset count is added to hiddenZIndexCount. ProfilesActions holds a per-profile copy of
 * the workspace's action list and index, which SetProfileActions saves and SetWorkspaceActions
 * restores, both finding the entry through ExistProfileActionsList.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using WAFramework;
using NovaPDFComponent.ImageWatermarksComponentNamespace;
using NovaPDFComponent.TextWatermarksComponentNamespace;
using NovaPDFComponent.ContentComponentNamespace;
using NovaPDFComponent.OverlaysComponentNamespace;
using NovaPDFComponent.SignaturesComponentNamespace;
using NovaPDFComponent.LayoutComponentNamespace;

namespace LayoutEditor
{
    using NovaPDFUtils.NovaUtil;
    using System.Diagnostics;
    using System.Security.Cryptography.X509Certificates;
    using System.Windows.Controls.Primitives;
    using System.Windows.Resources;
    using ServiceClient;
    using NovaPDFUtils.PInvokeNetworking;

    /// <summary>
    /// Interaction logic for LayoutEditorControl.xaml
    /// </summary>
    public partial class LayoutEditorControl : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        //compares an existent layout editor profile with the new profile
        private int ExistProfileActionsList(Guid id)
        {
            // Linear scan of ProfilesActions for the first entry whose Profile equals id. It
            // returns that position, or -1 when the list is empty or nothing matches, which is the
            // value both SetProfileActions and SetWorkspaceActions test with i > -1.
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ExistProfileActionsList: start");
            int index = -1;
            //iterate the collection holding all the profiles with their actions
            for (int i = 0; i < ProfilesActions.Count; i++)
            {
                //if current existent profile's id equals new profile guid
                if (ProfilesActions[i].Profile == id)
                {
                    //setting the index in order to set the correct collection items source
                    index = i;
                    // Stopping at the first match means that if the same id appears more than
                    // once, only the earliest entry is ever read or written.
                    break;
                }
            }
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ExistProfileActionsList: returning " + index);
            return index;
        }

        //sets the current profile last actions
        private void SetProfileActions(Preset profile)
        {
            // A null profile, or one with no entry yet in ProfilesActions, leaves everything
            // untouched; this method never adds a new entry.
            if (profile != null)
            {
                int i = ExistProfileActionsList(profile.Id);
                //if profile exist on the list - set the settings
                if (i > -1)
                {
                    //set the current profile settings to the collection's items source
                    ProfilesActions[i].ActionsList = workspace.ActionList;
                    // List and index are saved together, so SetWorkspaceActions, called from
                    // RefreshLayoutPresets, can hand the workspace back an index that belongs to
                    // the list it was saved with.
                    ProfilesActions[i].ActionsIndex = workspace.ActionIndex;
                }
            }
        }

        //gets the last profile actions
        private void SetWorkspaceActions(Preset profile)
        {
            // Mirror of SetProfileActions that copies from the stored entry into the workspace; it
            // does nothing for a null profile or for one without an entry, so the workspace then
            // keeps its current actions.
            if (profile != null)
            {
                int i = ExistProfileActionsList(profile.Id);
                //if profile exist on the list - set the settings
                if (i > -1)
                {
                    //set the workspace settings its last settings for current profile
                    workspace.ActionList = ProfilesActions[i].ActionsList;
                    workspace.ActionIndex = ProfilesActions[i].ActionsIndex;
                }
            }
        }

        /// <summary>
        /// Static, so no control instance is needed; it only writes a trace line before and after
        /// passing the path and credentials to PinvokeWindowsNetworking.connectToRemote, and
        /// nothing from that call is examined or caught here.
        /// </summary>
        public static void ConnectToServer(string file, string username, string password)
        {
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ConnectToServer: before connecting to server");
            PinvokeWindowsNetworking.connectToRemote(file, username, password);
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ConnectToServer: after connecting to server");
        }

        /// <summary>
        /// Disconnects the folder that holds file: everything before the last backslash is passed
        /// on, so for "A\B\c.pdf" the call receives "A\B". With no backslash LastIndexOf returns -1
        /// and nothing is disconnected or logged; a null file throws at LastIndexOf.
        /// </summary>
        public static void DisconnectFromServer(string file)
        {
            int lastBackSlashIndex = file.LastIndexOf(@"\");
            if (lastBackSlashIndex >= 0)
            {
                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "DisconnectFromServer: before disconnecting to server");
                PinvokeWindowsNetworking.disconnectRemote(file.Substring(0, lastBackSlashIndex));
                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "DisconnectFromServer: after disconnecting to server");
            }
        }

        /// <summary>
        /// Setting the default form size corresponding to the printer trough win32 api
        /// </summary>
        public void GetDefaultFormSize(ILayoutEditorData layoutEditorData)
        {
            // Fills Orientation, OrientationIndex, Workspace._formWidth, Workspace._formHeight and
            // formID from the printer driver's default devmode. These are only written when the
            // printer's nvOEMID data matches layoutEditorData.GetOEMID() and PRINTER_INFO_2
            // reports no server name; in every other case they keep the values they had before the
            // call.
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetDefaultFormSize: start");
            var printerName = layoutEditorData.GetPrinterName();
            IntPtr hPrinter;
            // The handle opened here is used by every later spooler call in this method and
            // released by ClosePrinter at the end.
            PrinterUtils.OpenPrinter(printerName, out hPrinter, IntPtr.Zero);

            //get printer server name
            uint type;
            // Fixed 100-byte buffer for the "nvOEMID" printer data value, which is decoded as
            // UTF-16 below, so at most 50 characters can be read.
            var nvOEMIDBytes = new byte[100];
            uint nvOEMIDSize;
            var res = PrinterUtils.GetPrinterData(hPrinter, "nvOEMID", out type, nvOEMIDBytes, 100, out nvOEMIDSize);
            // The whole buffer is decoded, so bytes past the stored value become '\0' characters
            // (the new array starts zeroed); TrimEnd removes them so the string can be compared
            // with GetOEMID().
            var nvOEMID = Encoding.Unicode.GetString(nvOEMIDBytes);
            nvOEMID = nvOEMID.TrimEnd('\0');

            // Two-call pattern: this first GetPrinter call with a null buffer and size 0 only
            // reports how many bytes the level-2 structure needs.
            var iPrinterInfo2Size = 0;
            PrinterUtils.GetPrinter(hPrinter, 2, IntPtr.Zero, 0, out iPrinterInfo2Size);
            // A reported size of 0 skips the whole measurement, leaving the form fields as they
            // were.
            if (iPrinterInfo2Size > 0)
            {
                // Unmanaged buffer of exactly the reported size; it is freed after the inner block
                // whether or not the second GetPrinter call succeeds.
                IntPtr pPrinterInfo2 = Marshal.AllocHGlobal(iPrinterInfo2Size);
                if (PrinterUtils.GetPrinter(hPrinter, 2, pPrinterInfo2, iPrinterInfo2Size, out iPrinterInfo2Size))
                {
                    // Copies the level-2 data into a managed PRINTER_INFO_2 so pServerName and
                    // pDevMode can be read.
                    PrinterUtils.PRINTER_INFO_2 info = (PrinterUtils.PRINTER_INFO_2)Marshal.PtrToStructure(pPrinterInfo2, typeof(PrinterUtils.PRINTER_INFO_2));
                    IntPtr hDeviceMode;
                    hDeviceMode = new IntPtr();

                    PrinterUtils.PRINTER_DEFAULTS pd = new PrinterUtils.PRINTER_DEFAULTS();
                    pd.pDatatype = IntPtr.Zero;
                    pd.pDevMode = IntPtr.Zero;
                    pd.DesiredAccess = 0x000F000C; // PRINTER_ALL_ACCESS
                    // Only a printer whose nvOEMID equals the OEM id from layoutEditorData is
                    // measured.
                    if (nvOEMID == layoutEditorData.GetOEMID())
                    {
                        hDeviceMode = new IntPtr();

                        IntPtr ptrZero, ptrSystemBuffer;
                        ptrZero = new IntPtr();
                        // Measuring also requires a null or empty pServerName; a printer reporting
                        // a server name is skipped like a non-matching one.
                        if ((info.pServerName == null) || (info.pServerName == string.Empty))
                        {
                            // Both handles given to DocumentProperties are null here, so these
                            // calls identify the printer by printerName alone.
                            hDeviceMode = IntPtr.Zero;
                            ptrZero = IntPtr.Zero;
                            // When the printer has no stored devmode, one is requested from the
                            // driver: DocumentProperties in mode 0 returns the byte size needed,
                            // and the second call with DM_OUT_BUFFER fills a buffer of that size.
                            if (info.pDevMode == IntPtr.Zero)
                            {
                                IntPtr devModeBuffer = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(PrinterUtils.DocumentProperties(IntPtr.Zero, hDeviceMode, printerName, IntPtr.Zero, IntPtr.Zero, 0));
                                PrinterUtils.DocumentProperties(IntPtr.Zero, hDeviceMode, printerName, devModeBuffer, IntPtr.Zero, PrinterUtils.DM_OUT_BUFFER);
                                info.pDevMode = devModeBuffer;     // Associate the new driver-initialized devmode with printer
                            }
                            // Same size-then-fill pattern for the devmode that is actually read:
                            // mode 0 gives the size for AllocHGlobal, then DM_OUT_BUFFER writes
                            // the driver's default devmode into it.
                            ptrSystemBuffer = Marshal.AllocHGlobal(PrinterUtils.DocumentProperties(IntPtr.Zero, hDeviceMode, printerName, IntPtr.Zero, ptrZero, 0));

                            var result = PrinterUtils.DocumentProperties(IntPtr.Zero, hDeviceMode, printerName, ptrSystemBuffer, ptrZero, PrinterUtils.DM_OUT_BUFFER);
                            // The DEVMODE is copied into a managed struct first, so devModeData
                            // stays usable after the buffer is freed on the next line.
                            var devModeData = (PrinterUtils.DEVMODE)Marshal.PtrToStructure(ptrSystemBuffer, typeof(PrinterUtils.DEVMODE));
                            Marshal.FreeHGlobal(ptrSystemBuffer);

                            // In the Win32 DEVMODE, dmOrientation 1 means portrait; any other
                            // value, including 0, is treated as landscape. OrientationIndex keeps
                            // the same choice as an int.
                            if (devModeData.dmOrientation == 1)
                            {
                                this.Orientation = Orientation.Portrait;
                                OrientationIndex = (int)Orientation.Portrait;
                            }
                            else
                            {
                                this.Orientation = Orientation.Landscape;
                                OrientationIndex = (int)Orientation.Landscape;
                            }
                            // DEVMODE paper sizes are in tenths of a millimetre, so multiplying by
                            // 100 stores thousandths of a millimetre: A4's 2100 x 2970 becomes
                            // 210000 x 297000, which RefreshLayoutPresets later divides by 1000 to
                            // get 210 x 297 mm.
                            Workspace._formWidth = devModeData.dmPaperWidth * 100.0f;
                            Workspace._formHeight = devModeData.dmPaperLength * 100.0f;
                            // formID keeps the driver's dmPaperSize code and is passed to
                            // workspace.SetNewForm together with the width and height.
                            formID = devModeData.dmPaperSize;

                            // Makes the stored sides match the orientation: landscape needs width
                            // >= height and portrait needs height >= width, otherwise the two are
                            // swapped. A landscape 210000 x 297000 becomes width 297000, height
                            // 210000.
                            if (((this.Orientation == Orientation.Landscape) && Workspace._formHeight > Workspace._formWidth) ||
                                (this.Orientation == Orientation.Portrait && Workspace._formHeight < Workspace._formWidth))
                            {
                                double aux = Workspace._formHeight;
                                Workspace._formHeight = Workspace._formWidth;
                                Workspace._formWidth = aux;
                            }
                        }
                    }
                }

                // Placed after the if, so the buffer is released even when the second GetPrinter
                // call fails.
                Marshal.FreeHGlobal(pPrinterInfo2);
            }

            // Reached on every path, including when the size query returned 0.
            PrinterUtils.ClosePrinter(hPrinter);
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetDefaultFormSize: end");
        }

        #region refesh layout method
        //reads current profile information and refreshes the layout editor with the new settings
        public void RefreshLayoutPresets()
        {
            // The order matters: old objects are torn down, the form is measured, new objects are
            // created per category, the profile's saved actions are restored, and only then is the
            // form applied, with PreModifyHandler detached while it is applied.
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshLayoutPresets: start");
            //deleting layout collection items
            try
            {
                // Old components are unsubscribed from the shared
                // WafGlobalInformation.ValuesUpdated event before the list is cleared; a
                // subscription left in place would keep the singleton calling and referencing
                // components no longer shown. An exception during this teardown is logged and the
                // refresh continues.
                foreach (LayoutItemTemplate item in LayoutEditorComponents)
                {
                    WafGlobalInformation.Instance.ValuesUpdated -= item.LayoutComponent.GlobalInformationUpdated;
                }
                LayoutEditorComponents.Clear();
                // Reset so it is true afterwards only if a signature layout is created below.
                addedSignature = false;
            }
            catch (Exception ex)
            {
                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "RefreshLayoutPresets: exception - " + ex.Message);
            }

            // Counts created objects for the signature z-index: content adds one when its
            // reference exists, overlays add one for the whole category when licensed, and each
            // image or text watermark layout adds one.
            int index = 0;
            // A new collection instance replaces the cleared one; the object list is pointed at it
            // only further down, and only when there is a current profile, so with no profile it
            // stays bound to the old, empty collection.
            LayoutEditorComponents = new ObservableCollection<LayoutItemTemplate>();

            // Removes every element drawn on the page and every preview entry so the new objects
            // start on an empty canvas.
            workspace.Page.Children.Clear();
            workspace.PreviewData.Clear();
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshLayoutPresets: after clearing previous data");
            
            // Must run before the content section, which sizes the page from Workspace._formWidth
            // and _formHeight, and before SetNewForm at the end.
            GetDefaultFormSize(LayoutEditorData);

            // With no current profile no objects are created, but the form measured above is still
            // applied at the end.
            if (CurrentProfile != null)
            {
                #region content layout
                if (CurrentProfile.References.ContainsKey(Semantics.CONTENT))
                {
                    ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshLayoutPresets: start reading content layout");
                    // Counted once for the content reference even when it holds no presets or no
                    // layout.
                    index++;
                    var contentPresets = CurrentProfile.References[Semantics.CONTENT];
                    if (contentPresets != null && contentPresets.Count > 0)
                    {
                        var contentPreset = contentPresets[0]; // there shouldnt be more presets of content
                        if (contentPreset.References.ContainsKey(Semantics.LAYOUT) && contentPreset.References[Semantics.LAYOUT].Count > 0)
                        {
                            foreach (var layoutPreset in contentPreset.References[Semantics.LAYOUT]) //there should be only one
                            {
                                // GetInsertIndex gives this object's position in
                                // LayoutEditorComponents; the same index is used right after the
                                // insert to read the item back for the preview.
                                int insertIndex = GetInsertIndex(layoutPreset as LayoutsPreset);

                                LayoutComponent layout = new LayoutComponent();
                                // Subscribing before OnValuesUpdated means that call already
                                // reaches the new component, before InitView runs.
                                WafGlobalInformation.Instance.ValuesUpdated += new WafGlobalEventHandler(layout.GlobalInformationUpdated);
                                WafGlobalInformation.Instance.OnValuesUpdated();
                                layout.InitView();
                                // The layout preset becomes both the current preset and the only
                                // entry of Presets, and its stored ZIndex sets the drawing order.
                                layout.CurrentPreset = layoutPreset as LayoutsPreset;
                                layout.Presets.Add(layoutPreset as LayoutsPreset);
                                layout.ZIndexView = (layoutPreset as LayoutsPreset).ZIndex;
                                // A content layout with no preset name takes the "ContentName"
                                // resource string, which is also used as the list item's Name.
                                if (layout.PresetNameView == null || layout.PresetNameView == String.Empty)
                                {
                                    layout.PresetNameView = LayoutComponent._resources["ContentName"] as String;
                                }
                                // Kept so the content object can be selected once every object has
                                // been built.
                                ContentLayoutComponent = layout;

                                LayoutEditorComponents.Insert(insertIndex, new LayoutItemTemplate()
                                                                        {
                                                                            ActualPreset = contentPreset,
                                                                            LayoutComponent = layout,
                                                                            Name = layout.PresetNameView,
                                                                            Icon = new BitmapImage(new Uri(GetPresetImage(contentPreset)))

                                                                        });

                                // Page size in device-independent pixels: thousandths of a
                                // millimetre divided by 1000 give millimetres, so 297000 becomes
                                // 297 mm before conversion.
                                workspace.PageHeight = Convertors.MillimetersToDIP(Workspace._formHeight / 1000.0);
                                workspace.PageWidth = Convertors.MillimetersToDIP(Workspace._formWidth / 1000.0);
                                // The preview is registered with the content component; the layout
                                // is then bound to the workspace, and its Refresh event redraws
                                // the workspace.
                                workspace.AddNewObjectPreview(LayoutEditorComponents[insertIndex].LayoutComponent, contentPreset, ContentComponent);
                                workspace.SetBinding(layout);
                                layout.Refresh += new WAFramework.Component.RefreshHandler(workspace.Redraw);
                                // Attached during creation but removed for every object before the
                                // form is set at the end, then attached again.
                                layout.PreModifyEvent += PreModifyHandler;
                                break; //there should be only one
                            }
                        }
                    }
                    ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshLayoutPresets: end reading content layout");
                }
                #endregion

                #region overlay layout
                if (CurrentProfile.References.ContainsKey(Semantics.OVERLAY))
                {
                    // License features are compared as strings; any value other than "1",
                    // including null, skips overlays and adds their preset count to
                    // hiddenZIndexCount instead.
                    if (LayoutEditorData.GetLicFeature(LicFeatureType.Overlay) == "1")
                    {
                        // One increment for the whole overlay category, however many overlays
                        // there are.
                        index++;
                        var overlayPresets = CurrentProfile.References[Semantics.OVERLAY];
                        if (overlayPresets != null && overlayPresets.Count > 0)
                        {
                            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshLayoutPresets: start reading overlay layout");
                            foreach (var overlayPreset in overlayPresets)
                            {
                                // Overlays without a layout preset are skipped; each layout preset
                                // of the others gets its own object, named from the layout preset
                                // metadata rather than a default.
                                if (overlayPreset.References.ContainsKey(Semantics.LAYOUT) && overlayPreset.References[Semantics.LAYOUT].Count > 0)
                                {
                                    foreach (var layoutPreset in overlayPreset.References[Semantics.LAYOUT]) //there should be only one
                                    {
                                        int insertIndex = GetInsertIndex(layoutPreset as LayoutsPreset);

                                        LayoutComponent layout = new LayoutComponent();
                                        WafGlobalInformation.Instance.ValuesUpdated += new WafGlobalEventHandler(layout.GlobalInformationUpdated);
                                        WafGlobalInformation.Instance.OnValuesUpdated();
                                        layout.InitView();
                                        layout.CurrentPreset = layoutPreset as LayoutsPreset;
                                        layout.Presets.Add(layoutPreset as LayoutsPreset);
                                        layout.ZIndexView = (layoutPreset as LayoutsPreset).ZIndex;

                                        LayoutEditorComponents.Insert(insertIndex, new LayoutItemTemplate()
                                                                                {
                                                                                    ActualPreset = overlayPreset,
                                                                                    LayoutComponent = layout,
                                                                                    Name = layoutPreset.Metadata.Name,
                                                                                    Icon = new BitmapImage(new Uri(GetPresetImage(overlayPreset)))
                                                                                });
                                        workspace.AddNewObjectPreview(LayoutEditorComponents[insertIndex].LayoutComponent, overlayPreset, OverlaysComponent);
                                        workspace.SetBinding(layout);
                                        layout.Refresh += new WAFramework.Component.RefreshHandler(workspace.Redraw);
                                        layout.PreModifyEvent += PreModifyHandler;
                                    }
                                }
                            }
                            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshLayoutPresets: end reading overlay layout");
                        }
                    }
                    else
                    {
                        // Counts presets that exist but are not shown: a profile with two
                        // unlicensed overlays adds 2, whether or not they have layouts.
                        hiddenZIndexCount += CurrentProfile.References[Semantics.OVERLAY].Count;
                    }
                }
                #endregion

                #region IMAGE watermark layout
                if (CurrentProfile.References.ContainsKey(Semantics.IMAGE_WATERMARK))
                {
                    // Same license gate as overlays, applied to image watermarks.
                    if (LayoutEditorData.GetLicFeature(LicFeatureType.ImageWatermark) == "1")
                    {
                        var imgWTMsPresets = CurrentProfile.References[Semantics.IMAGE_WATERMARK];
                        if (imgWTMsPresets != null && imgWTMsPresets.Count > 0)
                        {
                            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshLayoutPresets: start reading image watermarks layout");
                            foreach (var imgWTMsPreset in imgWTMsPresets)
                            {
                                if (imgWTMsPreset.References.ContainsKey(Semantics.LAYOUT) && imgWTMsPreset.References[Semantics.LAYOUT].Count > 0)
                                {
                                    foreach (var layoutPreset in imgWTMsPreset.References[Semantics.LAYOUT]) //there should be only one
                                    {
                                        // Counted per layout preset, unlike content and overlays.
                                        index++;
                                        int insertIndex = GetInsertIndex(layoutPreset as LayoutsPreset);

                                        LayoutComponent layout = new LayoutComponent();
                                        WafGlobalInformation.Instance.ValuesUpdated += new WafGlobalEventHandler(layout.GlobalInformationUpdated);
                                        WafGlobalInformation.Instance.OnValuesUpdated();
                                        layout.InitView();
                                        layout.CurrentPreset = layoutPreset as LayoutsPreset;
                                        layout.Presets.Add(layoutPreset as LayoutsPreset);
                                        layout.ZIndexView = (layoutPreset as LayoutsPreset).ZIndex;

                                        LayoutEditorComponents.Insert(insertIndex, new LayoutItemTemplate()
                                        {
                                            ActualPreset = imgWTMsPreset,
                                            LayoutComponent = layout,
                                            Name = layoutPreset.Metadata.Name,
                                            Icon = new BitmapImage(new Uri(GetPresetImage(imgWTMsPreset)))
                                        });
                                        workspace.AddNewObjectPreview(LayoutEditorComponents[insertIndex].LayoutComponent, imgWTMsPreset, ImageWTMsComponent);
                                        workspace.SetBinding(layout);
                                        layout.Refresh += new WAFramework.Component.RefreshHandler(workspace.Redraw);
                                        layout.PreModifyEvent += PreModifyHandler;
                                    }
                                }
                            }
                            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshLayoutPresets: end reading image watermarks layout");
                        }
                    }
                    else
                    {
                        // Unlicensed image watermarks add their full preset count to
                        // hiddenZIndexCount.
                        hiddenZIndexCount += CurrentProfile.References[Semantics.IMAGE_WATERMARK].Count;
                    }
                }
                #endregion

                #region TEXT watermark layout
                if (CurrentProfile.References.ContainsKey(Semantics.TEXT_WATERMARK))
                {
                    // Same license gate, applied to text watermarks.
                    if (LayoutEditorData.GetLicFeature(LicFeatureType.TextWatermark) == "1")
                    {
                        var textWTMsPresets = CurrentProfile.References[Semantics.TEXT_WATERMARK];
                        if (textWTMsPresets != null && textWTMsPresets.Count > 0)
                        {
                            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshLayoutPresets: start reading text watermarks layout");
                            foreach (var textWTMsPreset in textWTMsPresets)
                            {
                                if (textWTMsPreset.References.ContainsKey(Semantics.LAYOUT) && textWTMsPreset.References[Semantics.LAYOUT].Count > 0)
                                {
                                    foreach (var layoutPreset in textWTMsPreset.References[Semantics.LAYOUT])
                                    {
                                        // Counted per layout preset, like image watermarks.
                                        index++;
                                        int insertIndex = GetInsertIndex(layoutPreset as LayoutsPreset);

                                        LayoutComponent layout = new LayoutComponent();
                                        WafGlobalInformation.Instance.ValuesUpdated += new WafGlobalEventHandler(layout.GlobalInformationUpdated);
                                        WafGlobalInformation.Instance.OnValuesUpdated();
                                        layout.InitView();
                                        layout.CurrentPreset = layoutPreset as LayoutsPreset;
                                        layout.Presets.Add(layoutPreset as LayoutsPreset);
                                        layout.ZIndexView = (layoutPreset as LayoutsPreset).ZIndex;

                                        LayoutEditorComponents.Insert(insertIndex, new LayoutItemTemplate()
                                        {
                                            ActualPreset = textWTMsPreset,
                                            LayoutComponent = layout,
                                            Name = layoutPreset.Metadata.Name,
                                            Icon = new BitmapImage(new Uri(GetPresetImage(textWTMsPreset)))
                                        });
                                        // The preset is passed through an as cast, which yields
                                        // null if it is not a TextWatermarksPreset.
                                        workspace.AddNewObjectPreview(LayoutEditorComponents[insertIndex].LayoutComponent, textWTMsPreset as TextWatermarksPreset, TextWTMsComponent);
                                        workspace.SetBinding(layout);
                                        layout.Refresh += new WAFramework.Component.RefreshHandler(workspace.Redraw);
                                        layout.PreModifyEvent += PreModifyHandler;
                                    }
                                }
                            }
                            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshLayoutPresets: end reading text watermarks layout");
                        }
                    }
                    else
                    {
                        // Unlicensed text watermarks add their full preset count to
                        // hiddenZIndexCount.
                        hiddenZIndexCount += CurrentProfile.References[Semantics.TEXT_WATERMARK].Count;
                    }
                }
                #endregion

                #region SIGNATURE layout
                if (CurrentProfile.References.ContainsKey(Semantics.SIGNATURE))
                {
                    // The signature feature gates the whole category; the certificate checks below
                    // then gate each signature preset.
                    if (LayoutEditorData.GetLicFeature(LicFeatureType.Signature) == "1")
                    {
                        var signaturesPresets = CurrentProfile.References[Semantics.SIGNATURE];
                        if (signaturesPresets != null && signaturesPresets.Count > 0)
                        {
                            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshLayoutPresets: start reading signatures layout");
                            foreach (var signaturesPreset in signaturesPresets)
                            {
                                if (signaturesPreset.References.ContainsKey(Semantics.LAYOUT) && signaturesPreset.References[Semantics.LAYOUT].Count > 0)
                                {
                                    // A signature is hidden when the license feature for its
                                    // certificate type is exactly "0"; hiddenZIndexCount then
                                    // grows by one for that preset, whatever its layout count. A
                                    // null or other value does not hide it.
                                    if (((signaturesPreset as SignaturesPreset).CertificateType == CertificateType.FileCertificate && LayoutEditorData.GetLicFeature(LicFeatureType.FileCertificate) == "0") ||
                                        ((signaturesPreset as SignaturesPreset).CertificateType == CertificateType.SystemCertificate && LayoutEditorData.GetLicFeature(LicFeatureType.SystemCertificate) == "0"))
                                    {
                                        hiddenZIndexCount++;
                                    }
                                    else
                                    {
                                        foreach (var layoutPreset in signaturesPreset.References[Semantics.LAYOUT]) //there should be only one
                                        {
                                            int insertIndex = GetInsertIndex(layoutPreset as LayoutsPreset);

                                            // Marks that a signature layout exists and makes this
                                            // preset the SignaturesComponent's current one; with
                                            // several signatures the last one processed stays
                                            // current.
                                            addedSignature = true;
                                            SignaturesComponent.CurrentPreset = signaturesPreset as SignaturesPreset;
                                            LayoutComponent layout = new LayoutComponent();
                                            // Signature layouts are single-page, unlike the other
                                            // objects.
                                            layout.HasMultiplePages = false;
                                            WafGlobalInformation.Instance.ValuesUpdated += new WafGlobalEventHandler(layout.GlobalInformationUpdated);
                                            WafGlobalInformation.Instance.OnValuesUpdated();
                                            layout.InitView();
                                            layout.CurrentPreset = layoutPreset as LayoutsPreset;
                                            layout.Presets.Add(layoutPreset as LayoutsPreset);
                                            // Unlike the other objects, the z-index comes from
                                            // index rather than the preset. After content, a
                                            // licensed overlay category, two image watermarks and
                                            // one text watermark, index is 5, so the signature
                                            // gets 5 * Z_INDEX_INCREMENT; index is not incremented
                                            // here, so every signature in one refresh gets the
                                            // same value.
                                            layout.ZIndexView = (index * Z_INDEX_INCREMENT);

                                            // Signatures are appended at the end of the list, so
                                            // the item just added is read back with Count - 1.
                                            LayoutEditorComponents.Add(new LayoutItemTemplate()
                                            {
                                                ActualPreset = signaturesPreset,
                                                LayoutComponent = layout,
                                                Name = layoutPreset.Metadata.Name,
                                                Icon = new BitmapImage(new Uri(GetPresetImage(signaturesPreset)))
                                            });
                                            workspace.AddNewObjectPreview(LayoutEditorComponents[LayoutEditorComponents.Count - 1].LayoutComponent, signaturesPreset as SignaturesPreset, SignaturesComponent);
                                            workspace.SetBinding(layout);
                                            layout.Refresh += new WAFramework.Component.RefreshHandler(workspace.Redraw);
                                            layout.PreModifyEvent += PreModifyHandler;
                                        }
                                    }
                                }
                            }
                            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshLayoutPresets: end reading signature layout");
                        }
                    }
                    else
                    {
                        hiddenZIndexCount += CurrentProfile.References[Semantics.SIGNATURE].Count;
                    }
                }
                #endregion

                //filling the layout objects list
                this.selectedLayoutObjects.ItemsSource = LayoutEditorComponents;
                // From here the object list shows the new collection.
                this.selectedLayoutObjects.DataContext = LayoutEditorComponents;

                // Restores the action list saved for this profile when ProfilesActions has an
                // entry for it; RefreshActionList then passes the new objects to the workspace.
                SetWorkspaceActions(CurrentProfile);

                workspace.RefreshActionList(LayoutEditorComponents);

                //select content layout object
                workspace.SelectObject(ContentLayoutComponent);

                //raise event for workspace to reflect selected object on canvas
                this.buttonTransform.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }

            //removing the pre modify event for all layout objects while the form is set
            foreach (var item in LayoutEditorComponents)
            {
                // Every object received exactly one PreModifyHandler subscription when it was
                // created, so one removal leaves none while SetNewForm and ModifySize change the
                // page.
                item.LayoutComponent.PreModifyEvent -= PreModifyHandler;
            }

            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshLayoutPresets: before setting form and page");
            // Margins are requested with the sides in portrait order: portrait passes width then
            // height, landscape passes height then width. After the swap in GetDefaultFormSize, a
            // landscape 297000 x 210000 form asks for GetFormMargins(210000, 297000).
            workspace.SetNewForm(formID, Workspace._formWidth, Workspace._formHeight, this.Orientation,
                                this.Orientation == Orientation.Portrait ? GetFormMargins(Workspace._formWidth, Workspace._formHeight) : GetFormMargins(Workspace._formHeight, Workspace._formWidth), false);

            // Runs while the handlers are still detached, after the new form is in place.
            workspace.ModifySize(false);
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshLayoutPresets: after setting form and page");

            //enabling the pre modify event for all layout objects
            foreach (var item in LayoutEditorComponents)
            {
                // Each object gets its single subscription back, and LoadedEnded is set only now,
                // after the form and size have been applied.
                item.LayoutComponent.PreModifyEvent += PreModifyHandler;
                item.LayoutComponent.LoadedEnded = true;
            }

            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshLayoutPresets: end");
        }
        #endregion
    }
}
