/*
 * Handlers that tie the layout editor's property atoms and toolbar buttons to the workspace and to
 * LayoutEditorData. Changes to a selected object's border or name become actions in
 * workspace.ActionList. Each change is followed by CheckActionIndex, and the handlers skip
 * recording while the undo, redo or _refresh flags are set. The New and Manage buttons for
 * borders, text and image watermarks, overlays and signatures each turn into one SendObjectRequest
 * call. The lock handler replaces a shared preset with a temporary copy in CurrentProfile's
 * reference lists. Restriction dictionaries from GetRestrictions decide which atoms and buttons
 * are enabled, visible or collapsed, and from that which transform modes are allowed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml.Serialization;
using NovaPDFComponent.BordersComponentNamespace;
using NovaPDFComponent.ImageWatermarksComponentNamespace;
using NovaPDFComponent.LayoutComponentNamespace;
using NovaPDFComponent.OverlaysComponentNamespace;
using NovaPDFComponent.SignaturesComponentNamespace;
using NovaPDFComponent.TextWatermarksComponentNamespace;
using ServiceClient;
using WAFramework;

namespace LayoutEditor
{
    public partial class LayoutEditorControl : UserControl, System.ComponentModel.INotifyPropertyChanged, IComponentConnector
    {
        /// <summary>
        /// Runs when a border preset is picked for the selected layout object. It returns at once
        /// when nothing is selected or while _refresh is set, so a programmatic refresh of the list
        /// records nothing.
        /// </summary>
        public void BordersSelectionsAtom_PresetSelectionChanged(object sender, RoutedEventArgs e)
        {
            if (selectedLayoutObjects.SelectedItem == null || _refresh)
                return;
            var border = BorderComponent.SelectedPreset as BordersPreset;
            var layoutEditorComponent = (selectedLayoutObjects.SelectedItem as LayoutItemTemplate).LayoutComponent;
            // The border width reaches the workspace before the recording guard, so it is updated
            // even during undo, redo or workspace-driven changes.
            workspace.SelectedBorderWidth = border.BorderWidth;
            // An action is recorded only outside undo, redo and workspace-originated edits, and
            // only when the component already references a border whose Id differs from the new
            // one. With current border Id A, picking B records a change; picking A again, or a
            // component with no border reference, records nothing.
            if (!_refresh && !undo && (!redo && !layoutEditorComponent._modifyInWorkspace) && (layoutEditorComponent.CurrentPreset.References.ContainsKey(Semantics.BORDER) && layoutEditorComponent.CurrentPreset.References[Semantics.BORDER].Count > 0 && (layoutEditorComponent.CurrentPreset.References[Semantics.BORDER][0] as BordersPreset).Id != border.Id))
            {
                // Both UseBorder flags are true because this path swaps one border for another; it
                // never switches borders on or off.
                var changeBorderAction = new ChangeBorderAction();
                changeBorderAction.LayoutEditor = this;
                changeBorderAction.LayoutComponent = layoutEditorComponent;
                changeBorderAction.PreviousUseBorder = true;
                changeBorderAction.UseBorder = true;
                object p;
                // p becomes the component's first border reference, or null when the BORDER list
                // is absent or empty.
                if (layoutEditorComponent.CurrentPreset.References.ContainsKey(Semantics.BORDER))
                {
                    p = layoutEditorComponent.CurrentPreset.References[Semantics.BORDER].Count > 0 ? (layoutEditorComponent.CurrentPreset.References[Semantics.BORDER][0] as BordersPreset) : null;
                }
                else
                {
                    p = null;
                }
                changeBorderAction.PreviousBorder = p as BordersPreset;
                changeBorderAction.Border = border;
                // The workspace flag is raised so it agrees with PreviousUseBorder = true on the
                // action.
                if (!workspace.SelectedComponentPreviousUseBorder)
                    workspace.SelectedComponentPreviousUseBorder = true;
                // The action is stored and the history index checked before ChangeBorderReference
                // runs, so PreviousBorder still holds the border that was in use.
                workspace.AddAction(changeBorderAction);
                CheckActionIndex();
                ChangeBorderReference(border, layoutEditorComponent);
                workspace.AddBorder(layoutEditorComponent);
                // OnPreModify runs after the reference swap and AddBorder, so the component sees
                // its new border when it is notified.
                layoutEditorComponent.OnPreModify();
                // Predefined presets pass their vendor name to LayoutEditorData; user-created
                // presets clear the value with an empty string.
                if (border.Creator == PresetCreator.Predefined)
                    LayoutEditorData.SetPredefinedSelectedValue(border.VendorName);
                else
                    LayoutEditorData.SetPredefinedSelectedValue(string.Empty);
            }
        }

        /// <summary>
        /// Runs when the name binding pushes a new value into the source. OnPreModify is always
        /// called, but at most one RenameAction is recorded for a run of edits on the same
        /// component; NameAtom_LostFocus later fills in its NewName.
        /// </summary>
        private void NameAtom_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            // Returns early when the list is missing, empty or has no selection, because the
            // indexer below uses SelectedIndex directly.
            if (selectedLayoutObjects == null || selectedLayoutObjects.Items.Count <= 0 || selectedLayoutObjects.SelectedIndex < 0)
                return;
            LayoutEditorComponents[selectedLayoutObjects.SelectedIndex].LayoutComponent.OnPreModify();
            // Since && binds tighter than ||, the last three terms form one condition: the newest
            // action is already a RenameAction for this same component. Typing "ab" then "abc"
            // therefore leaves one action, not two.
            if (undo || redo || LayoutEditorComponents[selectedLayoutObjects.SelectedIndex].LayoutComponent._modifyInWorkspace || workspace.ActionList.Count > 0 && workspace.ActionList[workspace.ActionList.Count - 1] is RenameAction && workspace.ActionList[workspace.ActionList.Count - 1].LayoutComponent == LayoutEditorComponents[selectedLayoutObjects.SelectedIndex].LayoutComponent)
                return;
            var renameAction = new RenameAction();
            var layoutComponent = LayoutEditorComponents[selectedLayoutObjects.SelectedIndex].LayoutComponent;
            renameAction.LayoutComponent = layoutComponent;
            // PreviousPresetName supplies the name from before the edit; the new name is not known
            // until focus leaves the field.
            renameAction.PreviousName = layoutComponent.PreviousPresetName;
            workspace.AddAction(renameAction);
            CheckActionIndex();
        }

        /// <summary>
        /// Exposes the routed BorderNewButtonClickEvent as a CLR event, so handlers can attach in
        /// XAML or code through AddHandler and RemoveHandler.
        /// </summary>
        public event RoutedEventHandler BorderNewButtonClick
        {
            add
            {
                AddHandler(LayoutEditorControl.BorderNewButtonClickEvent, value);
            }
            remove
            {
                RemoveHandler(LayoutEditorControl.BorderNewButtonClickEvent, value);
            }
        }

        /// <summary>
        /// Reuses the incoming args, changes their RoutedEvent and raises them from this control,
        /// so listeners of BorderNewButtonClick receive the atom's click.
        /// </summary>
        private void BordersSelectionsAtom_NewButtonClick(object sender, RoutedEventArgs e)
        {
            e.RoutedEvent = LayoutEditorControl.BorderNewButtonClickEvent;
            RaiseEvent(e);
        }

        /// <summary>
        /// Asks LayoutEditorData to create a new border (flag true), starting from the currently
        /// selected preset, under the Profile/Content/Layout/Border path. Any exception is logged
        /// and swallowed, so a failed request never leaves the click handler.
        /// </summary>
        private void BordersSelectionsAtom_NewButtonClick_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // new StackFrame(true) captures this call site, so the log gets this file's name
                // and line; without debug symbols the file name can be null.
                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "BordersSelectionsAtom_NewButtonClick_1: start", null);
                LayoutEditorData.SendObjectRequest(BorderComponent.GUID, BorderComponent.SelectedPreset as Preset, true, Semantics.PROFILE + "/" + Semantics.CONTENT + "/" + Semantics.LAYOUT + "/" + Semantics.BORDER);
                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "BordersSelectionsAtom_NewButtonClick_1: end", null);
            }
            catch (Exception ex)
            {
                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "BordersSelectionsAtom_NewButtonClick_1: exception " + ex.Message, null);
            }
        }

        /// <summary>
        /// Same request as the New button but with flag false, to open border management for the
        /// selected preset. Failures are logged and not rethrown.
        /// </summary>
        private void BordersSelectionsAtom_ManageButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "BordersSelectionsAtom_ManageButtonClick: start", null);
                LayoutEditorData.SendObjectRequest(BorderComponent.GUID, BorderComponent.SelectedPreset as Preset, false, Semantics.PROFILE + "/" + Semantics.CONTENT + "/" + Semantics.LAYOUT + "/" + Semantics.BORDER);
                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "BordersSelectionsAtom_ManageButtonClick: end", null);
            }
            catch (Exception ex)
            {
                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "BordersSelectionsAtom_ManageButtonClick: exception " + ex.Message, null);
            }
        }

        /// <summary>
        /// Text watermark creation passes no preset and uses the bare TEXT_WATERMARK semantic
        /// instead of a full profile path. Failures are logged and not rethrown.
        /// </summary>
        private void ButtonTextWTM_NewButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ButtonTextWTM_NewButtonClick: start", null);
                LayoutEditorData.SendObjectRequest(TextWTMsComponent.GUID, null, true, Semantics.TEXT_WATERMARK);
                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ButtonTextWTM_NewButtonClick: end", null);
            }
            catch (Exception ex)
            {
                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "ButtonTextWTM_NewButtonClick: exception " + ex.Message, null);
            }
        }

        /// <summary>
        /// Opens text watermark management (flag false) with no preset; the same log and catch
        /// pattern as the New button applies.
        /// </summary>
        private void ButtonTextWTM_ManageButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ButtonTextWTM_ManageButtonClick: start", null);
                LayoutEditorData.SendObjectRequest(TextWTMsComponent.GUID, null, false, Semantics.TEXT_WATERMARK);
                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ButtonTextWTM_ManageButtonClick: end", null);
            }
            catch (Exception ex)
            {
                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "ButtonTextWTM_ManageButtonClick: exception " + ex.Message, null);
            }
        }

        /// <summary>
        /// Has no try/catch, so any exception from SendObjectRequest propagates to WPF's event
        /// dispatch.
        /// </summary>
        private void ButtonImageWTM_NewButtonClick(object sender, RoutedEventArgs e)
        {
            LayoutEditorData.SendObjectRequest(ImageWTMsComponent.GUID, null, true, Semantics.IMAGE_WATERMARK);
        }

        /// <summary>
        /// Image watermark management request; like the New button, it has no logging or exception
        /// handling.
        /// </summary>
        private void ButtonImageWTM_ManageButtonClick(object sender, RoutedEventArgs e)
        {
            LayoutEditorData.SendObjectRequest(ImageWTMsComponent.GUID, null, false, Semantics.IMAGE_WATERMARK);
        }

        /// <summary>
        /// Overlay creation request with no preset; exceptions are logged and swallowed.
        /// </summary>
        private void ButtonOverlays_NewButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ButtonOverlays_NewButtonClick: start", null);
                LayoutEditorData.SendObjectRequest(OverlaysComponent.GUID, null, true, Semantics.OVERLAY);
                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ButtonOverlays_NewButtonClick: end", null);
            }
            catch (Exception ex)
            {
                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "ButtonOverlays_NewButtonClick: exception " + ex.Message, null);
            }
        }

        /// <summary>
        /// Overlay management request (flag false); exceptions are logged and swallowed.
        /// </summary>
        private void ButtonOverlays_ManageButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ButtonOverlays_ManageButtonClick: start", null);
                LayoutEditorData.SendObjectRequest(OverlaysComponent.GUID, null, false, Semantics.OVERLAY);
                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ButtonOverlays_ManageButtonClick: end", null);
            }
            catch (Exception ex)
            {
                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "ButtonOverlays_ManageButtonClick: exception " + ex.Message, null);
            }
        }

        /// <summary>
        /// Signature creation request; exceptions are not caught here.
        /// </summary>
        private void ButtonSignatures_NewButtonClick(object sender, RoutedEventArgs e)
        {
            LayoutEditorData.SendObjectRequest(SignaturesComponent.GUID, null, true, Semantics.SIGNATURE);
        }

        /// <summary>
        /// Signature management request; exceptions are not caught here.
        /// </summary>
        private void ButtonSignatures_ManageButtonClick(object sender, RoutedEventArgs e)
        {
            LayoutEditorData.SendObjectRequest(SignaturesComponent.GUID, null, false, Semantics.SIGNATURE);
        }

        /// <summary>
        /// Detaches the selected object from its shared preset. A copy under a new Id takes its
        /// place, the original's link to this layout is removed, and the copy is linked to the
        /// layout instead. A negative SelectedIndex means no selection, and then nothing is done.
        /// </summary>
        private void LockButton_Click(object sender, RoutedEventArgs e)
        {
            if (selectedLayoutObjects.SelectedIndex <= -1)
                return;
            int selectedIndex = selectedLayoutObjects.SelectedIndex;
            Preset originalPreset = LayoutEditorComponents[selectedIndex].ActualPreset;
            // The preset is loaded again by Id and then given IsTemporary and a fresh Guid, so
            // CurrentProfile treats it as a preset separate from the original.
            Preset preset = LayoutEditorData.LoadPresetById(originalPreset.Id);
            preset.IsTemporary = true;
            preset.Id = Guid.NewGuid();
            LayoutEditorComponents[selectedIndex].ActualPreset = preset;
            if (originalPreset is ImageWatermarksPreset)
            {
                // Finds the original in the profile's image watermark list, removes this layout
                // from it, and drops the original from the profile once no layout references it.
                for (int index = 0; index < CurrentProfile.References[Semantics.IMAGE_WATERMARK].Count; ++index)
                {
                    if (CurrentProfile.References[Semantics.IMAGE_WATERMARK][index].Id == originalPreset.Id)
                    {
                        foreach (LayoutsPreset layoutPreset in CurrentProfile.References[Semantics.IMAGE_WATERMARK][index].References[Semantics.LAYOUT])
                        {
                            if (layoutPreset.Id == LayoutEditorComponents[selectedIndex].LayoutComponent.CurrentPreset.Id)
                            {
                                // Once this layout is removed from the collection being
                                // enumerated, the break ends the foreach, so enumeration does not
                                // continue over the changed list.
                                CurrentProfile.References[Semantics.IMAGE_WATERMARK][index].RemoveReference(Semantics.LAYOUT, layoutPreset);
                                if (CurrentProfile.References[Semantics.IMAGE_WATERMARK][index].References[Semantics.LAYOUT].Count == 0)
                                    CurrentProfile.RemoveReference(Semantics.IMAGE_WATERMARK, CurrentProfile.References[Semantics.IMAGE_WATERMARK][index]);
                                break;
                            }
                        }
                    }
                }
                // The copy is added whether or not the original was found in the list.
                CurrentProfile.References[Semantics.IMAGE_WATERMARK].Add(preset);
            }
            else if (originalPreset is TextWatermarksPreset)
            {
                // Same detach logic for text watermarks.
                for (int index = 0; index < CurrentProfile.References[Semantics.TEXT_WATERMARK].Count; ++index)
                {
                    if (CurrentProfile.References[Semantics.TEXT_WATERMARK][index].Id == originalPreset.Id)
                    {
                        foreach (LayoutsPreset layoutPreset in CurrentProfile.References[Semantics.TEXT_WATERMARK][index].References[Semantics.LAYOUT])
                        {
                            if (layoutPreset.Id == LayoutEditorComponents[selectedIndex].LayoutComponent.CurrentPreset.Id)
                            {
                                CurrentProfile.References[Semantics.TEXT_WATERMARK][index].RemoveReference(Semantics.LAYOUT, layoutPreset);
                                if (CurrentProfile.References[Semantics.TEXT_WATERMARK][index].References[Semantics.LAYOUT].Count == 0)
                                    CurrentProfile.RemoveReference(Semantics.TEXT_WATERMARK, CurrentProfile.References[Semantics.TEXT_WATERMARK][index]);
                                break;
                            }
                        }
                    }
                }
                CurrentProfile.References[Semantics.TEXT_WATERMARK].Add(preset);
            }
            else if (originalPreset is OverlaysPreset)
            {
                // Same detach logic for overlays.
                for (int index = 0; index < CurrentProfile.References[Semantics.OVERLAY].Count; ++index)
                {
                    if (CurrentProfile.References[Semantics.OVERLAY][index].Id == originalPreset.Id)
                    {
                        foreach (LayoutsPreset layoutPreset in CurrentProfile.References[Semantics.OVERLAY][index].References[Semantics.LAYOUT])
                        {
                            if (layoutPreset.Id == LayoutEditorComponents[selectedIndex].LayoutComponent.CurrentPreset.Id)
                            {
                                CurrentProfile.References[Semantics.OVERLAY][index].RemoveReference(Semantics.LAYOUT, layoutPreset);
                                if (CurrentProfile.References[Semantics.OVERLAY][index].References[Semantics.LAYOUT].Count == 0)
                                    CurrentProfile.RemoveReference(Semantics.OVERLAY, CurrentProfile.References[Semantics.OVERLAY][index]);
                                break;
                            }
                        }
                    }
                }
                CurrentProfile.References[Semantics.OVERLAY].Add(preset);
            }
            else if (originalPreset is SignaturesPreset)
            {
                // Same detach logic for signatures. Preset types other than these four leave the
                // profile lists untouched.
                for (int index = 0; index < CurrentProfile.References[Semantics.SIGNATURE].Count; ++index)
                {
                    if (CurrentProfile.References[Semantics.SIGNATURE][index].Id == originalPreset.Id)
                    {
                        foreach (LayoutsPreset layoutPreset in CurrentProfile.References[Semantics.SIGNATURE][index].References[Semantics.LAYOUT])
                        {
                            if (layoutPreset.Id == LayoutEditorComponents[selectedIndex].LayoutComponent.CurrentPreset.Id)
                            {
                                CurrentProfile.References[Semantics.SIGNATURE][index].RemoveReference(Semantics.LAYOUT, layoutPreset);
                                if (CurrentProfile.References[Semantics.SIGNATURE][index].References[Semantics.LAYOUT].Count == 0)
                                    CurrentProfile.RemoveReference(Semantics.SIGNATURE, CurrentProfile.References[Semantics.SIGNATURE][index]);
                                break;
                            }
                        }
                    }
                }
                CurrentProfile.References[Semantics.SIGNATURE].Add(preset);
            }
            // Links the copy back to the selected component's layout preset, mirroring the link
            // removed from the original.
            preset.AddReference(Semantics.LAYOUT, LayoutEditorComponents[selectedIndex].LayoutComponent.CurrentPreset);
            LayoutEditorComponents[selectedIndex].LayoutComponent.OnPreModify();
            // The lock button is disabled and Locked is raised, so bindings on the selected item
            // re-evaluate now that it owns its own preset.
            ButtonLock.IsEnabled = false;
            LayoutEditorComponents[selectedIndex].NotifyPropertyChanged("Locked");
        }

        /// <summary>
        /// Loads the profile-level restrictions and applies them to the four toolbar buttons by
        /// semantic key. It then hides the group labels and separators whose buttons are all
        /// collapsed.
        /// </summary>
        private void ApplyEditorRestrictions()
        {
            if (_layoutEditorBehaviors == null)
            {
                _layoutEditorBehaviors = new Dictionary<string, AtomBehavior>();
            }
            else
            {
                _layoutEditorBehaviors.Clear();
            }
            // The GetRestrictions result replaces the field; the dictionary created or cleared
            // above is not the one used below.
            _layoutEditorBehaviors = LayoutEditorData.GetRestrictions(Semantics.PROFILE);

            // The semantic overload leaves a button untouched when its key is absent, so missing
            // entries keep the button's current state.
            ApplyAtomRestriction(_layoutEditorBehaviors, ButtonTextWTM, Semantics.TEXT_WATERMARK);
            ApplyAtomRestriction(_layoutEditorBehaviors, ButtonImageWTM, Semantics.IMAGE_WATERMARK);
            ApplyAtomRestriction(_layoutEditorBehaviors, ButtonOverlays, Semantics.OVERLAY);
            ApplyAtomRestriction(_layoutEditorBehaviors, ButtonSignatures, Semantics.SIGNATURE);

            // The checks compare with Collapsed only, and the semantic overload turns Hidden into
            // Collapsed, so restricted buttons trigger these checks. ButtonForms and
            // ButtonOrientation are not set in this method.
            if (ButtonForms.Visibility == Visibility.Collapsed && ButtonOrientation.Visibility == Visibility.Collapsed)
            {
                ViewGroupLabel.Visibility = Visibility.Collapsed;
                ViewGroupSeparator.Visibility = Visibility.Collapsed;
            }
            if (ButtonTextWTM.Visibility == Visibility.Collapsed && ButtonImageWTM.Visibility == Visibility.Collapsed)
            {
                WatermarksGroupLabel.Visibility = Visibility.Collapsed;
                WatermarksGroupSeparator.Visibility = Visibility.Collapsed;
            }
            // Only the Other group's label is collapsed; this group has no separator handled here.
            if (ButtonOverlays.Visibility == Visibility.Collapsed && ButtonSignatures.Visibility == Visibility.Collapsed)
            {
                OtherGroupLabel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Loads the restrictions for the selected object's type from the
        /// Profile/&lt;type&gt;/Layout path and applies them to the nine property atoms. It then
        /// sets which workspace transforms are allowed.
        /// </summary>
        public void ApplyObjectRestrictions(DropDownItemsType type)
        {
            if (_objectBehaviors == null)
            {
                _objectBehaviors = new Dictionary<string, AtomBehavior>();
            }
            else
            {
                _objectBehaviors.Clear();
            }

            // For any other DropDownItemsType the dictionary stays empty, and ApplyAtomRestriction
            // then resets every atom to fully available and visible.
            if (type == DropDownItemsType.ImageWatermark)
            {
                _objectBehaviors = LayoutEditorData.GetRestrictions(Semantics.PROFILE + "/" + Semantics.IMAGE_WATERMARK + "/" + Semantics.LAYOUT);
            }
            else if (type == DropDownItemsType.TextWatermark)
            {
                _objectBehaviors = LayoutEditorData.GetRestrictions(Semantics.PROFILE + "/" + Semantics.TEXT_WATERMARK + "/" + Semantics.LAYOUT);
            }
            else if (type == DropDownItemsType.Overlay)
            {
                _objectBehaviors = LayoutEditorData.GetRestrictions(Semantics.PROFILE + "/" + Semantics.OVERLAY + "/" + Semantics.LAYOUT);
            }
            else if (type == DropDownItemsType.Signature)
            {
                _objectBehaviors = LayoutEditorData.GetRestrictions(Semantics.PROFILE + "/" + Semantics.SIGNATURE + "/" + Semantics.LAYOUT);
            }

            // These calls must come before the checks below, which read atom.Behavior.
            ApplyAtomRestriction(_objectBehaviors, NameAtom);
            ApplyAtomRestriction(_objectBehaviors, AnchorsAtom);
            ApplyAtomRestriction(_objectBehaviors, AspectRatioAtom);
            ApplyAtomRestriction(_objectBehaviors, StretchingAtom);
            ApplyAtomRestriction(_objectBehaviors, SizeAtom);
            ApplyAtomRestriction(_objectBehaviors, RotationAtom);
            ApplyAtomRestriction(_objectBehaviors, UseBordersAtom);
            ApplyAtomRestriction(_objectBehaviors, MeasurementUnitAtom);
            ApplyAtomRestriction(_objectBehaviors, PagesAtom);


            // With rotation unavailable, rotation is disabled and its handle hidden. When it is
            // available, rotation is enabled and both handles shown only in Transform mode;
            // otherwise IsRotationEnabled keeps its value.
            if (!RotationAtom.Behavior.IsAvailable)
            {
                IsRotationEnabled = false;
                workspace._rotateVisualControl.HideTransformControl();
            }
            else
                if (Workspace._operationMode == OperationMode.Transform)
            {
                IsRotationEnabled = true;
                workspace._scaleVisualControl.ShowTransformControl();
                workspace._rotateVisualControl.ShowTransformControl();
            }

            // Scaling needs both Anchors and Size to be available; for example, Anchors available
            // but Size not disables scaling only.
            if (!AnchorsAtom.Behavior.IsAvailable || !SizeAtom.Behavior.IsAvailable)
            {
                IsScaleEnabled = false;
            }
            else
            {
                IsScaleEnabled = true;
            }

            // Translation depends only on the Anchors atom.
            if (!AnchorsAtom.Behavior.IsAvailable)
            {
                IsTranslationEnabled = false;
            }
            else
            {
                IsTranslationEnabled = true;
            }
        }

        /// <summary>
        /// Applies the behavior keyed by the atom's Name. An empty dictionary means no
        /// restrictions, and the atom is made enabled, visible and expanded; a non-empty dictionary
        /// without the atom's name leaves its previous Behavior and state untouched.
        /// </summary>
        private void ApplyAtomRestriction(Dictionary<string, AtomBehavior> behaviors, Atom atom)
        {
            if (behaviors.Count == 0)
            {
                // Enable, Visibility and Collapse are all driven from atom.Behavior, so the stored
                // Behavior and the on-screen state agree.
                atom.Behavior = new AtomBehavior() { IsAvailable = true, IsCollapsable = false, IsVisible = true };
                atom.Enable(atom.Behavior.IsAvailable);
                atom.Visibility = atom.Behavior.IsVisible ? Visibility.Visible : Visibility.Collapsed;
                atom.Collapse(atom.Behavior.IsCollapsable);
            }
            else
            {
                foreach (KeyValuePair<string, AtomBehavior> kvp in behaviors)
                {
                    if (kvp.Key == atom.Name)
                    {
                        atom.Behavior = kvp.Value;
                        atom.Enable(atom.Behavior.IsAvailable);
                        atom.Visibility = atom.Behavior.IsVisible ? Visibility.Visible : Visibility.Collapsed;
                        atom.Collapse(atom.Behavior.IsCollapsable);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Toolbar variant keyed by semantic rather than by atom name. It sets no default for an
        /// empty dictionary and does not call Collapse.
        /// </summary>
        private void ApplyAtomRestriction(Dictionary<string, AtomBehavior> behaviors, Atom atom, string semantic)
        {
            foreach (KeyValuePair<string, AtomBehavior> kvp in behaviors)
            {
                if (kvp.Key == semantic)
                {
                    atom.Behavior = kvp.Value;
                    atom.Enable(atom.Behavior.IsAvailable);
                    // An invisible button ends up Collapsed, not Hidden, so it gives up its layout
                    // space and the group checks in ApplyEditorRestrictions see it.
                    atom.Visibility = atom.Behavior.IsVisible ? Visibility.Visible : Visibility.Hidden;
                    if (atom.Visibility == Visibility.Hidden)
                    {
                        atom.Visibility = Visibility.Collapsed;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Completes the pending rename by writing the TextBox's text into the newest action when
        /// that action is a RenameAction. It does not check which component the action belongs to,
        /// and it assumes the event came from a TextBox.
        /// </summary>
        private void NameAtom_LostFocus(object sender, RoutedEventArgs e)
        {
            if (workspace.ActionList.Count > 0 && workspace.ActionList[workspace.ActionList.Count - 1] is RenameAction)
            {
                (workspace.ActionList[workspace.ActionList.Count - 1] as RenameAction).NewName = (e.OriginalSource as System.Windows.Controls.TextBox).Text;
            }
        }

        /// <summary>
        /// Turns a slider change into a relative zoom about the page centre; moving from 100 to 150
        /// gives zoomFactor 0.5. OldValue 0 is skipped, and shouldZoom lets callers move the slider
        /// without zooming.
        /// </summary>
        private void SliderZoom_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!workspace.zooming && e.OldValue != 0 && shouldZoom)
            {
                // Setting zooming before PageZoom and clearing it after means a ValueChanged
                // raised while PageZoom runs does not start a second zoom.
                workspace.zooming = true;
                double zoomFactor = (e.NewValue - e.OldValue) / 100;
                workspace.PageZoom(zoomFactor, new Point(workspace.PageWidth / 2, workspace.PageHeight / 2), true);
                workspace.zooming = false;
            }
        }

        /// <summary>
        /// Shows or hides the border atom's NewButton and ManageButton. Hidden keeps their layout
        /// space. Both buttons must already exist in the visual tree, which holds only once the
        /// atom's content has been built.
        /// </summary>
        public void SetLinkButtonVisibility(bool isVisible)
        {
            StackPanel panel = BordersSelectionsAtom.Content as StackPanel;

            Button newButton = FindVisualChildByName<Button>(panel, "NewButton");
            Button manageButton = FindVisualChildByName<Button>(panel, "ManageButton");
            newButton.Visibility = isVisible ? Visibility.Visible : Visibility.Hidden;
            manageButton.Visibility = isVisible ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Depth-first search of the visual tree. Each child's Name is checked before its own
        /// children are searched, so the first match in document order is returned, cast to T. Null
        /// is returned when nothing is found.
        /// </summary>
        public static T FindVisualChildByName<T>(DependencyObject parent, string name) where T : DependencyObject
        {
            var count = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child.GetValue(FrameworkElement.NameProperty) as string == name) return child as T;
                var result = FindVisualChildByName<T>(child, name);
                if (result != null) return result;
            }
            return null;
        }

        /// <summary>
        /// Scales the slider value, for example 100 times 1.25 gives 125. The change goes through
        /// SliderZoom_ValueChanged, which then zooms by a factor of 0.25 if shouldZoom is set.
        /// </summary>
        public void ScaleZoomLevel(double percent)
        {
            sliderZoom.Value *= percent;
        }
    }
}
