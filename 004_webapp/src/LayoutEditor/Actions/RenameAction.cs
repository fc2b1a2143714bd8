/*
 * Records a change to the name a layout component shows, and replays it by writing one of the two
 * stored names into PresetNameView.
 */
using NovaPDFComponent;

namespace LayoutEditor
{
    internal class RenameAction : Action
    {
        public string PreviousName
        {
            get;
            set;
        }

        public string NewName
        {
            get;
            set;
        }

        public override void PerformAction (ActionType actionType)
        {
            // Undo restores PreviousName; every other action type, redo included, writes NewName.
            LayoutComponent.PresetNameView = (actionType == ActionType.Undo) ? PreviousName : NewName;
        }

        public override bool IsEqualTo (object obj)
        {
            if (obj is RenameAction)
            {
                RenameAction action = obj as RenameAction;
                return (LayoutComponent == action.LayoutComponent && PreviousName == action.PreviousName && NewName == action.NewName);
            }
            return false;
        }
    }
}
