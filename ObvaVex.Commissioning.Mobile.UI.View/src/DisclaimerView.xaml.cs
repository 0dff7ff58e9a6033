/*
 * Disclaimer page whose code only loads its XAML layout on top of the InitContentPage base.
 */
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    [XamlFilePath("Views/DisclaimerView.xaml")]
    public partial class DisclaimerView : InitContentPage
    {
        public DisclaimerView()
        {
            InitializeComponent();
        }
    }
}
