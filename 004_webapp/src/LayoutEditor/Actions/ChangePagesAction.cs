using NovaPDFComponent.LayoutComponentNamespace;

namespace LayoutEditor
{
    /// <summary>
    /// Store data about the pages a layout component is shown on
    /// </summary>
    internal class ChangePagesAction : Action
    {
        public PagesType PreviousPageSelection { get; set; }
        public PagesType PageSelection { get; set; }
        public string PreviousPagesRanges { get; set; }
        public string PagesRanges { get; set; }
        /// <summary>
        /// The form, orientation or page chosen for the page selection
        /// </summary>
        public ComboData PreviousComboSelection { get; set; }
        public ComboData ComboSelection { get; set; }

        /// <summary>
        /// Generate undo/redo actions
        /// </summary>
        /// <param name="actionType"></param>
        public override void PerformAction(ActionType actionType)
        {
            bool undo = actionType == ActionType.Undo;
            PagesType pageSelection = undo ? PreviousPageSelection : PageSelection;
            ComboData comboSelection = undo ? PreviousComboSelection : ComboSelection;

            LayoutComponent.PagesView = pageSelection;
            LayoutComponent.RangePagesView = undo ? PreviousPagesRanges : PagesRanges;
            if (pageSelection == PagesType.OnFormPage)
            {
                LayoutComponent.SelectedShowOnFormView = comboSelection;
            }
            else if (pageSelection == PagesType.OnPortraitPages || pageSelection == PagesType.OnLandscapePages)
            {
                LayoutComponent.SelectedShowOnOrientationView = comboSelection;
            }
            else
            {
                LayoutComponent.SelectedShowOnPageView = comboSelection;
            }
        }

        /// <summary>
        /// Called where is necessary to check if the current action is equal to a new action
        /// </summary>
        /// <param name="obj"></param>
        public override bool IsEqualTo(object obj)
        {
            if (obj is ChangePagesAction)
            {
                var action = obj as ChangePagesAction;
                return LayoutComponent == action.LayoutComponent && PreviousPageSelection == action.PreviousPageSelection && PageSelection == action.PageSelection
                    && PreviousPagesRanges == action.PreviousPagesRanges && PagesRanges == action.PagesRanges;
            }
            return false;
        }
    }
}
