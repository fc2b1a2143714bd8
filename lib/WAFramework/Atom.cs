using System.Windows;
using System.Windows.Controls;

namespace WAFramework
{
    /// <summary>
    /// A piece of a component's user interface; the host restricts it through its behavior.
    /// </summary>
    public class Atom : UserControl
    {
        private AtomBehavior _behavior = new AtomBehavior() { IsAvailable = true, IsCollapsable = false, IsVisible = true };

        /// <summary>
        /// The restriction applied to the atom (available, visible, collapsed)
        /// </summary>
        public AtomBehavior Behavior
        {
            get { return _behavior; }
            set { _behavior = value; }
        }

        /// <summary>
        /// Lets the user change the atom's values or not
        /// </summary>
        /// <param name="enable">true to enable</param>
        public virtual void Enable(bool enable)
        {
            IsEnabled = enable;
        }

        /// <summary>
        /// Folds the atom away when asked to
        /// </summary>
        /// <param name="collapse">true to collapse</param>
        public virtual void Collapse(bool collapse)
        {
            if (collapse)
            {
                Visibility = Visibility.Collapsed;
            }
        }
    }
}
