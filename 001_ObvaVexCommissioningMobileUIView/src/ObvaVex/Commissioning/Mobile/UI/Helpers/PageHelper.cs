using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.Helpers
{
    /// <summary>
    /// Lets go of the view models of the pages that leave the screen.
    /// </summary>
    public static class PageHelper
    {
        /// <summary>Clears the binding context of a page removed from a shell; for a navigation stack, of each page on it.</summary>
        public static void ClearChildPage(Element child)
        {
            if (child is NavigationPage navigationPage)
                foreach (Page page in navigationPage.Navigation.NavigationStack)
                    ClearBindingContext(page);
            else
                ClearBindingContext(child as Page);
        }

        /// <summary>Clears the binding context of a page (nothing for no page).</summary>
        public static void ClearBindingContext(Page page)
        {
            if (page != null)
                page.BindingContext = null;
        }
    }
}
