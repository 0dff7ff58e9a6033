/*
 * Parameter comparison page whose code-behind only loads its XAML, so its content and behavior
 * come from markup and binding.
 */
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    public partial class ParametersCompareView : InitContentPage
    {
        public ParametersCompareView()
        {
            InitializeComponent();
        }
    }
}
