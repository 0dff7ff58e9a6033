/*
 * Connection-choice page whose footer has one column per supported transport: NFC (not on iOS),
 * Bluetooth, Wi-Fi and remote. Unsupported transports collapse to zero width. The view model is
 * initialized only on the first appearance, and every appearance pauses the NFC manager unless NFC
 * is the selected transport. Taps on Bluetooth and Wi-Fi device rows pass the tapped row's binding
 * context to the matching view model command.
 */
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Utils;
using ObvaVex.Commissioning.Mobile.Services;
using Xamarin.Essentials;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;
using ObvaVex.Components.Services;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    [XamlFilePath("Views/ConnectionView.xaml")]
    public partial class ConnectionView : InitContentPage
    {
        protected readonly IDispatcherService DispatcherService = ObvaVex.IoC.Instance.Resolve<IDispatcherService>();
        private ConnectionViewModel ViewModel => BindingContext as ConnectionViewModel;
        private int UpdatePageCounter { get; set; }


        public ConnectionView()
        {
            InitializeComponent();

            // Columns 0 to 3 are NFC, BLE, Wi-Fi and remote in that order, so the Footer grid
            // needs at least four column definitions.
            Footer.ColumnDefinitions[0].Width = ApplicationConstants.NfcSupport && DeviceInfo.Platform != DevicePlatform.iOS ? GridLength.Star : 0;
            Footer.ColumnDefinitions[1].Width = ApplicationConstants.BleSupport ? GridLength.Star : 0;
            Footer.ColumnDefinitions[2].Width = ApplicationConstants.WifiSupport ? GridLength.Star : 0;
            Footer.ColumnDefinitions[3].Width = ApplicationConstants.RemoteSupport ? GridLength.Star : 0;
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The counter starts at 0, so initialization runs only on the first appearance; the
            // counter keeps growing afterwards but is read only by this test.
            if (UpdatePageCounter < 1)
                TaskUtils.DoAction(ViewModel.OnInizialize);

            UpdatePageCounter++;
            // Set on every appearance, so coming back to this page re-checks the pause against the
            // current transport selection.
            NFCManager.IsPaused = !ViewModel.IsNFCSelected;
        }

        private void TapGestureRecognizer_BLE_Tapped(object sender, System.EventArgs e)
        {
            // Passes the tapped element's BindingContext as the device; nothing is executed when
            // the command is null.
            if (sender is BindableObject bindableObject)
                ViewModel.CmdSelectBLEDevice?.Execute(bindableObject.BindingContext);
        }

        private void TapGestureRecognizer_WIFI_Tapped(object sender, System.EventArgs e)
        {
            if (sender is BindableObject bindableObject)
                ViewModel.CmdSelectWIFIDevice?.Execute(bindableObject.BindingContext);
        }

    }
}
