using System;
using System.Linq;
using ObvaVex.Commissioning.Mobile.NFC;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Commissioning.Mobile.UI;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Components.Services;
using ObvaVex.Components.ViewModels;

namespace ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses
{
    /// <summary>
    /// Base class of the view models of the pages. <see cref="Appear"/> shows the page of the view model: the view is the type
    /// named as the view model without the "Model" suffix (ConnectionViewModel: ConnectionView), created with the view model
    /// as binding context. A view that is an <see cref="INavigableView"/> takes the appearance itself; any other view is handed
    /// to the <see cref="IMobileNavigator"/> registered in the IoC container.
    /// </summary>
    public partial class BaseMobileNavigableViewModel : BaseViewModel, INavigableViewModel
    {
        #region Fields
        private bool isInitialized;
        private string pageTitle;
        #endregion

        #region Properties
        /// <summary>Gets or sets the binding id for this view model.</summary>
        public string BindId { get; set; }

        /// <summary>Gets the service of the dialogs.</summary>
        public IDialogService DialogService => IoC.Instance.Resolve<IDialogService>();

        /// <summary>Gets the service that runs actions on the UI thread.</summary>
        public IDispatcherService DispatcherService => IoC.Instance.Resolve<IDispatcherService>();

        /// <summary>Gets or sets if the page is shown as a modal page.</summary>
        public bool IsModal { get; set; }

        /// <summary>Gets the service of the loading operations.</summary>
        public ILoadingService LoadingService => IoC.Instance.Resolve<ILoadingService>();

        /// <summary>Gets or sets the title of the page.</summary>
        public string PageTitle { get => pageTitle; set => SetProperty(ref pageTitle, value); }

        /// <summary>Gets or sets the view model of the page this page was opened from.</summary>
        public BaseViewModel Parent { get; set; }

        /// <summary>Gets the service of the platform.</summary>
        public IPlatformService PlatformService => IoC.Instance.Resolve<IPlatformService>();

        /// <summary>
        /// Gets the workspace of the connected device
        /// </summary>
        public MobileWorkspace MobileWorkspace => IoC.Instance.Resolve<WorkspaceDesignerViewModel>() as MobileWorkspace;

        /// <summary>
        /// Gets the NFC manager of the platform
        /// </summary>
        public BaseNFCManager NFCManager => IoC.Instance.Resolve<BaseNFCManager>();

        /// <summary>Gets or sets if the page is pushed on the current navigation stack (true) or starts a new one (false).</summary>
        public bool ShowInChildPage { get; set; } = true;

        /// <summary>Gets the navigator that shows the pages.</summary>
        protected IMobileNavigator Navigator => IoC.Instance.Resolve<IMobileNavigator>();
        #endregion

        #region Methods
        /// <summary>Shows the page of this view model, initializing the view model first if it is not yet.</summary>
        public virtual void Appear()
        {
            if (!isInitialized)
            {
                Initialize();
                isInitialized = true;
            }

            object view = CreateView();
            if (view is INavigableView navigableView)
                navigableView.Appear(this);
            else if (view != null)
                Navigator?.NavigateTo(view, IsModal);
        }

        /// <summary>
        /// Takes the page of the view model off the navigation and releases what the view model took when it appeared; it is
        /// initialized again on its next appearance.
        /// </summary>
        public virtual void Disappear()
        {
            if (!isInitialized)
                return;

            Leave();
            Navigator?.GoBack(IsModal);
        }

        /// <summary>
        /// Releases what the view model took when it appeared, once its page has left the screen (without navigating); it is
        /// initialized again on its next appearance.
        /// </summary>
        public void Leave()
        {
            if (!isInitialized)
                return;

            isInitialized = false;
            Release();
        }

        /// <summary>Prepares the view model (subscriptions, resources) before its first appearance.</summary>
        public virtual void Initialize()
        {
        }

        /// <summary>Notifies that every property has changed, so that the page reads them all again.</summary>
        public void RefreshAllPublicProperties() => OnPropertyChanged(string.Empty);

        /// <summary>Releases what <see cref="Initialize"/> took.</summary>
        public virtual void Release()
        {
        }

        /// <summary>Creates the view of this view model, with the view model as its binding context (null if there is none).</summary>
        protected virtual object CreateView()
        {
            string viewName = GetType().Name.EndsWith("Model") ? GetType().Name.Substring(0, GetType().Name.Length - "Model".Length) : null;
            Type viewType = viewName == null ? null : AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .FirstOrDefault(t => t.Name == viewName && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null);
            if (viewType == null)
                return null;

            object view = Activator.CreateInstance(viewType);
            if (view is Xamarin.Forms.BindableObject bindable)
                bindable.BindingContext = this;
            return view;
        }
        #endregion
    }
}
