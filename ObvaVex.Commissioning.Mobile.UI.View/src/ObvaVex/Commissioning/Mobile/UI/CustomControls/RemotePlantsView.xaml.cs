using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.CustomControls
{
    /// <summary>
    /// The choice of a remote plant and device (bound to a RemotePlantsViewModel): one row per option, tapped to choose its
    /// value, and the connect button.
    /// </summary>
    public partial class RemotePlantsView : ContentView
    {
        public RemotePlantsView()
        {
            InitializeComponent();
        }
    }
}
