namespace ObvaVex.Components.ViewModels
{
    /// <summary>General view that can be used in a View Model or can be completely standalone element.</summary>
    public interface INavigableView : INavigable
    {
        /// <summary>Executes on the UI the view is about to appear on the navigation.</summary>
        /// <remarks>Should be used to allocate resources only used in the current view.</remarks>
        /// <param name="viewModel">(Optional) The View Model to be connected to this view.</param>
        void Appear(INavigableViewModel viewModel);

        /// <summary>Executes on the UI the view is about to disappear on the navigation.</summary>
        void Disappear();
    }
}
