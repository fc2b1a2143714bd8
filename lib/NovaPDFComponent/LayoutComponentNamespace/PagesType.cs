namespace NovaPDFComponent.LayoutComponentNamespace
{
    /// <summary>
    /// The pages of the printed document on which a layout object is placed
    /// </summary>
    public enum PagesType
    {
        /// <summary>
        /// Pages chosen by position (first, last, odd, even, all or ranges)
        /// </summary>
        OnPages,
        OnFormPage,
        OnPortraitPages,
        OnLandscapePages
    }
}
