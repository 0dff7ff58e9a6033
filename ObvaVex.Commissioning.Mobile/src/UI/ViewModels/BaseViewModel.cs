using ObvaVex.Components.Entities;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    /// <summary>Base class of the view models and of the adapters that the pages bind to: they notify the changes of their properties.</summary>
    public class BaseViewModel : NotificableEntity
    {
    }
}
