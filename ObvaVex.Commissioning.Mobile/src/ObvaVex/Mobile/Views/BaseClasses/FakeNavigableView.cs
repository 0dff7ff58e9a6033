using ObvaVex.Components.ViewModels;

namespace ObvaVex.Mobile.Views.BaseClasses
{
    /// <summary>
    /// A view with no page: when its view model appears, the view runs its work (<see cref="OnAppear"/>) instead of being
    /// navigated to.
    /// </summary>
    /// <typeparam name="T">Type of the view model.</typeparam>
    public abstract class FakeNavigableView<T> : INavigableView where T : class, INavigableViewModel
    {
        #region Properties
        /// <summary>Gets or sets the binding id for this view.</summary>
        public string BindId { get; set; }

        /// <summary>Gets the view model that appeared (null once the view has disappeared).</summary>
        protected T ViewModel { get; private set; }
        #endregion

        #region Methods
        /// <summary>Takes the view model and runs the work of the view.</summary>
        public void Appear(INavigableViewModel viewModel)
        {
            ViewModel = viewModel as T;
            OnAppear();
        }

        /// <summary>Lets the view model go.</summary>
        public void Disappear() => ViewModel = null;

        /// <summary>The work the view does when its view model appears.</summary>
        protected abstract void OnAppear();
        #endregion
    }
}
