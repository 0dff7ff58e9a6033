using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.CustomControls
{
    /// <summary>
    /// An entry drawn without its underline (the border is left to the renderer, so here it is a plain <see cref="Entry"/>).
    /// </summary>
    public class NoBorderEntry : Entry
    {
    }
}
