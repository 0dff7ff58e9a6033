/*
 * Root shell of the app. The left pane is a MasterPageView bound to a resolved
 * MasterPageViewModel, and the detail holds a MainNavigationPage that carries the page stack.
 * NavigateTo drops a repeat of the visible page type unless that type is duplicable. Otherwise it
 * either replaces Detail with a new stack or forwards the push to the current one, links the new
 * view model's Parent, and lets SetMainPage decide whether the app's main page is this shell or
 * the view itself. Menu taps reach OnClick through MasterPageView.OnClick.
 */
using ObvaVex.Commissioning.Mobile.UI.Helpers;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Components.Services;
using ObvaVex.Components.ViewModels;
using static ObvaVex.IoC;
using ObvaVex.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Page = Xamarin.Forms.Page;
using PageIos = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;


namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    public class MainMasterDetailPage : MasterDetailPage, IMobileNavigator
    {
        /// <summary>
        /// Resolved once when the page is built, and shared with subclasses.
        /// </summary>
        protected readonly IDispatcherService DispatcherService = Instance.Resolve<IDispatcherService>();
        MasterPageView MasterPage
            => Master as MasterPageView;
        /// <summary>
        /// These page types may be pushed on top of a page of the same type. MainNavigationPage
        /// relies on this when it opens a second DynamicUIView for another display. A new list is
        /// built on every read.
        /// </summary>
        protected virtual List<Type> DuplicableTypes => new List<Type>()
        {
            typeof(DynamicUIView),
            typeof(WizardView),
        };

        public MainMasterDetailPage()
        {
            Initialize();
        }

        protected override void OnChildRemoved(Element child, int oldLogicalIndex)
        {
            // The removed child goes to PageHelper.ClearChildPage before the base class handles
            // the removal.
            PageHelper.ClearChildPage(child);
            base.OnChildRemoved(child, oldLogicalIndex);
        }

        /// <summary>
        /// Only types accepted by HasMasterDetail (DisclaimerView by default) replace the shell as
        /// the main page, with the iOS safe area turned on. Every other type keeps this shell as
        /// the main page, and Detail gets an empty Page if it has none yet. The swap happens on the
        /// UI thread and only when the main page really changes, and the page it replaces has its
        /// binding context cleared. For example, leaving DisclaimerView makes the shell the main
        /// page again and clears the DisclaimerView's context.
        /// </summary>
        void SetMainPage(Page view)
        {
            var useMasterDetailPage = HasMasterDetail(view.GetType());

            Page mainPage;

            if (useMasterDetailPage)
            {
                mainPage = view;
                PageIos.SetUseSafeArea(mainPage.On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            }
            else
            {
                mainPage = this;
                Detail = Detail ?? new Page();
            }

            if (Application.Current.MainPage != mainPage)
                DispatcherService.ExecuteOnUiThread(() =>
                {
                    Page currentPageDuplicated = Application.Current.MainPage;
                    Application.Current.MainPage = mainPage;

                    PageHelper.ClearBindingContext(currentPageDuplicated);
                });
        }

        /// <summary>
        /// When ShowInChildPage is false, this installs a fresh MainNavigationPage rooted at the
        /// view as Detail, which discards the previous stack, and returns true. It returns false
        /// when the view should be pushed onto the current stack instead. The view's BindingContext
        /// must be a BaseMobileNavigableViewModel.
        /// </summary>
        bool SetManagedNavigationDetailPage(Page view)
        {
            var viewModel = view.BindingContext as BaseMobileNavigableViewModel;

            if (viewModel.ShowInChildPage is false)
            {
                DispatcherService.ExecuteOnUiThread(() =>
                {
                    Page mainNavigationPageResult = new MainNavigationPage(view);
                    Detail = mainNavigationPageResult;
                    return mainNavigationPageResult;
                });  

                return true;
            }
            else return false;
        }

        /// <summary>
        /// Virtual hook for subclasses that need more page types to replace the shell.
        /// </summary>
        protected virtual bool HasMasterDetail(Type viewType)
        => viewType == typeof(DisclaimerView);

        protected virtual void Initialize()
        {
            // Split shows the menu pane beside the detail instead of over it.
            MasterBehavior = MasterBehavior.Split;

            this.Master = new MasterPageView
            {
                BindingContext = IoC.Instance.Resolve<MasterPageViewModel>(),
                IconImageSource = (ImageSource)@"ic_nav_menu.png"
            };

            // Taps on menu items inside MasterPageView are routed to OnClick below.
            MasterPage.OnClick = OnClick;

        }

        public void NavigateTo(object view, bool showModal)
        {
            var element = view as Page;
            // DynamicUIView is the one page type that does not get the iOS safe area.
            if (element.GetType() != typeof(DynamicUIView))
            {
                PageIos.SetUseSafeArea(element.On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            }

            Page currentPage = Detail;

            // When the detail is a navigation stack, the type check uses its top page rather than
            // the container.
            if (Detail is MainNavigationPage nav && nav != null)
            {
                currentPage = nav.CurrentPage;
            }

            // A request for the same type as the visible page is dropped, and the unused view has
            // its binding context cleared, unless the type is in DuplicableTypes. For example,
            // choosing the menu entry of the page already shown does nothing, while a second
            // DynamicUIView is accepted.
            if (currentPage != null && view != null && 
                currentPage.GetType() == view.GetType() && 
                !DuplicableTypes.Any(t => t == currentPage.GetType()))
            {
                PageHelper.ClearBindingContext(element as Page);
                return;
            } 

            BaseViewModel parentMasterViewModel;

            // When the view was not installed as a new stack, it is pushed onto the current
            // Detail, and its parent is the view model of the page that was on top before the
            // push. Otherwise, or when there is no Detail, the parent is the menu's view model.
            if (!SetManagedNavigationDetailPage(view as Page) &&
                Detail != null)
            {
                BaseViewModel currentViewModel = (Detail as NavigationPage)?.Navigation.NavigationStack.Last().BindingContext as BaseViewModel;
                parentMasterViewModel = currentViewModel;
                (Detail as IMobileNavigator)?.NavigateTo(view, showModal);
            }
            else parentMasterViewModel = Master.BindingContext as BaseMobileNavigableViewModel;

            var viewModel = ((BaseMobileNavigableViewModel)element.BindingContext);

            if (viewModel != null)
                viewModel.Parent = parentMasterViewModel;

            // Runs for every accepted navigation, so the main page always matches the
            // HasMasterDetail rule for the new view.
            SetMainPage(view as Page);
        }

        /// <summary>
        /// Both back methods require Detail to implement IMobileNavigator, as MainNavigationPage
        /// does, and simply delegate to it.
        /// </summary>
        public void GoBack(bool hideModal)
        {
            ((IMobileNavigator)Detail).GoBack(hideModal);
        }

        public void GoBackAsync(bool hideModal)
        {
            ((IMobileNavigator)Detail).GoBackAsync(hideModal);
        }

        /// <summary>
        /// Only MasterPageItem taps are handled, and only while the detail stack has a current
        /// page; taps while it is empty do nothing.
        /// </summary>
        void OnClick(object context)
        {
            if (MasterPage.ViewModel != null)
            {
                if (context is MasterPageItem pageItem)
                {
                    //Oculto el menú porque sino luego no se visualiza la nueva página, a no ser que se
                    //realice la navegación con algún delay, pues bien, como el primer page SIEMPRE va a
                    //pertenecer a una NavigationPage, el cuál luego el botón de atrás cambia a hamburguer
                    //aprovechamos ese truco para ver si realmente está en la navegación o no
                    if (Detail is NavigationPage navigationPage && navigationPage.CurrentPage != null)
                    {
                        IsPresented = false;
                        TaskUtils.DoAction(async () =>
                        {
                            // Gives the closing menu 200 ms before SelectedPageItem starts the
                            // navigation.
                            await Task.Delay(200);
                            MasterPage.ViewModel.SelectedPageItem(pageItem);
                        }, nameof(OnClick));
                    }
                }
            }
        }
    }
}
