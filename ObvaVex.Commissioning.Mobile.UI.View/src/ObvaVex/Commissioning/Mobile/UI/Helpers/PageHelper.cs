using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.Helpers
{
    /// <summary>
    /// Lets go of the view models of the pages that leave the screen.
    /// </summary>
    public static class PageHelper
    {
        /// <summary>
        /// Lets go of the view model of a page removed from a shell (for a navigation stack, of each page on it): it leaves,
        /// released until its next appearance. The binding context stays: the page is told it disappears after its removal.
        /// </summary>
        public static void ClearChildPage(Element child)
        {
            if (child is NavigationPage navigationPage)
                foreach (Page page in navigationPage.Navigation.NavigationStack)
                    (page.BindingContext as BaseMobileNavigableViewModel)?.Leave();
            else
                ((child as Page)?.BindingContext as BaseMobileNavigableViewModel)?.Leave();
        }

        /// <summary>Clears the binding context of a page (nothing for no page).</summary>
        public static void ClearBindingContext(Page page)
        {
            if (page != null)
                page.BindingContext = null;
        }
    }
}
