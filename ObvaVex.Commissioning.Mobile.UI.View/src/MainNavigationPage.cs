/*
 * Navigation stack used as the shell's detail. Pushes and pops run inside UI-thread actions, and
 * the bar colors come from application resources. While the stack is visible it listens for
 * AtviseManager display requests. When the top page is a DynamicUIView, it pushes a new
 * DynamicUIView for the requested display. CustomOnBackButtonPressed and GetCustomNavigationIcon
 * run the same checks in the same order: open modal, single root page, then the sole home page
 * with data loaded. This keeps the bar icon in step with what back actually does.
 */
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI.Helpers;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Commissioning.WebServices.Atvise;
using ObvaVex.Commissioning.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.WebServices.Atvise.Services;
using ObvaVex.Components.Services;
using static ObvaVex.IoC;
using ObvaVex.Mobile.Views.Contracts;
using ObvaVex.Utils;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Page = Xamarin.Forms.Page;
using PageIos = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;


namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    public class MainNavigationPage : NavigationPage, IMobileNavigator, IIsDisappeared
    {
        IDispatcherService dispatcherService;
        /// <summary>
        /// The dispatcher and AtviseManager are resolved on first use and cached in their fields.
        /// </summary>
        protected IDispatcherService DispatcherService
            => dispatcherService ?? (dispatcherService = Instance.Resolve<IDispatcherService>());
        AtviseManager atviseManager;
        protected AtviseManager AtviseManager
            => atviseManager ?? (atviseManager = Instance.Resolve<AtviseManager>());
        /// <summary>
        /// Resolved on every access. When the cast gives null, callers treat it as data not loaded.
        /// </summary>
        MobileWorkspace MobileWorkspaceInstance
            => Instance.Resolve<WorkspaceDesignerViewModel>() as MobileWorkspace;

        /// <summary>
        /// Stays false from OnAppearing until OnDisappearing sets it.
        /// </summary>
        public bool IsDisappeared { get; private set; }

        public MainNavigationPage(Page root) : base(root)
        {
            // Both keys must exist in the application resources, because the dictionary indexer
            // throws for a missing key.
            BarBackgroundColor = (Color)Application.Current.Resources["ActionBarBackgroundColor"];
            BackgroundColor = (Color)Application.Current.Resources["ActionBarBackgroundColor"];
            BarTextColor = (Color)Application.Current.Resources["ActionBarTextColor"];
        }

        protected override void OnAppearing()
        {
            IsDisappeared = false;

            base.OnAppearing();

            // The handler is subscribed only while the page is visible and removed in
            // OnDisappearing. A hidden stack therefore ignores display requests, and repeated
            // appearances never attach the handler twice.
            AtviseManager.OpenDisplayRequested += AtviseManager_OpenDisplayRequested;
        }

        protected override void OnDisappearing()
        {
            AtviseManager.OpenDisplayRequested -= AtviseManager_OpenDisplayRequested;

            base.OnDisappearing();

            IsDisappeared = true;
        }

        protected override void OnChildRemoved(Element child, int oldLogicalIndex)
        {
            PageHelper.ClearChildPage(child);

            base.OnChildRemoved(child, oldLogicalIndex);
        }

        /// <summary>
        /// Returns true when the press was handled here. A modal gets default back handling. A
        /// single root page opens the menu instead and returns false. The sole home page, once
        /// workspace data is loaded, shows the logout view model. Anything else pops as usual. For
        /// example, [Login, Home] offers logout, while [Home, Other, Home] pops back to the first
        /// Home.
        /// </summary>
        public bool CustomOnBackButtonPressed()
        {
            bool isLastNavigationPage = false;
            bool isModalDialog = false;
            Type currentContetViewModelType = null;

            var navigation = Navigation;
            var mainMaster = Application.Current.MainPage as MasterDetailPage;

            if (navigation != null)
            {
                if (navigation.NavigationStack.Count > 0)
                {
                    var currentPage = navigation.NavigationStack.Last();
                    currentContetViewModelType = currentPage.BindingContext.GetType();
                }

                if (navigation.NavigationStack.Count == 1)
                {
                    isLastNavigationPage = true;
                }

                if (navigation.ModalStack.Count > 0)
                {
                    isModalDialog = true;
                }
            }


            if (isModalDialog)
            {
                return base.OnBackButtonPressed();
            }

            else if (isLastNavigationPage)
            {
                //>>Cuando llegas a la última página de navegación y le picas a hacia atrás,
                //lo q hago es lanzarme el menú incustro
                mainMaster.IsPresented = true;
                return false;
            }

            else if (currentContetViewModelType == MasterPageViewModel.GetHomeViewModelType())
            {
                if ((MobileWorkspaceInstance?.DataLoaded ?? false) && navigation != null)
                {
                    // Counts every page on the stack whose view model has the home type, so back
                    // pops normally whenever there is a second Home page.
                    int instancesCount = navigation.NavigationStack?.Count(page => page.BindingContext.GetType() == currentContetViewModelType) ?? default;

                    //Cuando solo existe una instancia en la pila de navegación del HomeViewModel
                    if (instancesCount <= 1)
                    {
                        // Logout starts through the view model's Appear rather than a pop, and
                        // true reports the press as consumed.
                        Instance.Resolve<LogoutViewModel>()?.Appear();

                        return true;
                    }
                }
            }

            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Picks the icon from the same checks as CustomOnBackButtonPressed, so a change to either
        /// method must be made in both. For example, with a modal open the icon is Back even on the
        /// root page.
        /// </summary>
        public IconType GetCustomNavigationIcon()
        {
            bool isLastNavigationPage = false;
            bool isModalDialog = false;
            Type currentContetViewModelType = null;

            var navigation = Navigation;
            if (navigation != null)
            {
                if (navigation.NavigationStack.Count > 0)
                {
                    var currentPage = navigation.NavigationStack.Last();
                    currentContetViewModelType = currentPage.BindingContext?.GetType();
                }

                if (navigation.NavigationStack.Count == 1)
                {
                    isLastNavigationPage = true;
                }

                if (navigation.ModalStack.Count > 0)
                {
                    isModalDialog = true;
                }
            }

            if (isModalDialog)
            {
                return IconType.Back;
            }

            else if (isLastNavigationPage)
            {
                return IconType.Menu;
            }

            else if (currentContetViewModelType == MasterPageViewModel.GetHomeViewModelType())
            {
                if ((MobileWorkspaceInstance?.DataLoaded ?? false) && navigation != null)
                {
                    int instancesCount = navigation.NavigationStack?.Count(page => page.BindingContext?.GetType() == currentContetViewModelType) ?? default;

                    if (instancesCount <= 1)
                    {
                        return IconType.Disconnect;
                    }
                }
            }

            return IconType.Back;
        }

        /// <summary>
        /// GoBack awaits the pop inside its UI-thread action. GoBackAsync hands its action to
        /// ExecuteOnUiThreadAsync and starts the pop without awaiting it.
        /// </summary>
        public void GoBack(bool hideModal)
        {
            DispatcherService.ExecuteOnUiThread(async () =>
            {
                if (hideModal)
                    await Navigation.PopModalAsync();
                else
                    await Navigation.PopAsync();
            });
        }

        public void GoBackAsync(bool hideModal)
        {
            DispatcherService.ExecuteOnUiThreadAsync(() =>
            {
                if (hideModal)
                    Navigation.PopModalAsync();
                else
                    Navigation.PopAsync();
            });
        }

        /// <summary>
        /// A modal push goes to the modal stack, which makes later back presses take the modal
        /// branch.
        /// </summary>
        public void NavigateTo(object view, bool showModal)
        {
            var page = view as Page;

            DispatcherService.ExecuteOnUiThread(async () =>
            {
                if (showModal)
                    await Navigation.PushModalAsync(page);
                else
                    await Navigation.PushAsync(page);
            });
        }

        #region PRIVATE METHODS

        /// <summary>
        /// Acts only when the top page is a DynamicUIView and the requested display maps to a
        /// different URL from the one already shown. A request for the same URL does nothing.
        /// </summary>
        private void AtviseManager_OpenDisplayRequested(object sender, OpenDisplayRequest openDisplayRequest)
        {
            DispatcherService.ExecuteOnUiThread(() =>
            {
                if (CurrentPage is DynamicUIView dynamicPage)
                {
                    var dynamicViewModel = (DynamicUIViewModel)dynamicPage.BindingContext;
                    var newUrl = AtviseManager.GetWebContentUrl(openDisplayRequest.displayName);

                    if (dynamicViewModel.WebContentUrl != newUrl)
                    {
                        //Creamos una nueva instancia para forzar su navegación
                        DynamicUIViewModel newViewModel = IoC.Instance.Resolve<DynamicUIViewModel>();
                        newViewModel.Parent = dynamicPage.BindingContext as BaseViewModel;
                        newViewModel.WebContentUrl = newUrl;
                        DynamicUIView newPage = IoC.Instance.Resolve<DynamicUIView>();
                        newPage.BindingContext = newViewModel;
                        newPage.Title = newViewModel.PageTitle = openDisplayRequest.navBarTitle;
                        // This stack's own NavigateTo is used, so the shell's same-type check
                        // never applies. The new page goes on top with the old view model as
                        // Parent and navBarTitle as its title, so back returns to the previous
                        // display.
                        NavigateTo(newPage, false);
                    }
                }
            });
        }

        #endregion

        /// <summary>
        /// Menu is used on the root page, Disconnect on the sole home page once data is loaded, and
        /// Back everywhere else, including whenever a modal is open.
        /// </summary>
        public enum IconType
        {
            Menu,
            Back,
            Disconnect
        }
    }
}
