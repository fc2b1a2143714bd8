using NovaPDFComponent.LayoutComponentNamespace;

namespace LayoutEditor
{
    /// <summary>
    /// An undoable change of a layout component; the workspace keeps them per profile
    /// </summary>
    public abstract class Action
    {
        /// <summary>
        /// The layout component changed by the action
        /// </summary>
        public LayoutComponent LayoutComponent { get; set; }

        /// <summary>
        /// Undoes or redoes the change
        /// </summary>
        /// <param name="actionType"></param>
        public abstract void PerformAction(ActionType actionType);

        /// <summary>
        /// Called where is necessary to check if the current action is equal to a new action
        /// </summary>
        /// <param name="obj"></param>
        public abstract bool IsEqualTo(object obj);
    }
}

namespace LayoutEditor.BaseObjects
{
    // the namespace UpDownAction imports; the actions' base is LayoutEditor.Action
}
