/*
 * Builds tag memory images for the NFC tests and provides the small helper services those tests
 * need. TagImage.Build puts the five headers, the data block and trailing padding into one byte
 * array. Its parameters let a test vary the data values, the WrittenFromRF byte, the serial number
 * and the geometry. TestNFCManager lets a test push a message straight into the manager's request
 * handling. ImmediateLoading runs each action inline. RecordingDialogs keeps the text of every
 * message shown through IDialogService.ShowMessageAsync in a static list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ObvaVex.Commissioning.Mobile.DataModels.NFC;
using ObvaVex.Commissioning.Mobile.NFC;
using ObvaVex.Commissioning.Mobile.NFC.Messages;
using ObvaVex.Components.Services;

namespace ObvaVex.Tests.Nfc
{
    /// <summary>Builds the memory image of a tag: the five headers (version 2), a data memory of 8 bytes and its Crc.</summary>
    public static class TagImage
    {
        public const ulong Serial = 1234567;
        public const int DataSize = 8;
        public static readonly Guid Oem = Guid.Parse("3f1c2a44-0b6e-4d55-9a0e-1d2c3b4a5f60");
        public static readonly Guid Project = Guid.Parse("a1b2c3d4-0000-4000-8000-000000000001");

        public static byte[] Build(ushort p1 = 300, uint p2 = 70000, bool flag = true, byte writtenFromRF = 0, ulong serial = Serial, uint geometry = 7)
        {
            var image = new List<byte>();
            // The general header: 2 << 4 = 0x20 puts version 2 in the high nibble, 0x34, 0x12 is
            // the identifier 0x1234 in little-endian order, then DataSize, a zero byte and the
            // flag byte, then the CRC.
            image.AddRange(WithCrc(new byte[] { 2 << 4, 0x34, 0x12, DataSize, 0, 0 }));
            image.AddRange(new DeviceInfoNFCHeader { HeaderVersion = 1, SerialNumber = serial, FirmwareVersion = 0x01020003, SpareBytes = new byte[8] }.GetBytes());
            image.AddRange(new OEMInfoNFCHeader { HeaderVersion = 1, OEMId = Oem, MachineCode = "MC-01", OvMachineCode = "", OEMField1 = "one", OEMField2 = "", OEMField3 = "", SpareBytes = new byte[8] }.GetBytes());
            // The fourth header is built by hand: 1, 0, then the project GUID bytes, then 1, 0, 2,
            // 0, the geometry as a uint, four zero bytes and the CRC.
            image.AddRange(WithCrc(new byte[] { 1, 0 }.Concat(Project.ToByteArray()).Concat(new byte[] { 1, 0, 2, 0 }).Concat(BitConverter.GetBytes(geometry)).Concat(new byte[4]).ToArray()));
            image.AddRange(new ApplicationNFCHeader { HeaderVersion = 1, WrittenFromRF = writtenFromRF, SpareBytes = new byte[6], Payload = new byte[84] }.GetBytes());
            // The data block is 2 bytes of P1, 4 bytes of P2, the flag byte (0x08 or 0) and a zero
            // byte. That makes 8 bytes, which equals DataSize, and the CRC follows.
            image.AddRange(WithCrc(BitConverter.GetBytes(p1).Concat(BitConverter.GetBytes(p2)).Concat(new byte[] { (byte)(flag ? 0x08 : 0), 0 }).ToArray()));
            // Sixteen zero bytes follow the data block's CRC.
            image.AddRange(new byte[16]);
            return image.ToArray();
        }

        /// <summary>
        /// The CRC from BaseNFCHeader.CalculateCrc is appended after the body.
        /// </summary>
        public static byte[] WithCrc(byte[] body) => body.Concat(BaseNFCHeader.CalculateCrc(body)).ToArray();

        public static string WriteFile(byte[] image)
        {
            // Each call writes to a new file name, so tests never share a tag file. The files are
            // not deleted.
            string path = Path.Combine(Path.GetTempPath(), "tag-" + Guid.NewGuid().ToString("N") + ".bin");
            File.WriteAllBytes(path, image);
            return path;
        }
    }

    /// <summary>NFC manager whose pending request the test sets.</summary>
    public class TestNFCManager : BaseNFCManager
    {
        public void Request(NFCMessage message)
        {
            // The message is set as the pending request and handled at once, without an NFC event.
            pendingRequest = message;
            ManageRequest(null);
        }
    }

    /// <summary>Runs the operations at once.</summary>
    public class ImmediateLoading : ILoadingService
    {
        public Task EndOperation(LoadingOperation operation) => Task.CompletedTask;
        /// <summary>
        /// The action runs before the method returns, so an exception from it is thrown directly
        /// rather than inside a task.
        /// </summary>
        public Task ExecuteOperationAsync(LoadingOperation operation, Action action) { action(); return Task.CompletedTask; }
        public Task<T> ExecuteOperationAsync<T>(LoadingOperation operation, Func<T> action) => Task.FromResult(action());
        public Task ExecuteOperationAsync(LoadingOperation operation, Func<Task> awaitableAction) => awaitableAction();
        public Task<T> ExecuteOperationAsync<T>(LoadingOperation operation, Func<Task<T>> awaitableAction) => awaitableAction();
        public Task Resume() => Task.CompletedTask;
        public Task ShowProgress(LoadingState state, double progress = 0, string message = null) => Task.CompletedTask;
        public Task Suspend() => Task.CompletedTask;
    }

    /// <summary>Keeps the messages shown.</summary>
    public class RecordingDialogs : ObvaVex.Tests.Workspace.ScriptedDialogs, IDialogService
    {
        /// <summary>
        /// Static and shared by every instance and test, which is why NfcManagerTests clears it in
        /// its constructor.
        /// </summary>
        public static readonly List<string> Shown = new List<string>();
        /// <summary>
        /// Implemented explicitly, so only calls made through IDialogService are recorded.
        /// </summary>
        void IDialogService.ShowMessageAsync(DialogMessageSettings settings, int timeoutMilliseconds) => Shown.Add(settings.Message);
    }
}
