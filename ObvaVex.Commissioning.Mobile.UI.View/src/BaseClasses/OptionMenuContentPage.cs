namespace ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses
{
    /// <summary>
    /// Base of the pages with an options menu built from their toolbar items.
    /// </summary>
    public class OptionMenuContentPage : InitContentPage
    {
        /// <summary>Tells that the toolbar items have changed, so that the options menu is built again.</summary>
        protected void OnToolbarItemAdded() => OnPropertyChanged(nameof(ToolbarItems));
    }
}
