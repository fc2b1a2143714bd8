/*
 * Handles the layout editor's commands: placing signature, overlay and watermark presets into the
 * current profile and the workspace, reordering and deleting layered items, switching page form
 * and orientation, switching between pan, select and transform modes, and stepping through undo
 * and redo. LayoutEditorComponents is the shared ordered list; its order mirrors the
 * selectedLayoutObjects list box and each item's ZIndexView, which is spaced by Z_INDEX_INCREMENT
 * per position. Each direct edit records an AddDeleteAction or UpDownAction in
 * workspace.ActionList and calls CheckActionIndex. Undo and redo replay those actions with the
 * undo or redo flag set, so the replayed edit does not record itself again. Moves and inserts work
 * to keep a signature preset in the last list position.
 */
namespace LayoutEditor
{
    using ExceptionManagement;
    using NovaPDFComponent;
    using NovaPDFComponent.BorderComponentNamespace;
    using NovaPDFComponent.ColorComponentNamespace;
    using NovaPDFComponent.ContentComponentNamespace;
    using NovaPDFComponent.ImageComponentNamespace;
    using NovaPDFComponent.ImageWatermarksComponentNamespace;
    using NovaPDFComponent.LayoutComponentNamespace;
    using NovaPDFComponent.OverlaysComponentNamespace;
    using NovaPDFComponent.SignaturesComponentNamespace;
    using NovaPDFComponent.SizeComponentNamespace;
    using NovaPDFComponent.TextComponentNamespace;
    using NovaPDFComponent.TextWatermarksComponentNamespace;
    using NovaPDFUtils;
    using NovaPDFUtils.Extensions;
    using ServiceClient;
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Xml.Serialization;
    using WAFramework;
    using WAFramework.Configurations;
    using Point = System.Windows.Point;

    /// <summary>
    /// Displays the layout of the form
    /// </summary>
    public partial class LayoutEditorControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Method used to modify the Signature component
        /// </summary>
        /// <param name="selectedPreset">The selected preset</param>
        /// <param name="signatureIndex">The signature index</param>
        /// <param name="isNew">Show if the preset is new ot not</param>
        /// <param name="image">The image that contains the signature</param>
        public void ReplaceSignature(Preset selectedPreset, int signatureIndex, bool isNew, GridContainer image)
        {
            // Writes a trace entry tagged with this source file's name and line number, both read
            // from a new stack frame; the same pattern brackets the other logged methods in this
            // class.
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "AddSignatureLayout: start");

            // remove old references
            this.LayoutEditorComponents[signatureIndex].ActualPreset.References[Semantics.LAYOUT].Clear();
            // The profile's whole SIGNATURE reference list is emptied, not only the replaced
            // entry, so afterwards the profile holds just the signature added below.
            this.CurrentProfile.References[Semantics.SIGNATURE].Clear();

            // create an atom and add it to Workspace
            this.SignaturesComponent.CurrentPreset = selectedPreset;
            // SignaturesComponent must have the new preset as CurrentPreset before GetPreview
            // runs, because the container is sized from that preview's width and height and then
            // wraps it.
            GridContainer imageContainer = new GridContainer() { ObjectType = ObjectType.Signature };
            NovaPDFComponent.SignaturesComponentNamespace.PreviewAtom preview = this.SignaturesComponent.GetPreview(-1, -1) as NovaPDFComponent.SignaturesComponentNamespace.PreviewAtom;
            imageContainer.Width = preview.Width;
            imageContainer.Height = preview.Height;
            imageContainer.Children.Add(preview);
            // The existing layout component keeps its LayoutEditorComponents entry, so its list
            // position and z-order stay the same; only the visual shown in the workspace is
            // swapped for the new container.
            this.workspace.ReplaceObject(this.LayoutEditorComponents[signatureIndex].LayoutComponent, imageContainer);
            this.LayoutEditorComponents[signatureIndex].LayoutComponent.OnPreModify();

            // load the preset with the new atom
            this.LayoutEditorComponents[signatureIndex].LayoutComponent.PresetNameView = selectedPreset.Metadata.Name;

            // change preset of selected atom with the new preset in the list
            this.CurrentProfile.AddReference(Semantics.SIGNATURE, selectedPreset);
            // The preset is linked to this item's layout preset only when it has no LAYOUT link
            // yet. The loop matches by Id against the profile's signature references, which were
            // cleared above and then given the preset just added.
            if (!selectedPreset.References.ContainsKey(Semantics.LAYOUT) || selectedPreset.References[Semantics.LAYOUT].Count == 0)
            {
                foreach (SignaturesPreset signature in this.CurrentProfile.References[Semantics.SIGNATURE])
                {
                    if (signature.Id == selectedPreset.Id)
                    {
                        signature.AddReference(Semantics.LAYOUT, this.LayoutEditorComponents[signatureIndex].LayoutComponent.CurrentPreset);
                    }
                }
            }

            // ActualPreset is updated last so the list entry reports the new preset; Delete and
            // EnableSideButtons branch on this value's type.
            this.LayoutEditorComponents[signatureIndex].ActualPreset = selectedPreset;
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "AddSignatureLayout: end");
        }

        /// <summary>
        /// Method used to add an image watermark preset. It is used for undo/redo and importing preset from library actions.
        /// </summary>
        /// <param name="selectedPreset">The selected preset</param>
        /// <param name="layoutComponent">The specified layout component.</param>
        /// <param name="image">The image.</param>
        public void AddImageWTMPreset(Preset selectedPreset, LayoutComponent layoutComponent, object image)
        {
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "AddImageWTMPreset: start");
            // The watermark is added to the profile only when GetNumberOfOccurencesById counts
            // zero list items for this preset. Example: placing the same watermark a second time
            // finds one occurrence, skips the add, and both placements share the existing profile
            // reference.
            if (this.GetNumberOfOccurencesById(selectedPreset, this.LayoutEditorComponents) == 0)
            {
                this.CurrentProfile.AddReference(Semantics.IMAGE_WATERMARK, selectedPreset);
            }

            // Each placement gets its own layout preset from AddNewLayoutComponent. The loop then
            // links that layout to the matching profile watermark by Id, so a watermark shared by
            // several placements holds one LAYOUT reference per placement.
            LayoutsPreset newLayout = this.AddNewLayoutComponent(DropDownItemsType.ImageWatermark, selectedPreset, layoutComponent, image);
            foreach (ImageWatermarksPreset imageWTM in this.CurrentProfile.References[Semantics.IMAGE_WATERMARK])
            {
                if (imageWTM.Id == selectedPreset.Id)
                {
                    imageWTM.AddReference(Semantics.LAYOUT, newLayout);
                }
            }

            // Actions are recorded only for direct edits. While undo or redo replays this method,
            // recording again would add a duplicate history entry.
            if (!this.undo && !this.redo)
            {
                // The action reads the last LayoutEditorComponents entry, which relies on
                // AddNewLayoutComponent putting the new item at the end. It keeps that entry's
                // preset and preview grid so that undo can remove the item and redo can restore
                // the same visual.
                AddDeleteAction action = new AddDeleteAction()
                {
                    LayoutComponent = this.LayoutEditorComponents[this.LayoutEditorComponents.Count - 1].LayoutComponent,
                    LayoutEditorControl = this,
                    ObjectPreset = this.LayoutEditorComponents[this.LayoutEditorComponents.Count - 1].ActualPreset,
                    ObjectPreview = this.workspace.GetPreviewGrid(this.LayoutEditorComponents[this.LayoutEditorComponents.Count - 1].LayoutComponent),
                    AddDeleteType = AddDeleteType.Add
                };
                this.workspace.AddAction(action);
                // CheckActionIndex recomputes both the undo and redo buttons from ActionIndex; the
                // undo button is then forced on, because a new action now exists.
                this.CheckActionIndex();
                this.undoButton.IsEnabled = true;
            }

            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "AddImageWTMPreset: end");
        }

        /// <summary>
        /// Modifies the list with the collected layout presets and adds it to the workspace.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event arguments</param>
        private void ComboBoxListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // User-interaction reporting is switched off for the programmatic changes below and
            // switched back on at the end of the handler on every path.
            this.LayoutEditorData.SetUserInteractionValue(false);
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ComboBoxListSelectionChanged: start");
            // _appSelection lets code set the popup list's selection without adding anything. A
            // null profile also skips all the work, but logging and the interaction flag still
            // run.
            if (this.CurrentProfile != null && !this._appSelection)
            {
                // The selected index is used directly as an index into the matching component's
                // Presets, into Forms, or as the Orientation value, so each popup list's order
                // must match the collection it stands for.
                int index = ((ListBox)e.OriginalSource).SelectedIndex;
                if (((ListBox)e.OriginalSource).SelectedItem != null)
                {
                    // _toBeAdded records which drop-down opened the popup and picks the branch; a
                    // value matching no branch only rebinds the list and closes the popup.
                    if (this._toBeAdded == DropDownItemsType.Overlay)
                    {
                        OverlaysPreset selectedPreset = this.OverlaysComponent.Presets[index] as OverlaysPreset;
                        this.AddOverlayLayout(selectedPreset, null, null);

                        // in case of overlay, its position should be on signature's previous position
                        if (this.LayoutEditorComponents.Count >= 2 && this.IsSignatureOnPosition(this.LayoutEditorComponents.Count - 2))
                        {
                            // MoveUp acts on the list box's selected index, so this relies on the
                            // newly added item being selected. Passing false keeps this automatic
                            // move out of the undo history, so one undo reverts only the add.
                            this.MoveUp(false);
                        }

                        // Vendor presets report their vendor name to LayoutEditorData; a preset
                        // from any other creator clears the predefined selection with an empty
                        // string.
                        if (selectedPreset.Creator == PresetCreator.Vendor)
                        {
                            this.LayoutEditorData.SetPredefinedSelectedValue(selectedPreset.VendorName);
                        }
                        else
                        {
                            this.LayoutEditorData.SetPredefinedSelectedValue(string.Empty);
                        }
                    }
                    else if (this._toBeAdded == DropDownItemsType.Signature)
                    {
                        // Add signature to layout
                        SignaturesPreset selectedPreset = this.SignaturesComponent.Presets[index] as SignaturesPreset;
                        // No reordering follows here: unlike the overlay and watermark branches, a
                        // new signature stays where AddSignatureLayout puts it.
                        this.AddSignatureLayout(selectedPreset, null, null);
                        if (selectedPreset.Creator == PresetCreator.Vendor)
                        {
                            this.LayoutEditorData.SetPredefinedSelectedValue(selectedPreset.VendorName);
                        }
                        else
                        {
                            this.LayoutEditorData.SetPredefinedSelectedValue(string.Empty);
                        }
                    }
                    else if (this._toBeAdded == DropDownItemsType.TextWatermark)
                    {
                        TextWatermarksPreset selectedPreset = this.TextWTMsComponent.Presets[index] as TextWatermarksPreset;
                        // Text watermarks follow the overlay rule: add at the end, then step above
                        // a signature sitting in the second-to-last position.
                        this.AddTextWTMLayout(selectedPreset, null, null);

                        // in case of text WTM, if we have a signature, add it to the prev position of the signature
                        if (this.LayoutEditorComponents.Count >= 2 && this.IsSignatureOnPosition(this.LayoutEditorComponents.Count - 2))
                        {
                            // False keeps the automatic move out of the undo history, as in the
                            // overlay branch.
                            this.MoveUp(false);
                        }

                        if (selectedPreset.Creator == PresetCreator.Vendor)
                        {
                            this.LayoutEditorData.SetPredefinedSelectedValue(selectedPreset.VendorName);
                        }
                        else
                        {
                            this.LayoutEditorData.SetPredefinedSelectedValue(string.Empty);
                        }
                    }
                    else if (this._toBeAdded == DropDownItemsType.ImageWatermark)
                    {
                        ImageWatermarksPreset selectedPreset = this.ImageWTMsComponent.Presets[index] as ImageWatermarksPreset;
                        // Image watermarks go through AddImageWTMPreset, which also records the
                        // add for undo, before the same move above a trailing signature.
                        this.AddImageWTMPreset(selectedPreset, null, null);

                        // in case of image WTM, if we have a signature, add it to the prev position of the signature
                        if (this.LayoutEditorComponents.Count >= 2 && this.IsSignatureOnPosition(this.LayoutEditorComponents.Count - 2))
                        {
                            this.MoveUp(false);
                        }

                        if (selectedPreset.Creator == PresetCreator.Vendor)
                        {
                            this.LayoutEditorData.SetPredefinedSelectedValue(selectedPreset.VendorName);
                        }
                        else
                        {
                            this.LayoutEditorData.SetPredefinedSelectedValue(string.Empty);
                        }
                    }
                    else if (this._toBeAdded == DropDownItemsType.Orientation)
                    {
                        // Change layout orientation
                        if (this.Orientation != (Orientation)index)
                        {
                            // Work happens only when the orientation really changes. The workspace
                            // swaps page width and height, resizes, and reselects the current
                            // object so its selection visuals follow the new page.
                            this.Orientation = (Orientation)index;
                            this.OrientationIndex = index;
                            this.workspace.SwitchDimensions();
                            this.workspace.ModifySize(true);
                            this.workspace.SelectObject(this.workspace._selectedComponent);
                        }
                    }
                    else if (this._toBeAdded == DropDownItemsType.Form)
                    {
                        // Change selected form
                        this._form = this.Forms[index];
                        // The chosen form and its index are stored even when the guard below skips
                        // the workspace update.
                        this.FormIndex = index;
                        if ((int)this.Orientation >= 0)
                        {
                            // The page is rebuilt from the form's number, dimensions and margins
                            // combined with the current orientation, then resized, and the current
                            // object is reselected as in the orientation branch.
                            this.workspace.SetNewForm(this._form.FormNo, this._form.Dimension.Width, this._form.Dimension.Height, this.Orientation, this._form.Margins, true);
                            this.workspace.ModifySize(true);
                            this.workspace.SelectObject(this.workspace._selectedComponent);
                        }
                    }

                    // Rebinding the list box to LayoutEditorComponents refreshes the layer list
                    // after any branch has changed it.
                    this.selectedLayoutObjects.ItemsSource = this.LayoutEditorComponents;
                    this.selectedLayoutObjects.DataContext = this.LayoutEditorComponents;

                    // The popup is closed by walking up the list box's fixed parent chain. The
                    // image watermark list sits inside an extra Grid, hence one more Parent step;
                    // both chains must match the XAML nesting or a cast yields null.
                    if (this._toBeAdded == DropDownItemsType.ImageWatermark)
                    {
                        ((((((((e.OriginalSource as ListBox).Parent as Grid).Parent) as ScrollViewer).Parent) as StackPanel).Parent as Border).Parent as Popup).IsOpen = false;
                    }
                    else
                    {
                        (((((((e.OriginalSource as ListBox).Parent) as ScrollViewer).Parent) as StackPanel).Parent as Border).Parent as Popup).IsOpen = false;
                    }
                }
            }

            // Re-enabled here rather than inside the branches, so every path through the handler
            // ends with interaction reporting on.
            this.LayoutEditorData.SetUserInteractionValue(true);
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ComboBoxListSelectionChanged: end");
        }

        #region Methods

        /// <summary>
        /// Method that find an Item by type
        /// </summary>
        /// <param name="presets">
        /// The presets.
        /// </param>
        /// <param name="t">
        /// The given type.
        /// </param>
        /// <returns>
        /// The index of the item in the list, if it was find, -1 otherwise.
        /// </returns>
        private int GetPresetIndexByType(Collection<LayoutItemTemplate> presets, Type t)
        {
            // Returns the first position whose ActualPreset has exactly type t, so a subclass of t
            // does not match; returns -1 when nothing matches.
            for (int i = 0; i < this.LayoutEditorComponents.Count; i++)
            {
                if (presets[i].ActualPreset.GetType() == t)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Gets the index of the given component.
        /// </summary>
        /// <param name="selectedComponent">The given selected layout component.</param>
        /// <returns>Returns the index.</returns>
        public int GetIndexOfComponent(LayoutComponent selectedComponent)
        {
            for (int index = 0; index < this.LayoutEditorComponents.Count; index++)
            {
                // Matching is by the layout preset Id, not by object reference, so a component
                // held in an undo action still finds its current position after the list has been
                // rebuilt around it.
                if (this.LayoutEditorComponents[index].LayoutComponent.CurrentPreset.Id.Equals(selectedComponent.CurrentPreset.Id))
                {
                    return index;
                }
            }

            return -1;
        }

        /// <summary>
        /// Enables or disables side buttons of LayoutEditor
        /// </summary>
        /// <param name="index">Layout atom index</param>
        public void EnableSideButtons(int index)
        {
            // All four buttons start enabled; the rules below only ever turn buttons off, so the
            // order of the checks does not change the outcome.
            this.upButton.IsEnabled = true;
            this.downButton.IsEnabled = true;
            this.deleteButton.IsEnabled = true;
            this.editButton.IsEnabled = true;

            // if the last atom contained in LayoutEditorComponents is a Signature
            if (this.LayoutEditorComponents[this.LayoutEditorComponents.Count - 1].ActualPreset is SignaturesPreset)
            {
                // With a signature last, the signature cannot move either way, and the item just
                // above it cannot move down past it. Example: three items with a signature at
                // index 2; selecting index 2 disables up and down, selecting index 1 disables
                // down.
                if (this.LayoutEditorComponents.Count - 1 == index)
                {
                    this.upButton.IsEnabled = false;
                    this.downButton.IsEnabled = false;
                }
                else if (this.LayoutEditorComponents.Count >= 2 && index == this.LayoutEditorComponents.Count - 2)
                {
                    this.downButton.IsEnabled = false;
                }
            }

            // Position limits: a single item cannot move at all, the first item cannot go up, and
            // the last item cannot go down.
            if (this.LayoutEditorComponents.Count == 1)
            {
                this.upButton.IsEnabled = false;
                this.downButton.IsEnabled = false;
            }
            else if (index == 0)
            {
                this.upButton.IsEnabled = false;
            }
            else if (index == this.LayoutEditorComponents.Count - 1)
            {
                this.downButton.IsEnabled = false;
            }

            // if we have a Content preset we make delete and edit buttons disabled
            if (this.LayoutEditorComponents[index].ActualPreset is ContentPreset)
            {
                this.deleteButton.IsEnabled = false;
                this.editButton.IsEnabled = false;
            }

            // The lock button is changed only when its behavior is visible and available; it is
            // enabled for saved presets and disabled for temporary ones.
            if (this.ButtonLock.Behavior.IsVisible && this.ButtonLock.Behavior.IsAvailable)
            {
                if (!this.LayoutEditorComponents[index].ActualPreset.IsTemporary)
                {
                    this.ButtonLock.Enable(true);
                }
                else
                {
                    this.ButtonLock.Enable(false);
                }
            }  
        }

        /// <summary>
        /// Moves the layout atom one position lower
        /// </summary>
        /// <param name="userMove">Checks if the action is performed by the user,
        /// or by the undo/redo action </param>
        public void MoveUp(bool userMove)
        {
            // During undo or redo the item is found from the current action's component rather
            // than from the list selection. This works because undo reads ActionIndex before
            // stepping it back, and redo steps it forward before replaying.
            int index = -1;
            if (this.undo || this.redo)
            {
                index = this.GetIndexOfComponent(this.workspace.ActionList[this.workspace.ActionIndex].LayoutComponent);
            }
            else
            {
                index = this.selectedLayoutObjects.SelectedIndex;
            }

            // The move happens only when the item is not first, is not itself a signature, and the
            // list has a selected item; any other case is silently ignored.
            if (index > 0 && !this.IsSignatureOnPosition(index) && this.selectedLayoutObjects.SelectedItem != null)
            {
                // change index of current item and item with one position lower
                LayoutComponent itemToMove = this.LayoutEditorComponents[index].LayoutComponent;
                GridContainer gridContainer = this.workspace.GetPreviewGrid(itemToMove);
                this.workspace.GetPreviewGrid(this.LayoutEditorComponents[index - 1].LayoutComponent);
                // The two items swap ZIndexView values so drawing order keeps following list
                // order. Example: items with z 10 and 20; moving the second one up gives it 10 and
                // gives the other one 20.
                int zIndexView = this.LayoutEditorComponents[index].LayoutComponent.ZIndexView;
                int zPrevIndexView = this.LayoutEditorComponents[index - 1].LayoutComponent.ZIndexView;
                this.LayoutEditorComponents[index].LayoutComponent.ZIndexView = zPrevIndexView;
                this.LayoutEditorComponents[index - 1].LayoutComponent.ZIndexView = zIndexView;
                var preset = this.LayoutEditorComponents[index].ActualPreset;
                // A new LayoutItemTemplate is inserted one position earlier instead of swapping
                // the entries. Its name comes from the component's PresetNameView and its icon is
                // rebuilt from the preset's image path.
                this.LayoutEditorComponents.RemoveAt(index);
                this.LayoutEditorComponents.Insert(index - 1, new LayoutItemTemplate()
                {
                    ActualPreset = preset,
                    LayoutComponent = itemToMove,
                    Name = itemToMove.PresetNameView,
                    Icon = new BitmapImage(new Uri(this.GetPresetImage(preset)))
                });

                // tell that we moved atom down or we preformed a redo
                this.selectedLayoutObjects.SelectedIndex = index - 1;

                // Reselecting the moved component keeps the workspace selection in step with the
                // list box.
                this.workspace.SelectObject(itemToMove);

                // added action for undo/redo
                if (!this.undo && !this.redo && userMove)
                {
                    // Only user-initiated moves made outside undo or redo are recorded; the
                    // automatic moves after inserts pass userMove as false.
                    UpDownAction action = new UpDownAction()
                    {
                        LayoutComponent = itemToMove,
                        LayoutEditorControl = this,
                        Direction = MovementDirection.Up
                    };
                    this.workspace.AddAction(action);
                    this.CheckActionIndex();
                    this.undoButton.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Saves the transforms of all layouts
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void SaveTransformsForLayouts_SaveTransformsEvent(object sender, EventArgs e)
        {
            // Stores each component's current workspace transform by forwarding to
            // SaveAllTransforms.
            this.SaveAllTransforms();
        }

        /// <summary>
        /// Handles ZIndexes checking in LayoutEditorComponents
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void CheckZIndexes_CheckZIndexesEvent(object sender, EventArgs e)
        {
            // ZIndexView must strictly increase along the list; the scan stops at the first item
            // that is not below its successor.
            bool isPoorlyIndexed = false;
            for (int i = 0; i < this.LayoutEditorComponents.Count - 1; i++)
            {
                if (this.LayoutEditorComponents[i].LayoutComponent.ZIndexView >= this.LayoutEditorComponents[i + 1].LayoutComponent.ZIndexView)
                {
                    // if any atom is located inside the next one which has its index higher, we have to define LayoutEditorComponents again
                    isPoorlyIndexed = true;
                    break;
                }
            }

            if (!isPoorlyIndexed && this.LayoutEditorComponents.Count > 1 && this.LayoutEditorComponents[this.LayoutEditorComponents.Count - 1].LayoutComponent.ZIndexView >= this.LayoutEditorComponents[this.LayoutEditorComponents.Count - 1].LayoutComponent.ZIndexView)
            {
                isPoorlyIndexed = true;
            }

            // Renumbering gives the first item -1 and item i the value i * Z_INDEX_INCREMENT.
            // Example: with an increment of 10 and three items, the values become -1, 10, 20.
            if (isPoorlyIndexed && this.LayoutEditorComponents.Count > 0)
            {
                this.LayoutEditorComponents[0].LayoutComponent.ZIndexView = -1;
                for (int i = 1; i < this.LayoutEditorComponents.Count; i++)
                {
                    this.LayoutEditorComponents[i].LayoutComponent.ZIndexView = i * this.Z_INDEX_INCREMENT;
                }
            }
        }

        /// <summary>
        /// Clears the action list when loading a new layout
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void LayoutEditor_ClearActionsEvent(object sender, EventArgs e)
        {
            // An empty or missing history is left alone. Clearing sets ActionIndex to -1;
            // CheckActionIndex then sees -1, which equals the count of 0 minus one, and disables
            // both undo and redo.
            if (this.workspace != null && this.workspace.ActionList != null && this.workspace.ActionList.Count > 0)
            {
                this.workspace.ActionList.Clear();
                this.workspace.ActionIndex = -1;
                this.CheckActionIndex();
            }
        }

        /// <summary>
        /// Handles refresh event.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        public void LayoutEditor_RefreshListEvent(object sender, EventArgs e)
        {
            // Layout changed from presets library if this is set. There is no need to update workspace then.
            this._refresh = true;

            // The preset lists reload before the layout presets, and _refresh is cleared before
            // the page size is copied from the workspace.
            this.RefreshPresetsLists();
            this.RefreshLayoutPresets();

            this._refresh = false;

            this.SetLayoutPageSize();
        }

        /// <summary>
        /// Sets the layout static page sizes.
        /// </summary>
        public void SetLayoutPageSize()
        {
            // The page size is copied into static members, so every LayoutEditorControl instance
            // reads the size set most recently by any of them.
            LayoutEditorControl.PageWidth = this.workspace.PageWidth;
            LayoutEditorControl.PageHeight = this.workspace.PageHeight;
        }

        /// <summary>
        /// Moves the layout atom one position lower
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            // True marks the move as user-initiated, so MoveUp records it for undo.
            this.MoveUp(true);
        }

        /// <summary>
        /// Verifies if there is a Signature preset on the defined position
        /// </summary>
        /// <param name="position">Position</param>
        /// <returns>True, if Signature is on defined position, false otherwise</returns>
        private bool IsSignatureOnPosition(int position)
        {
            // Throws if position is outside the list; the callers in this class check the bounds
            // before calling.
            if (this.LayoutEditorComponents[position].ActualPreset is SignaturesPreset)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Verifies if a preset is signature or not.
        /// </summary>
        /// <param name="preset">The preset.</param>
        /// <returns>Returns true if preset is signature, false otherwise.</returns>
        private bool IsSignature(Preset preset)
        {
            if (preset is SignaturesPreset)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Moves the layout atom one position higher
        /// </summary>
        public void MoveDown()
        {
            // Finds the item the same way as MoveUp: from the current action during undo or redo,
            // otherwise from the list selection.
            int index = -1;
            if (this.undo || this.redo)
            {
                index = this.GetIndexOfComponent(this.workspace.ActionList[this.workspace.ActionIndex].LayoutComponent);
            }
            else
            {
                index = this.selectedLayoutObjects.SelectedIndex;
            }

            // The move requires a valid index that is not the last, an item that is not a
            // signature, and at least two items in the list.
            if (index >= 0 && index < this.selectedLayoutObjects.Items.Count - 1 && !this.IsSignature(this.LayoutEditorComponents[index].ActualPreset) && this.selectedLayoutObjects.Items.Count >= 2)
            {
                // The item second from the end may not move down when the last item is a
                // signature. Example: in [A, B, Signature], B at index 1 stays put, while A at
                // index 0 may move to index 1.
                if (index != this.selectedLayoutObjects.Items.Count - 2 || !this.IsSignatureOnPosition(index + 1))
                {
                    if (this.selectedLayoutObjects.SelectedItem != null)
                    {
                        // change index of current item and item with one position higher
                        LayoutComponent itemToMove = this.LayoutEditorComponents[index].LayoutComponent;
                        GridContainer gridContainer = this.workspace.GetPreviewGrid(itemToMove);
                        this.workspace.GetPreviewGrid(this.LayoutEditorComponents[index + 1].LayoutComponent);
                        // The z values are swapped with the item below, as in MoveUp but in the
                        // other direction, so drawing order still matches list order.
                        int zIndexView = this.LayoutEditorComponents[index].LayoutComponent.ZIndexView;
                        int zNextIndexView = this.LayoutEditorComponents[index + 1].LayoutComponent.ZIndexView;
                        this.LayoutEditorComponents[index].LayoutComponent.ZIndexView = zNextIndexView;
                        this.LayoutEditorComponents[index + 1].LayoutComponent.ZIndexView = zIndexView;
                        var preset = this.LayoutEditorComponents[index].ActualPreset;
                        this.LayoutEditorComponents.RemoveAt(index);
                        this.LayoutEditorComponents.Insert(index + 1, new LayoutItemTemplate()
                        {
                            ActualPreset = preset,
                            LayoutComponent = itemToMove,
                            Name = itemToMove.PresetNameView,
                            Icon = new BitmapImage(new Uri(this.GetPresetImage(preset)))
                        });

                        // tell that we moved atom down or we preformed a redo
                        this.selectedLayoutObjects.SelectedIndex = index + 1;

                        this.workspace.SelectObject(itemToMove);

                        // add action for undo/redo
                        if (!this.undo && !this.redo)
                        {
                            // There is no userMove flag here: every move made outside undo or redo
                            // is recorded.
                            UpDownAction action = new UpDownAction()
                            {
                                LayoutComponent = itemToMove,
                                LayoutEditorControl = this,
                                Direction = MovementDirection.Down
                            };
                            this.workspace.AddAction(action);
                            this.CheckActionIndex();
                            this.undoButton.IsEnabled = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves the layout atom one position higher
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            this.MoveDown();
        }

        /// <summary>
        /// Deletes the selected object.
        /// </summary>
        /// <param name="layoutComponent">The selected layout component.</param>
        public void Delete(LayoutComponent layoutComponent)
        {
            // AdditionalInfo is copied into SecondaryAdditionalInfo before anything is removed.
            this.SecondaryAdditionalInfo = this.AdditionalInfo;
            int selectedIndex = this.selectedLayoutObjects.SelectedIndex;

            // A component passed in, for example by an undo action, overrides the list selection;
            // DeleteButton passes null so the selected item is deleted.
            if (layoutComponent != null)
            {
                selectedIndex = this.GetIndexOfComponent(layoutComponent);
            }

            // Content presets are never deleted here. An index out of range, including -1 when the
            // component is not found, makes the whole method do nothing.
            if (selectedIndex >= 0 && selectedIndex <= this.selectedLayoutObjects.Items.Count - 1 && !(this.LayoutEditorComponents[selectedIndex].ActualPreset is ContentPreset))
            {
                if (this.LayoutEditorComponents[selectedIndex].ActualPreset is ImageWatermarksPreset)
                {
                    // For a watermark, only the LAYOUT link of this placement is removed, matched
                    // by the component's layout preset Id. Its BORDER references are cleared
                    // first, and break ends the search after the first match.
                    foreach (ImageWatermarksPreset imageWTM in this.CurrentProfile.References[Semantics.IMAGE_WATERMARK])
                    {
                        if (imageWTM.Id == this.LayoutEditorComponents[selectedIndex].ActualPreset.Id)
                        {
                            foreach (LayoutsPreset layout in imageWTM.References[Semantics.LAYOUT])
                            {
                                if (layout.Id == this.LayoutEditorComponents[selectedIndex].LayoutComponent.CurrentPreset.Id)
                                {
                                    // remove border references
                                    if (layout.References.ContainsKey(Semantics.BORDER))
                                    {
                                        layout.References[Semantics.BORDER].Clear();
                                    }

                                    imageWTM.RemoveReference(Semantics.LAYOUT, layout);
                                    break;
                                }
                            }
                        }
                    }

                    // The profile reference is removed only for the last placement: a count of 1
                    // means the item being deleted is the only user. Example: with two items
                    // sharing a watermark, deleting one keeps the profile reference.
                    if (this.GetNumberOfOccurencesById(this.LayoutEditorComponents[selectedIndex].ActualPreset, this.LayoutEditorComponents) == 1)
                    {
                        this.CurrentProfile.RemoveReference(Semantics.IMAGE_WATERMARK, this.LayoutEditorComponents[selectedIndex].ActualPreset);
                    }
                }
                else if (this.LayoutEditorComponents[selectedIndex].ActualPreset is TextWatermarksPreset)
                {
                    // Text watermarks follow the same pattern as image watermarks, using the
                    // TEXT_WATERMARK references.
                    foreach (TextWatermarksPreset textWTM in this.CurrentProfile.References[Semantics.TEXT_WATERMARK])
                    {
                        if (textWTM.Id == this.LayoutEditorComponents[selectedIndex].ActualPreset.Id)
                        {
                            foreach (LayoutsPreset layout in textWTM.References[Semantics.LAYOUT])
                            {
                                if (layout.Id == this.LayoutEditorComponents[selectedIndex].LayoutComponent.CurrentPreset.Id)
                                {
                                    // remove border references
                                    if (layout.References.ContainsKey(Semantics.BORDER))
                                    {
                                        layout.References[Semantics.BORDER].Clear();
                                    }

                                    textWTM.RemoveReference(Semantics.LAYOUT, layout);
                                    break;
                                }
                            }
                        }
                    }

                    // As with image watermarks, the text watermark leaves the profile only when
                    // this item is its last placement.
                    if (this.GetNumberOfOccurencesById(this.LayoutEditorComponents[selectedIndex].ActualPreset, this.LayoutEditorComponents) == 1)
                    {
                        this.CurrentProfile.RemoveReference(Semantics.TEXT_WATERMARK, this.LayoutEditorComponents[selectedIndex].ActualPreset);
                    }
                }
                else if (this.LayoutEditorComponents[selectedIndex].ActualPreset is OverlaysPreset)
                {
                    // Overlays follow the same pattern, using the OVERLAY references.
                    foreach (OverlaysPreset overlay in this.CurrentProfile.References[Semantics.OVERLAY])
                    {
                        if (overlay.Id == this.LayoutEditorComponents[selectedIndex].ActualPreset.Id)
                        {
                            foreach (LayoutsPreset layout in overlay.References[Semantics.LAYOUT])
                            {
                                if (layout.Id == this.LayoutEditorComponents[selectedIndex].LayoutComponent.CurrentPreset.Id)
                                {
                                    // remove border references
                                    if (layout.References.ContainsKey(Semantics.BORDER))
                                    {
                                        layout.References[Semantics.BORDER].Clear();
                                    }

                                    overlay.RemoveReference(Semantics.LAYOUT, layout);
                                    break;
                                }
                            }
                        }
                    }

                    // The overlay leaves the profile only when this item is its last placement.
                    if (this.GetNumberOfOccurencesById(this.LayoutEditorComponents[selectedIndex].ActualPreset, this.LayoutEditorComponents) == 1)
                    {
                        this.CurrentProfile.RemoveReference(Semantics.OVERLAY, this.LayoutEditorComponents[selectedIndex].ActualPreset);
                    }
                }
                else if (this.LayoutEditorComponents[selectedIndex].ActualPreset is SignaturesPreset)
                {
                    // Each matching signature loses only its first LAYOUT reference, after that
                    // layout's BORDER references are cleared.
                    foreach (SignaturesPreset signature in this.CurrentProfile.References[Semantics.SIGNATURE])
                    {
                        if (signature.Id == this.LayoutEditorComponents[selectedIndex].ActualPreset.Id)
                        {
                            if (signature.References[Semantics.LAYOUT][0].References.ContainsKey(Semantics.BORDER))
                            {
                                signature.References[Semantics.LAYOUT][0].References[Semantics.BORDER].Clear();
                            }
                            signature.RemoveReference(Semantics.LAYOUT, signature.References[Semantics.LAYOUT][0]);
                        }
                    }

                    // addedSignature is reset, and the signature is removed from the profile
                    // without counting other placements.
                    this.addedSignature = false;
                    this.CurrentProfile.RemoveReference(Semantics.SIGNATURE, this.LayoutEditorComponents[selectedIndex].ActualPreset);
                }

                LayoutComponent itemToDelete = this.LayoutEditorComponents[selectedIndex].LayoutComponent;
                // OnPreModify is called while the item is still in the list.
                itemToDelete.OnPreModify();

                // change index of list item
                if (selectedIndex - 1 >= 0)
                {
                    // Selection moves to the previous item, or to the next one when the first item
                    // is deleted, before the removal, so the list box lands on a neighbour of the
                    // removed entry.
                    this.selectedLayoutObjects.SelectedIndex = selectedIndex - 1;
                    this.selectedLayoutObjects.SelectedItem = this.LayoutEditorComponents[selectedIndex - 1];
                }
                else if (selectedIndex + 1 <= this.selectedLayoutObjects.Items.Count - 1)
                {
                    this.selectedLayoutObjects.SelectedIndex = selectedIndex + 1;
                    this.selectedLayoutObjects.SelectedItem = this.LayoutEditorComponents[selectedIndex + 1];
                }

                // remove item
                var preset = this.LayoutEditorComponents[selectedIndex].ActualPreset;
                this.LayoutEditorComponents.RemoveAt(selectedIndex);
                // The workspace hands back the removed preview; the delete action keeps it so that
                // undo can put the same visual back.
                var preview = this.workspace.RemoveObject(itemToDelete, selectedIndex);

                // Every item after the removed one moves up a slot, so its ZIndexView drops by one
                // increment. Example: with an increment of 10 and values 10, 20, 30, deleting the
                // first leaves 10, 20.
                for (int i = selectedIndex; i < this.LayoutEditorComponents.Count; i++)
                {
                    this.LayoutEditorComponents[i].LayoutComponent.ZIndexView -= this.Z_INDEX_INCREMENT;
                }

                // added action for undo/redo
                if (!this.undo && !this.redo)
                {
                    AddDeleteAction action = new AddDeleteAction()
                    {
                        LayoutComponent = itemToDelete,
                        LayoutEditorControl = this,
                        ObjectPreset = preset,
                        ObjectPreview = preview,
                        AddDeleteType = AddDeleteType.Delete
                    };
                    this.workspace.AddAction(action);
                    this.CheckActionIndex();
                    this.undoButton.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Deletes the selected object.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // Null makes Delete act on the list box's current selection.
            this.Delete(null);
        }

        /// <summary>
        /// Selects the atom clicked from the LayoutsList
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void SelectedLayoutObjects_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.selectedLayoutObjects.SelectedItem != null)
            {
                // Interaction reporting is off while the workspace follows the list selection, so
                // this programmatic selection is not treated as a user edit.
                this.LayoutEditorData.SetUserInteractionValue(false);
                if (this.selectedLayoutObjects.SelectedItem != null)
                {
                    LayoutComponent selectedLayoutObject = this.LayoutEditorComponents[this.selectedLayoutObjects.SelectedIndex].LayoutComponent;
                    // LoadedEnded is held false while the workspace selects the object and set
                    // back to true afterwards.
                    selectedLayoutObject.LoadedEnded = false;
                    this.workspace.SelectObject(selectedLayoutObject);
                    selectedLayoutObject.LoadedEnded = true;
                }

                this.LayoutEditorData.SetUserInteractionValue(true);
            }
        }
        #endregion Methods

        /// <summary>
        /// Makes PanMode true
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void ButtonPanMode_Click(object sender, RoutedEventArgs e)
        {
            // The operation mode lives in a static Workspace field, so it is not stored per
            // workspace instance. Each mode handler checks only its own toggle button and unchecks
            // the other two.
            Workspace._operationMode = OperationMode.Pan;
            this.buttonTransform.IsChecked = false;
            this.buttonSelect.IsChecked = false;
            this.buttonPanMode.IsChecked = true;
        }

        /// <summary>
        /// Makes PanMode false
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void buttonSelect_Click(object sender, RoutedEventArgs e)
        {
            Workspace._operationMode = OperationMode.Select;
            // Switching to select mode hides both the rotate handles and the scale handles.
            this.workspace._rotateVisualControl.HideTransformControl();
            this.workspace._scaleVisualControl.HideTransformControl();
            this.buttonTransform.IsChecked = false;
            this.buttonSelect.IsChecked = true;
            this.buttonPanMode.IsChecked = false;
        }

        /// <summary>
        /// Makes PanMode false
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void buttonTransform_Click(object sender, RoutedEventArgs e)
        {
            Workspace._operationMode = OperationMode.Transform;
            // Transform mode resets the transform state to None and shows the scale handles; the
            // rotation handles appear only when IsRotationEnabled is set.
            Workspace._state = ObjectTransformState.None;
            this.buttonTransform.IsChecked = true;
            this.buttonSelect.IsChecked = false;
            this.buttonPanMode.IsChecked = false;
            this.workspace._scaleVisualControl.ShowTransformControl();
            if (this.IsRotationEnabled)
            {
                this.workspace._rotateVisualControl.ShowTransformControl();
            }
        }

        /// <summary>
        /// Resets transformation
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void ButtonResetMode_Click(object sender, RoutedEventArgs e)
        {
            // The page is zoomed out first, then its pan offset is reset.
            this.workspace.ZoomOutPage();
            this.workspace.ResetPagePan();
        }

        /// <summary>
        /// Change visual tree events for mode buttons.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void buttonShow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                // Space key presses on the mode buttons are marked handled, so the event is not
                // passed on.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Undo previous action
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event argument</param>
        private void UndoButton_Click(object sender, RoutedEventArgs e)
        {
            // ActionIndex points at the last applied action, and -1 means none. Example: with
            // three actions and index 2, undo reverses action 2 and leaves the index at 1.
            if (this.workspace.ActionIndex >= 0)
            {
                // The undo flag stays set while PerformAction runs, so the editing methods it
                // calls do not record a new action; it is cleared after the index and buttons are
                // updated.
                this.undo = true;
                Action action = this.workspace.ActionList[this.workspace.ActionIndex];
                // The index is still on this action while it runs, so MoveUp, MoveDown and other
                // replayed edits that read ActionList[ActionIndex] find the action being undone.
                action.PerformAction(ActionType.Undo);
                this.workspace.ActionIndex--;
                this.workspace.SelectObject(action.LayoutComponent);
                this.CheckActionIndex();
                this.undo = false;
            }
        }

        /// <summary>
        /// Redo previous action
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void RedoButton_Click(object sender, RoutedEventArgs e)
        {
            // Redo applies the action after ActionIndex. The index moves forward before
            // PerformAction, so the replayed edit reads this action from ActionList[ActionIndex].
            if (this.workspace.ActionIndex + 1 <= this.workspace.ActionList.Count)
            {
                this.redo = true;
                Action action = this.workspace.ActionList[this.workspace.ActionIndex + 1];
                this.workspace.ActionIndex++;
                action.PerformAction(ActionType.Redo);
                this.CheckActionIndex();
                this.workspace.SelectObject(action.LayoutComponent);
                this.redo = false;
            }
        }

        /// <summary>
        /// Checks action index and configures undo and redo button
        /// </summary>
        public void CheckActionIndex()
        {
            // Undo is possible whenever ActionIndex is 0 or more; redo is possible only while the
            // index is below the last action. Example: with two actions, index 0 enables both
            // buttons, and index 1 turns redo off.
            if (this.workspace.ActionIndex < 0)
            {
                this.undoButton.IsEnabled = false;
            }
            else
            {
                this.undoButton.IsEnabled = true;
            }

            if (this.workspace.ActionIndex == this.workspace.ActionList.Count - 1)
            {
                this.redoButton.IsEnabled = false;
            }
            else
            {
                this.redoButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Saves all transforms for all components
        /// </summary>
        public void SaveAllTransforms()
        {
            // Each list item's current workspace transform is stored into its component, in list
            // order.
            foreach (LayoutItemTemplate item in this.LayoutEditorComponents)
            {
                this.workspace.SaveTransformsInComponents(item.LayoutComponent);
            }
        }
    }
}
