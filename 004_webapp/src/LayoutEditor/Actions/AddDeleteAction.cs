using WAFramework;

namespace LayoutEditor
{
    /// <summary>
    /// Store data about an object added to or deleted from the layout
    /// </summary>
    internal class AddDeleteAction : Action
    {
        /// <summary>
        /// The control on which the actions are performed.
        /// </summary>
        public LayoutEditorControl LayoutEditorControl { get; set; }
        /// <summary>
        /// Added or deleted.
        /// </summary>
        public AddDeleteType AddDeleteType { get; set; }
        /// <summary>
        /// The preset of the object (text or image watermark, overlay, signature)
        /// </summary>
        public Preset ObjectPreset { get; set; }
        /// <summary>
        /// The preview of the object in the workspace
        /// </summary>
        public object ObjectPreview { get; set; }

        /// <summary>
        /// Generate undo/redo actions: undoing an add deletes the object, undoing a delete adds it back
        /// </summary>
        /// <param name="actionType"></param>
        public override void PerformAction(ActionType actionType)
        {
            if ((actionType == ActionType.Undo) == (AddDeleteType == AddDeleteType.Add))
            {
                this.LayoutEditorControl.Delete(LayoutComponent);
            }
            else
            {
                this.LayoutEditorControl.AddLayoutObject(ObjectPreset, LayoutComponent, ObjectPreview);
            }
        }

        /// <summary>
        /// Called where is necessary to check if the current action is equal to a new action
        /// </summary>
        /// <param name="obj"></param>
        public override bool IsEqualTo(object obj)
        {
            if (obj is AddDeleteAction)
            {
                var action = obj as AddDeleteAction;
                return LayoutComponent == action.LayoutComponent && AddDeleteType == action.AddDeleteType && ObjectPreset == action.ObjectPreset;
            }
            return false;
        }
    }
}
