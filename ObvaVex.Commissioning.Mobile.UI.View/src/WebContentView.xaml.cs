/*
 * Hosts a web page in a new CustomWebView each time the page appears, and discards that browser
 * when the page disappears. Each browser is configured from the bound WebContentViewModel's URL,
 * domain, cookies and debug flag. It stays hidden behind the view model's loading indicator until
 * its content loads. On an error, the handlers detach, the view model is told, and a new browser
 * is built. Once the page's third error is reached, rebuilding stops and loading is hidden;
 * ErrorCount is only ever incremented here, so the count spans every appearance of the same page
 * instance.
 */
using ObvaVex.Commissioning.Mobile.UI.CustomControls;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using System;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    [XamlFilePath("Views/BaseClasses/WebContentView.xaml")]
    public abstract partial class WebContentView : InitContentPage
    {
        /// <summary>
        /// Browser is just the page Content cast, so setting it replaces the whole page content,
        /// and it reads null whenever Content is not a CustomWebView.
        /// </summary>
        public CustomWebView Browser
        {
            get => Content as CustomWebView;
            private set => Content = (Xamarin.Forms.View)value;
        }
        private WebContentViewModel ViewModel => BindingContext as WebContentViewModel;

        private bool allowZoom;
        /// <summary>
        /// The value is copied into each new browser in AddWebView, so a change takes effect only
        /// the next time a browser is created.
        /// </summary>
        public bool AllowZoom
        {
            get => allowZoom;
            set
            {
                allowZoom = value;
                OnPropertyChanged(nameof(AllowZoom));
            }
        }
        private int ErrorCount { get; set; }
        private bool isRetrying;

        public WebContentView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AddWebView();
        }

        protected override void OnDisappearing()
        {
            RemoveWebView();
            base.OnDisappearing();
        }

        protected void AddWebView()
        {
            // Local handler that unsubscribes both events first, so a failed browser raises
            // nothing more, and then lets OnError decide whether to retry.
            void Browser_Error(object sender, string error)
            {
                if (Browser != null)
                {
                    Browser.Error -= Browser_Error;
                    Browser.PageContentLoaded -= onPageContentLoaded;
                }
                ViewModel?.OnError();
                // OnError returns true only once the limit is reached; before that it has already
                // swapped in a new browser, and the loading indicator stays up for it.
                if (OnError())
                {
                    ViewModel?.HideLoading();
                }
            }

            // Reveals the browser only after content arrives, and unsubscribes so this handler
            // runs once per browser.
            void onPageContentLoaded(object loadedSender, EventArgs eventArgs)
            {
                ViewModel?.HideLoading();
                if (Browser != null)
                {
                    Browser.PageContentLoaded -= onPageContentLoaded;
                    Browser.IsVisible = true;
                }
            }

            // Without a view model there is no URL to load, so no browser is built and Content is
            // left unchanged.
            if (ViewModel == null) return;

            // Retries triggered by an error skip ShowLoading, because the indicator from the first
            // attempt is still showing.
            if (!isRetrying)
                ViewModel.ShowLoading();

            Browser = new CustomWebView()
            {
                Uri = ViewModel.WebContentUrl,
                Domain = ViewModel.Domain,
                Cookies = ViewModel.Cookies,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                IsVisible = false,
                AllowZoom = this.AllowZoom,
                IsDebuggable = ViewModel.IsDebuggable
            };
            // Both handlers are local functions created by this call, so each browser gets its own
            // pair, and the removals inside them always match what was added here.
            Browser.Error += Browser_Error;
            Browser.PageContentLoaded += onPageContentLoaded;
        }

        // we remove the CustomWebView so that when we navigate back it will create a new one,
        // otherwise it would re-use the old one and we would not hear the events
        public void RemoveWebView()
        {
            if (Browser != null)
            {
                Browser.CleanUp();
                Browser.BatchCommit();
                Browser.Uri = null;
                Browser.IsEnabled = false;
                Browser.IsVisible = false;
                Browser = null;
            }
        }

        /// <summary>
        /// Example: first error gives count 1 and a rebuild, second gives 2 and a rebuild, third
        /// gives 3 and returns true, leaving the failed, still hidden browser as content.
        /// </summary>
        public bool OnError()
        {
            ErrorCount++;
            if (ErrorCount >= 3)
            {
                return true;
            }

            RemoveWebView();
            isRetrying = true;
            AddWebView();
            isRetrying = false;
            return false;
        }
    }
}
