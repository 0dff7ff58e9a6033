/*
 * Side menu page with a branding header whose size follows the workspace state. Item taps are
 * forwarded to the OnClick callback that the shell sets. Once bound to a MasterPageViewModel, it
 * listens to the workspace's LoadCompleted and Disconnected events and to the view model's
 * PropertyChanged, and each handler resizes grid rows on the UI thread. The page starts in the
 * disconnected layout, with the header collapsed, until a load completes.
 */
using ObvaVex.Commissioning.ViewModels;
using static ObvaVex.IoC;
using ObvaVex.Utils;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using ImageIos = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;


namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    [XamlFilePath("Views/MasterPageView.xaml")]
    public partial class MasterPageView : ContentPage
    {
        /// <summary>
        /// Set by MainMasterDetailPage; it receives the binding context of the tapped element.
        /// </summary>
        public Action<object> OnClick { get; set; }

        public ViewModels.MasterPageViewModel ViewModel
            => BindingContext as ViewModels.MasterPageViewModel;

        private ViewModels.MasterPageViewModel _attachedViewModel;

        public MasterPageView()
        {
            InitializeComponent();

            // Applies the disconnected layout at construction, so the header stays hidden until
            // the workspace has loaded.
            MobileWorkspace_Disconnected(this, EventArgs.Empty);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Pads the container by the iOS safe-area insets, read each time the page appears.
            Container.Padding = ImageIos.SafeAreaInsets(On<iOS>());
        }

        /// <summary>
        /// Removing the handlers and then adding them on the current view model keeps them from
        /// being attached twice when the same model is bound again.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            if (_attachedViewModel != null)
            {
                _attachedViewModel.MobileWorkspace.LoadCompleted -= MobileWorkspace_LoadCompleted;
                _attachedViewModel.MobileWorkspace.Disconnected -= MobileWorkspace_Disconnected;
                _attachedViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }

            base.OnBindingContextChanged();

            _attachedViewModel = ViewModel;

            if (ViewModel != null)
            {
                ViewModel.MobileWorkspace.LoadCompleted += MobileWorkspace_LoadCompleted;
                ViewModel.MobileWorkspace.Disconnected += MobileWorkspace_Disconnected;
                ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            }
        }

        #region PRIVATE METHODS

        private void MobileWorkspace_Disconnected(object sender, EventArgs e)
        {
            Instance.Resolve<Components.Services.IDispatcherService>().ExecuteOnUiThreadAsync(() =>
            {
                // Rows 0 and 1 collapse to zero height and row 2 takes all the space.
                Container.RowDefinitions[0].Height = new GridLength(0);
                Container.RowDefinitions[1].Height = new GridLength(0);
                Container.RowDefinitions[2].Height = GridLength.Star;
            });
        }

        private void MobileWorkspace_LoadCompleted(object sender, EventArgs e)
        {
            Instance.Resolve<Components.Services.IDispatcherService>().ExecuteOnUiThreadAsync(() =>
            {
                // The header row is 100 units tall, or 115 on iOS; row 1 is 1 unit; row 2 fills
                // the rest.
                Container.RowDefinitions[0].Height = new GridLength(100 + (DeviceInfo.Platform == DevicePlatform.iOS ? 15 : 0));
                Container.RowDefinitions[1].Height = new GridLength(1);
                Container.RowDefinitions[2].Height = GridLength.Star;
                // The header image is the last PNG that the workspace's custom folder enumerates.
                // If the folder is missing or holds no PNG, ic_device_placeholder is used.
                var customImagePath = Directory.Exists(ViewModel.MobileWorkspace.Paths.CustomFolder)
                    ? Directory.EnumerateFiles(ViewModel.MobileWorkspace.Paths.CustomFolder, "*.png").LastOrDefault()
                    : null;
                // The converter turns either a file path or the resource name into an image
                // source.
                CustomImage.Source = new ImageSourceConverter().ConvertFromInvariantString(customImagePath ?? "ic_device_placeholder") as ImageSource;
            });
        }

        /// <summary>
        /// A Title or Subtitle that is null or whitespace collapses its row in DescriptionsGrid;
        /// otherwise the row sizes to its content. Other property names are ignored. For example, a
        /// whitespace-only Subtitle hides row 2.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Instance.Resolve<Components.Services.IDispatcherService>().ExecuteOnUiThreadAsync(() =>
            {
                switch (e.PropertyName)
                {
                    case "Title":
                        {
                            DescriptionsGrid.RowDefinitions[1].Height = string.IsNullOrWhiteSpace(ViewModel?.Title) ? new GridLength(0) : GridLength.Auto;
                        }
                        break;
                    case "Subtitle":
                        {
                            DescriptionsGrid.RowDefinitions[2].Height = string.IsNullOrWhiteSpace(ViewModel?.Subtitle) ? new GridLength(0) : GridLength.Auto;
                        }
                        break;
                }
            });
        }

        #endregion

        #region EVENT HANDLERS

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Taps on elements without a binding context are ignored; otherwise that context is
            // what OnClick receives.
            if (sender is BindableObject button && button.BindingContext != null)
            {
                OnClick?.Invoke(button.BindingContext);
            }
        }

        #endregion
    }
}
