using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NovaPDFComponent.BordersComponentNamespace;
using NovaPDFComponent.ImageWatermarksComponentNamespace;
using NovaPDFComponent.LayoutComponentNamespace;
using NovaPDFComponent.OverlaysComponentNamespace;
using NovaPDFComponent.SignaturesComponentNamespace;
using NovaPDFComponent.TextWatermarksComponentNamespace;
using WAFramework;

namespace LayoutEditor
{
    /// <summary>
    /// The controls the hand-written InitializeComponent creates, and the steps the other partial files call
    /// </summary>
    public partial class LayoutEditorControl : UserControl
    {
        internal DropDownButton ButtonForms;
        internal DropDownButton ButtonOrientation;
        internal DropDownButton ButtonTextWTM;
        internal ImageDropDownButton ButtonImageWTM;
        internal DropDownButton ButtonOverlays;
        internal DropDownButton ButtonSignatures;
        internal Label ViewGroupLabel;
        internal Label WatermarksGroupLabel;
        internal Label OtherGroupLabel;
        internal Label sliderZoomValue;
        internal Separator ViewGroupSeparator;
        internal Separator WatermarksGroupSeparator;
        internal Separator OtherGroupSeparator;
        internal Button undoButton;
        internal Button redoButton;
        internal Button upButton;
        internal Button downButton;
        internal Button deleteButton;
        internal Button editButton;
        internal Button buttonResetMode;
        internal Grid LayoutAtomsPanel;
        internal Grid LayoutsListBoxGrid;
        internal Grid BorderContainer;
        internal Grid workspaceGrid;
        internal RowDefinition MyGrid;
        internal ListBox selectedLayoutObjects;
        internal LockButton ButtonLock;
        internal LayoutValues LayoutValues;
        internal TabItem ObjectValuesTab;
        internal TabItem PageValuesTab;
        internal NameAtom NameAtom;
        internal MeasurementUnitAtom MeasurementUnitAtom;
        internal AnchorsAtom AnchorsAtom;
        internal SizeAtom SizeAtom;
        internal AspectRatioAtom AspectRatioAtom;
        internal StretchingAtom StretchingAtom;
        internal RotationAtom RotationAtom;
        internal PagesAtom PagesAtom;
        internal BordersAtom UseBordersAtom;
        internal BorderSelectionAtom2 BordersSelectionsAtom;
        internal Workspace workspace;
        internal StackPanel selectRoot;
        internal ToggleButton buttonSelect;
        internal ToggleButton buttonTransform;
        internal ToggleButton buttonPanMode;
        internal Slider sliderZoom;

        /// <summary>
        /// Creates the layout object of a text or image watermark, overlay or signature, or brings back a deleted one,
        /// and shows it in the list and in the workspace
        /// </summary>
        /// <param name="type">The kind of object</param>
        /// <param name="selectedPreset">The watermark, overlay or signature preset</param>
        /// <param name="layoutComponent">The layout of a deleted object to bring back, or null for a new one</param>
        /// <param name="image">The preview of the deleted object</param>
        /// <returns>The layout preset of the object</returns>
        public LayoutsPreset AddNewLayoutComponent(DropDownItemsType type, Preset selectedPreset, LayoutComponent layoutComponent, object image)
        {
            Component component = SignaturesComponent;
            string semantic = Semantics.SIGNATURE;
            if (type == DropDownItemsType.TextWatermark)
            {
                component = TextWTMsComponent;
                semantic = Semantics.TEXT_WATERMARK;
            }
            else if (type == DropDownItemsType.ImageWatermark)
            {
                component = ImageWTMsComponent;
                semantic = Semantics.IMAGE_WATERMARK;
            }
            else if (type == DropDownItemsType.Overlay)
            {
                component = OverlaysComponent;
                semantic = Semantics.OVERLAY;
            }

            LayoutComponent layout = layoutComponent;
            if (layout == null)
            {
                layout = new LayoutComponent();
                WafGlobalInformation.Instance.ValuesUpdated += new WafGlobalEventHandler(layout.GlobalInformationUpdated);
                WafGlobalInformation.Instance.OnValuesUpdated();
                layout.InitView();
                string name = GenerateName(selectedPreset);
                LayoutsPreset newLayout = LayoutEditorData.RequestNewContextualPreset(Semantics.PROFILE + "/" + semantic + "/" + Semantics.LAYOUT) as LayoutsPreset;
                layout.CurrentPreset = newLayout;
                layout.Presets.Add(newLayout);
                layout.PresetNameView = name;
                if (type == DropDownItemsType.Signature)
                {
                    layout.HasMultiplePages = false;
                }
                layout.Refresh += new Component.RefreshHandler(workspace.Redraw);
                layout.PreModifyEvent += PreModifyHandler;
            }

            LayoutsPreset layoutPreset = layout.CurrentPreset as LayoutsPreset;
            if (layout.UseBorderView && BorderComponent.SelectedPreset != null && !(layoutPreset.References.ContainsKey(Semantics.BORDER) && layoutPreset.References[Semantics.BORDER].Count > 0))
            {
                // Delete clears a deleted object's border reference: give it the selected border again
                ChangeBorderReference(BorderComponent.SelectedPreset as BordersPreset, layout);
            }

            layoutPreset.FormWidth = Workspace._formWidth;
            layoutPreset.FormHeight = Workspace._formHeight;

            // a new object goes on top; one brought back goes to its place in the z order, above it moves up again (as Delete moved it down)
            int insertIndex = 0;
            if (layoutComponent == null)
            {
                layout.ZIndexView = LayoutEditorComponents.Count > 0 ? LayoutEditorComponents[LayoutEditorComponents.Count - 1].LayoutComponent.ZIndexView + Z_INDEX_INCREMENT : 0;
                insertIndex = LayoutEditorComponents.Count;
            }

            while (insertIndex < LayoutEditorComponents.Count && LayoutEditorComponents[insertIndex].LayoutComponent.ZIndexView < layout.ZIndexView)
            {
                insertIndex++;
            }

            for (int i = insertIndex; i < LayoutEditorComponents.Count; i++)
            {
                LayoutEditorComponents[i].LayoutComponent.ZIndexView += Z_INDEX_INCREMENT;
            }

            LayoutEditorComponents.Insert(insertIndex, new LayoutItemTemplate()
            {
                ActualPreset = selectedPreset,
                LayoutComponent = layout,
                Name = layout.PresetNameView,
                Icon = new BitmapImage(new Uri(GetPresetImage(selectedPreset)))
            });
            workspace.AddNewObjectPreview(layout, selectedPreset, component);
            workspace.SetBinding(layout);
            layout.LoadedEnded = true;
            selectedLayoutObjects.ItemsSource = LayoutEditorComponents;
            workspace.SelectObject(layout);
            layout.OnPreModify();
            return layoutPreset;
        }

        /// <summary>
        /// The preview of the content (or of an overlay) on the current form
        /// </summary>
        /// <param name="layoutComponent">The layout of the object</param>
        /// <param name="preset">The content or overlay preset</param>
        public object GetPreview(LayoutComponent layoutComponent, Preset preset)
        {
            Component component = preset is OverlaysPreset ? (Component)OverlaysComponent : ContentComponent;
            component.CurrentPreset = preset;
            GridContainer preview = component.GetPreview(Workspace._formWidth, Workspace._formHeight) as GridContainer;
            preview.Children.Add(new Border() { Background = Brushes.White, Opacity = 0.01d });
            return preview;
        }

        /// <summary>
        /// Adds back a deleted object (undo of a delete, redo of an add)
        /// </summary>
        internal void AddLayoutObject(Preset preset, LayoutComponent layoutComponent, object image)
        {
            if (preset is TextWatermarksPreset)
            {
                AddTextWTMLayout(preset, layoutComponent, image);
            }
            else if (preset is ImageWatermarksPreset)
            {
                AddImageWTMPreset(preset, layoutComponent, image);
            }
            else if (preset is OverlaysPreset)
            {
                AddOverlayLayout(preset, layoutComponent, image);
            }
            else if (preset is SignaturesPreset)
            {
                AddSignatureLayout(preset, layoutComponent, image);
            }
        }

        void IComponentConnector.Connect(int connectionId, object target)
        {
            // the controls are created in code by InitializeComponent: nothing to connect
        }
    }
}
