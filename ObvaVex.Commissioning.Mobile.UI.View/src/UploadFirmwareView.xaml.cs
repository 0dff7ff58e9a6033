/*
 * Page that starts the view model's full download through TaskUtils.DoAction each time it appears.
 */
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Mobile.Views.BaseClasses;
using ObvaVex.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    public class UploadFirmwareView : FakeNavigableView<UploadFirmwareViewModel>
    {
        protected override void OnAppear()
        {
            TaskUtils.DoAction(ViewModel.FullDownload, $"{nameof(OnAppear)}");
        }
    }
}
