/*
 * Records swapping the signature at a given index for another preset and preview, keeping both
 * pairs so the editor control can put either one back. Undo passes the earlier pair and redo
 * passes the current pair to ReplaceSignature with isNew false, at the same ObjectIndex both
 * times. Only signature entries are replayed; other object types and other action types do
 * nothing.
 */
using NovaPDFComponent;
using WAFramework;
using static LayoutEditor.LayoutEditorControl;

namespace LayoutEditor
{
    internal class ReplaceAction : Action
    {
        /// <summary>
        /// The control whose ReplaceSignature does the work; it must be set before a signature
        /// action is replayed.
        /// </summary>
        public LayoutEditorControl LayoutEditorControl
        {
            get;
            set;
        }

        public DropDownItemsType ObjectType
        {
            get;
            set;
        }

        public int ObjectIndex
        {
            get;
            set;
        }

        public Preset PreviousObjectPreset
        {
            get;
            set;
        }

        public GridContainer PreviousObjectPreview
        {
            get;
            set;
        }

        public Preset CurrentObjectPreset
        {
            get;
            set;
        }

        public GridContainer CurrentObjectPreview
        {
            get;
            set;
        }

        public override void PerformAction (ActionType actionType)
        {
            switch (actionType)
            {
                case ActionType.Undo:
                    if (ObjectType == DropDownItemsType.Signature)
                        LayoutEditorControl.ReplaceSignature (PreviousObjectPreset, ObjectIndex, isNew: false, image: PreviousObjectPreview);
                break;
                case ActionType.Redo:
                    if (ObjectType == DropDownItemsType.Signature)
                        LayoutEditorControl.ReplaceSignature (CurrentObjectPreset, ObjectIndex, isNew: false, image: CurrentObjectPreview);
                break;
            }
        }

        public override bool IsEqualTo (object obj)
        {
            if (obj is ReplaceAction)
            {
                ReplaceAction action = obj as ReplaceAction;
                // Matching compares the component and both preset and preview pairs; ObjectType,
                // ObjectIndex and the editor control are not compared.
                return (LayoutComponent == action.LayoutComponent && PreviousObjectPreset == action.PreviousObjectPreset && PreviousObjectPreview == action.PreviousObjectPreview && CurrentObjectPreset == action.CurrentObjectPreset && CurrentObjectPreview == action.CurrentObjectPreview);
            }
            return false;
        }
    }
}
