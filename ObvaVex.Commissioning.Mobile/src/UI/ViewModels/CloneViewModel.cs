using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    /// <summary>
    /// Step without a page that saves the cloneable parameters of the connected device as a clone, under the name the user gives.
    /// </summary>
    public class CloneViewModel : InteractionCommandsViewModel
    {
        #region Methods
        /// <summary>Asks the name of the clone and saves it.</summary>
        public void Clone() => CloneMachineCommand.Execute(null);
        #endregion
    }
}
