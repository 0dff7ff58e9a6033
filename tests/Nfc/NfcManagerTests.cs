/*
 * Exercises BaseNFCManager through TestNFCManager, with a FileNFCSource reading a temporary file
 * built by TagImage. The constructor runs before each test. It registers the recording dialogs and
 * the inline loading service, clears the recorded messages, sets the data model to
 * TagImage.DataSize bytes and TagImage.Serial, and adds three sections. The tests cover reads, a
 * write back to the file, a tag from another device, a repeated header read, password prompts, and
 * setting, changing and removing passwords. Tests that check section contents issue two read
 * requests before asserting.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ObvaVex.Commissioning.Mobile.NFC.DataModels;
using ObvaVex.Commissioning.Mobile.NFC.Events;
using ObvaVex.Commissioning.Mobile.NFC.Messages;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Components.Services;
using ObvaVex.Mobile.NFC.File2CF;
using ObvaVex.Targeting;
using Xunit;
using static ObvaVex.Communication.CommMasterTypes;

namespace ObvaVex.Tests.Nfc
{
    [Collection("Workspace")]
    public class NfcManagerTests
    {
        private readonly TestNFCManager manager = new TestNFCManager();
        /// <summary>
        /// The three sections line up with the data block of TagImage.Build: a ushort at byte 0, a
        /// uint at byte 2, and a flag byte at 6 whose 0x08 bit is set.
        /// </summary>
        private readonly NFCMemorySection p1 = new NFCMemorySection("P1", 0, 0, 16);
        private readonly NFCMemorySection p2 = new NFCMemorySection("P2", 2, 0, 32);
        private readonly NFCMemorySection flag = new NFCMemorySection("Flag", 6, 3, 1);

        public NfcManagerTests()
        {
            IoC.Instance.Register<IDialogService, RecordingDialogs>(true);
            IoC.Instance.Register<ILoadingService, ImmediateLoading>(true);
            // Shown is static, so it must be cleared before each test.
            RecordingDialogs.Shown.Clear();
            manager.SetNfcDataModel(TagImage.DataSize, new ApplicationInfo(), new OemInfo(), TagImage.Serial);
            manager.AddSection(p1);
            manager.AddSection(p2);
            manager.AddSection(flag);
        }

        [Fact]
        public async Task Read_FillsTheSectionsFromTheTag()
        {
            manager.SetNfcSource(new FileNFCSource(TagImage.WriteFile(TagImage.Build())));
            byte[] read = null;
            manager.NfcReadDataCompleted += (sender, data) => read = data;

            await manager.ReadRequest();
            await manager.ReadRequest();

            Assert.Empty(RecordingDialogs.Shown);
            Assert.NotNull(read);
            // 300 and 70000 are the defaults of TagImage.Build. The flag section holds the byte
            // 0x08 as written.
            Assert.Equal(300, BitConverter.ToUInt16(p1.Memory, 0));
            Assert.Equal(70000u, BitConverter.ToUInt32(p2.Memory, 0));
            Assert.Equal(0x08, flag.Memory[0]);
        }

        [Fact]
        public async Task Write_WritesTheChangedParameterBack()
        {
            string path = TagImage.WriteFile(TagImage.Build());
            manager.SetNfcSource(new FileNFCSource(path));
            await manager.ReadRequest();
            await manager.ReadRequest();

            // P1 is changed to 500 and marked for writing, and then only the sections marked for
            // writing are written.
            p1.Memory = BitConverter.GetBytes((ushort)500);
            manager.AddWriteSection(p1);
            await manager.WriteRequest();

            Assert.Empty(RecordingDialogs.Shown);
            // The whole file must equal an image built with P1 at 500 and WrittenFromRF at 1.
            // Every other byte stays the same, and the CRCs are those Build computes.
            Assert.Equal(TagImage.Build(p1: 500, writtenFromRF: 1), File.ReadAllBytes(path));
        }

        [Fact]
        public async Task Read_OfATagOfAnotherDevice_TellsTheProjectChanged()
        {
            // Serial 99 differs from the TagImage.Serial the data model was given.
            manager.SetNfcSource(new FileNFCSource(TagImage.WriteFile(TagImage.Build(serial: 99))));
            bool changed = false;
            manager.ProjectChanged += (sender, e) => changed = e.NfcHeader.DeviceInfoNfcHeader.SerialNumber == 99;

            await manager.ReadRequest();
            await manager.ReadRequest();

            Assert.True(changed);
            // A null P1 shows that the data of a tag from another device was not read into the
            // sections.
            Assert.Null(p1.Memory);
        }

        [Fact]
        public async Task HeaderAwaiter_ReadAgainWhileItsActionRuns_RunsTheActionOnce()
        {
            // as the connection page awaits the header read to load the workspace of the tag
            manager.SetNfcSource(new FileNFCSource(TagImage.WriteFile(TagImage.Build())));
            // The load is held open by this TaskCompletionSource, so the second header read
            // arrives while the first action is still running.
            var loading = new TaskCompletionSource();
            int loads = 0;
            var awaiter = new EventHandlerAwaiter<NFCHeaderEventArg>(h => manager.NfcReadHeaderCompleted += h, h => manager.NfcReadHeaderCompleted -= h, async e => { loads++; await loading.Task; });

            await manager.ReadHeaderAndCacheDataRequest();
            await manager.ReadHeaderAndCacheDataRequest();
            // The second read arrives while the action is still running, and the action has run
            // only once.
            Assert.Equal(1, loads);

            loading.SetResult();
            // The five-second limit makes a hung awaiter fail with a TimeoutException instead of
            // blocking the test run.
            await awaiter.WaitAsync().WaitAsync(TimeSpan.FromSeconds(5));
        }

        [Fact]
        public async Task ProtectedTag_AsksThePassword_RefusesAWrongOne_AndReadsWithTheRightOne()
        {
            // The source is protected with the UTF-8 bytes of "1234".
            manager.SetNfcSource(new FileNFCSource(TagImage.WriteFile(TagImage.Build()), Encoding.UTF8.GetBytes("1234")));
            int asked = 0;
            manager.NfcAuthRequired += (sender, e) => asked++;

            await manager.ReadRequest();
            // The first read stops and raises NfcAuthRequired once.
            Assert.Equal(1, asked);

            Assert.False(manager.Authenticate("0000"));
            Assert.True(manager.Authenticate("1234"));
            await manager.ReadRequest();
            await manager.ReadRequest();

            Assert.Equal(300, BitConverter.ToUInt16(p1.Memory, 0));
        }

        [Fact]
        public void Passwords_AreSetChangedAndRemovedOnTheTag()
        {
            var source = new FileNFCSource(TagImage.WriteFile(TagImage.Build()));
            manager.SetNfcSource(source);
            int events = 0;
            manager.NfcPasswordSet += (sender, e) => events++;
            manager.NfcPasswordChanged += (sender, e) => events++;
            manager.NfcPasswordRemoved += (sender, e) => events++;

            // Request runs the message synchronously, so the tag can be checked as soon as it
            // returns.
            manager.Request(new NFCSetPasswordMessage("1234"));
            Assert.True(source.IsProtected(out _));

            manager.Request(new NFCChangePasswordMessage("0000", "5678"));
            // A change with the wrong old password shows InvalidPassword once.
            Assert.Equal(Commissioning.Mobile.Resources.ApplicaStrings.InvalidPassword, RecordingDialogs.Shown.Single());

            manager.Request(new NFCChangePasswordMessage("1234", "5678"));
            manager.Request(new NFCRemovePasswordMessage("5678"));

            // Three events come from the set, the correct change and the removal. The failed
            // change raises none.
            Assert.Equal(3, events);
            Assert.False(source.IsProtected(out _));
        }
    }
}
