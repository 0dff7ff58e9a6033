/*
 * Loads the XAML layout of the filter category page, on top of the InitContentPage base.
 */
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FilterView : InitContentPage
    {
        public FilterView()
        {
            InitializeComponent();
        }
    }
}
