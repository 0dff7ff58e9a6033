/*
 * Checks that a tag presented to the Android NFC manager in reader mode is read. The test
 * registers dialog and loading services in IoC, gives the manager a data model sized and numbered
 * from TagImage, and binds an NFC source to the manager. It then presents a tag file and expects
 * both the header event and a connected source.
 */
using Android.Nfc;
using AndroidHost;
using ObvaVex.Commissioning.Mobile.Droid.NFC;
using ObvaVex.Commissioning.Mobile.Droid.Services;
using ObvaVex.Commissioning.Mobile.NFC;
using ObvaVex.Commissioning.Mobile.NFC.Events;
using static ObvaVex.Communication.CommMasterTypes;
using ObvaVex.Components.Services;
using ObvaVex.Targeting;
using ObvaVex.Tests.Nfc;
using Xunit;

namespace ObvaVex.Tests.Droid
{
    /// <summary>A tag held to the phone while the NFC manager is in reader mode.</summary>
    [Collection("Workspace")]
    public class DroidNfcTests
    {
        [Fact]
        public void HoldingATag_ReadsItsHeader()
        {
            IoC.Instance.Register<IDialogService, RecordingDialogs>(true);
            IoC.Instance.Register<ILoadingService, ImmediateLoading>(true);
            BaseNFCManager manager = new DroidNFCManager { IsPaused = false, UseDefaultAction = true };
            manager.SetNfcDataModel(TagImage.DataSize, new ApplicationInfo(), new OemInfo(), TagImage.Serial);
            manager.SetNfcSource(new SToneNFC(manager));
            NFCHeaderEventArg header = null;
            // The handler is attached before the tag is held. The assertions run straight after
            // HoldTag, so the header has to be raised while that call runs.
            manager.NfcReadHeaderCompleted += (sender, e) => header = e;

            Assert.True(((DroidNFCManager)manager).Initialize(false));
            Phone.HoldTag(new Tag(TagImage.WriteFile(TagImage.Build())));

            Assert.NotNull(header);
            Assert.True(manager.NFCSource.IsConnected);
        }
    }
}
