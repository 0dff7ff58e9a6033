namespace ObvaVex.Components.ViewModels
{
    /// <summary>Represents a navigable view in the application. Used for navigation in the Main Frame.</summary>
    public interface INavigableViewModel : INavigable
    {
        /// <summary>Gets or sets if this view model should be open inside a modal window (ignoring the regions).</summary>
        bool IsModal { get; set; }

        /// <summary>Indications the view and view model is about to appear/activation. Used to load anything that is not require for application initialization.
        /// Called during the activation of the view model on the UI view.
        /// Usefull to initialize expensive resources like creating children view models.</summary>
        void Appear();

        /// <summary>Indications the view and its view model is about to disappear (be destroyed or disconnected).</summary>
        void Disappear();
    }
}
