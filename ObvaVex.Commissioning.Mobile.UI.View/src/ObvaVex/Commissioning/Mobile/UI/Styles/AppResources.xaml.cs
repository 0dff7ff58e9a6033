using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.Styles
{
    /// <summary>
    /// The resources of the app looked up by key: colours, Roboto font families and the <c>separator</c> style.
    /// </summary>
    public partial class AppResources : ResourceDictionary
    {
        public AppResources()
        {
            InitializeComponent();
        }
    }
}
