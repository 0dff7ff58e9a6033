/*
 * Loads the XAML layout of the page that forces an app update, on top of the InitContentPage base.
 */
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForceAppUpdateView : InitContentPage
    {
        public ForceAppUpdateView()
        {
            InitializeComponent();
        }
    }
}
