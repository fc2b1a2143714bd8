using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace WAFramework
{
    /// <summary>
    /// Base of every component: the presets it edits, the one shown and the events its host listens to.
    /// </summary>
    public class Component : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised with the name of what changed, so the host redraws it
        /// </summary>
        public delegate void RefreshHandler(object sender, string info);

        /// <summary>
        /// Raised before the component modifies its current preset
        /// </summary>
        public delegate void PreModifyEventHandler(object sender, EventArgs e);

        public event RefreshHandler Refresh;

        public event PreModifyEventHandler PreModifyEvent;

        public event PropertyChangedEventHandler PropertyChanged;

        private Preset _currentPreset;
        private Preset _selectedPreset;

        public Component()
        {
            Presets = new ObservableCollection<Preset>();
        }

        /// <summary>
        /// Identifies the kind of component to the host
        /// </summary>
        public Guid GUID { get; protected set; }

        public Collection<Preset> Presets { get; set; }

        /// <summary>
        /// The preset the component shows and edits
        /// </summary>
        public virtual Preset CurrentPreset
        {
            get { return _currentPreset; }
            set
            {
                _currentPreset = value;
                OnPropertyChanged("CurrentPreset");
            }
        }

        /// <summary>
        /// The preset selected in the component's list
        /// </summary>
        public virtual Preset SelectedPreset
        {
            get { return _selectedPreset; }
            set
            {
                _selectedPreset = value;
                OnPropertyChanged("SelectedPreset");
            }
        }

        /// <summary>
        /// Prepares the component's view before its presets are given
        /// </summary>
        public virtual void InitView()
        {
        }

        /// <summary>
        /// The visual of the current preset
        /// </summary>
        /// <param name="width">width of the form, or -1 for the preset's own size</param>
        /// <param name="height">height of the form, or -1 for the preset's own size</param>
        /// <returns>the preview element</returns>
        public virtual object GetPreview(double width, double height)
        {
            return null;
        }

        /// <summary>
        /// Tells the host that the current preset is about to change
        /// </summary>
        public void OnPreModify()
        {
            PreModifyEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called when the global information (WafGlobalInformation) changes
        /// </summary>
        public virtual void GlobalInformationUpdated(object sender, EventArgs e)
        {
        }

        protected void OnRefresh(string info)
        {
            Refresh?.Invoke(this, info);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
