/*
 * Gives the main navigation page's toolbar a custom navigation button. When the page is attached,
 * the renderer walks up the element tree to the enclosing MasterDetailPage and takes that page's
 * renderer as the drawer. It then replaces the toolbar's navigation click with a listener that
 * either opens the drawer or goes back. Pushed and Popped are subscribed on attach and
 * unsubscribed on detach. After each push or pop, the page is asked which icon to show, and the
 * toolbar is updated on the UI thread.
 */
using System;
using Android.Content;
using AndroidX.AppCompat.Widget;
using AndroidX.DrawerLayout.Widget;
using ObvaVex.Commissioning.Mobile.UI.Views;
using ObvaVex.Components.Services;
using ObvaVex.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android.AppCompat;
using View = Android.Views.View;

[assembly: Xamarin.Forms.ExportRenderer(typeof(ObvaVex.Commissioning.Mobile.UI.Views.MainNavigationPage), typeof(ObvaVex.Commissioning.Mobile.Droid.CustomRenderers.CustomNavigationPageRenderer))]

namespace ObvaVex.Commissioning.Mobile.Droid.CustomRenderers
{
    /// <summary>
    /// Sets a custom navigation icon for the toolbar.
    /// </summary>
    public class CustomNavigationPageRenderer : NavigationPageRenderer
    {
        /// <summary>
        /// Returns null when the current activity is not a BaseMainActivity or it has no view with
        /// the toolbar id, so every caller uses ?. on the result.
        /// </summary>
        private static AndroidX.AppCompat.Widget.Toolbar GetToolbar()
        {
            return (Xamarin.Essentials.Platform.CurrentActivity as BaseMainActivity)
                ?.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomNavigationPageRenderer" /> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public CustomNavigationPageRenderer(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// Gets called when the window, this navigation page is attached to, is initialized.
        /// </summary>
        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            // Walks up from the direct parent and stops at the first MasterDetailPage ancestor, or
            // at the root when there is none.
            var parentElement = Element.Parent;
            MasterDetailPage parent = null;

            while (parent == null && parentElement != null)
            {
                switch (parentElement)
                {
                    case MasterDetailPage page1:
                        parent = page1;
                        break;
                }

                parentElement = parentElement.Parent;
            }

            // Without a MasterDetailPage ancestor or its MasterDetailPageRenderer there is no
            // drawer to open, so the events are not hooked and the toolbar's default navigation
            // click stays in place.
            if (parent == null)
                return;
            if (!(Xamarin.Forms.Platform.Android.Platform.GetRenderer(parent) is MasterDetailPageRenderer renderer))
                return;

            // The master-detail renderer itself is used as the DrawerLayout that MenuClickListener
            // opens.
            var layout = renderer as DrawerLayout;

            (Element as MainNavigationPage).Pushed += CustomNavigationPageRenderer_Pushed_or_Popped;
            (Element as MainNavigationPage).Popped += CustomNavigationPageRenderer_Pushed_or_Popped;

            // This replaces any click listener already on the toolbar's navigation button. It runs
            // on every attach and gets a fresh listener bound to the current element and drawer.
            GetToolbar()?.SetNavigationOnClickListener(
                new MenuClickListener(Element as MainNavigationPage, layout));
        }

        /// <summary>
        /// Gets called when this navigation page is detached from its window.
        /// </summary>
        protected override void OnDetachedFromWindow()
        {
            // The same handler is removed here so that detaching and re-attaching does not
            // subscribe it twice to Pushed and Popped.
            if (Element is MainNavigationPage navigationPage)
            {
                navigationPage.Pushed -= CustomNavigationPageRenderer_Pushed_or_Popped;
                navigationPage.Popped -= CustomNavigationPageRenderer_Pushed_or_Popped;
            }

            base.OnDetachedFromWindow();
        }

        private void CustomNavigationPageRenderer_Pushed_or_Popped(object sender, NavigationEventArgs e)
        {
            TaskUtils.DoAction(() =>
            {
                // The sender is cast to MainNavigationPage, so this handler only works on the
                // events hooked in OnAttachedToWindow.
                MainNavigationPage.IconType navigationIcon = (sender as MainNavigationPage).GetCustomNavigationIcon();

                IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThreadAsync(() =>
                {
                    // Only the Disconnect icon type changes the toolbar. Any other value leaves
                    // the current navigation icon as it is.
                    if (navigationIcon == MainNavigationPage.IconType.Disconnect)
                    {
                        GetToolbar()?.SetNavigationIcon(Resource.Drawable.ic_nav_disconnect);
                    }
                });
            }, nameof(CustomNavigationPageRenderer_Pushed_or_Popped));
        }

        /// <summary>
        /// A menu click listener.
        /// </summary>
        private class MenuClickListener : Java.Lang.Object, View.IOnClickListener
        {
            private readonly MainNavigationPage navigationPage;
            private readonly DrawerLayout layout;

            /// <summary>
            /// Initializes a new instance of the <see cref="CustomNavigationPageRenderer.MenuClickListener" /> class.
            /// </summary>
            /// <param name="navigationPage">The navigation page.</param>
            /// <param name="layout">The layout.</param>
            public MenuClickListener(MainNavigationPage navigationPage, DrawerLayout layout)
            {
                this.navigationPage = navigationPage;
                this.layout = layout;
            }

            /// <summary>
            /// Called when a view has been clicked.
            /// </summary>
            /// <param name="v">The view that was clicked.</param>
            public void OnClick(View v)
            {
                // A stack of one page means the root is showing, so the button opens the left
                // drawer. With two or more pages the page's own back handling runs instead.
                if (navigationPage.Navigation.NavigationStack.Count <= 1)
                {
                    layout.OpenDrawer((int)Android.Views.GravityFlags.Left);
                }
                else
                {
                    navigationPage.CustomOnBackButtonPressed();
                }
            }
        }
    }
}
