namespace Applica.UI
{
    /// <summary>
    /// The Applica app: the commissioning app with the constants and assemblies MainActivity gives it.
    /// </summary>
    public class App : ObvaVex.Commissioning.Mobile.UI.App
    {
    }
}
