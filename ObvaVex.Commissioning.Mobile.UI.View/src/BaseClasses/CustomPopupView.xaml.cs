/*
 * Abstract base for popup-style pages that turns the hardware back button into the bound view
 * model's cancel command.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Diagnostics.CodeAnalysis;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;

namespace ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses
{
    public abstract partial class CustomPopupView : InitContentPage
    {
        public CustomPopupView()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            CustomPopupViewModel vm = BindingContext as CustomPopupViewModel;
            if (vm != null)
            {
                if(vm.OnCancel != null && vm.OnCancel.CanExecute(null))
                    vm.OnCancel.Execute(null);
            }

            // Returning true always consumes the back press, so closing is left to OnCancel.
            // Nothing happens when the context is not a CustomPopupViewModel or the command cannot
            // run.
            return true;
        }
    }
}
