/*
 * Page navigation with optional modal display; GoBackAsync returns void, just like GoBack.
 */
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI
{
    public interface IMobileNavigator
    {
        void NavigateTo(object view, bool showModal = false);

        void GoBack(bool hideModal = false);

        void GoBackAsync(bool hideModal = false);
    }
}
