/*
 * Step view that, on appearing, hands TaskUtils.DoAction<Task> a lambda returning SetTime's Task,
 * so the returned task is passed on rather than dropped.
 */
using System.Threading.Tasks;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Mobile.Views.BaseClasses;
using ObvaVex.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    public class SetTimeView : FakeNavigableView<SetTimeViewModel>
    {
        protected override void OnAppear()
        {
            TaskUtils.DoAction<Task>(() =>
            {
                return this.ViewModel.SetTime();
            });
        }
    }
}
