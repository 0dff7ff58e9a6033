/*
 * Page that loads its XAML layout and adds nothing beyond its InitContentPage base.
 */
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class WarningsListView : InitContentPage
    {
        public WarningsListView()
        {
            InitializeComponent();
        }
    }
}
