/*
 * Page for a single manual. The code-behind only loads the XAML layout in its constructor;
 * everything else comes from the markup and its bindings.
 */
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using Xamarin.Forms;
using ObvaVex.Utils;
using ObvaVex.Commissioning.ViewModels;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using ObvaVex;


namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    [XamlFilePath("Views/ManualView.xaml")]
    public partial class ManualView : InitContentPage
    {
        public ManualView()
        {
            InitializeComponent();
        }
    }
}
