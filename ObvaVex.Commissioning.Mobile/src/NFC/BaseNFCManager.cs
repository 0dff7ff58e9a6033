/*
 * Runs NFC tag requests against a device's parameter memory: a caller sets one pending request
 * (authenticate, read header, read data, read into or from a cache, write, write header, or set,
 * change or remove a password), and ManageRequest dispatches it to the INFCSource while holding
 * requestLock. Tag memory is a header, then dataSize bytes of parameter data, then a two-byte
 * CRC16 over that data. Registered memory sections map byte or single-bit ranges of the data
 * block: reads fill their Memory from the tag, and writes compose the block from them and send
 * 4-byte aligned spans around the write sections. Password, protection and authentication state is
 * cached per tag in dictionaries keyed by TagId. expectedCrc holds the CRC of the last data read
 * or written, so a write can detect that the tag changed in between.
 */
using ObvaVex.Commissioning.Mobile.NFC.Messages;
using ObvaVex.Commissioning.Mobile.DataModels.NFC;
using System;
using System.Collections;
using ObvaVex.Mobile.NFC;
using ObvaVex.Mobile.NFC.Events;
using ObvaVex.Mobile.NFC.Contracts;
using System.Collections.Generic;
using ObvaVex.Utils;
using ObvaVex.Mobile.Services.Contracts;
using System.Text;
using System.Linq;
using System.Threading.Tasks;
using ObvaVex.Components.Services;
using ObvaVex.Commissioning.Services;
using static ObvaVex.Communication.CommMasterTypes;
using ObvaVex.Commissioning.Mobile.NFC.DataModels;
using ObvaVex.Commissioning.Mobile.NFC.Events;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.Mobile.NFC {
	/// <summary>
	/// Subclasses supply the platform NFC settings and Enable; disposing the manager also disposes
	/// the current NFC source.
	/// </summary>
	public abstract class BaseNFCManager : DisposableEntity {

		#region Private fields

		#region Constants

		/// <summary>
		/// Length of the CRC16 that follows the data block; the literal 0x02 used in several places
		/// below is the same length.
		/// </summary>
		protected const uint NFC_CRC_SIZE = 0x2;

		#endregion

		#region Data memory

		/// <summary>
		/// Kept in ascending BitOffset order by AddSection. A section whose BitSize is a multiple
		/// of 8 covers whole bytes; any other section is treated as one bit at position BitOffset
		/// of the data block.
		/// </summary>
		protected IList<NFCMemorySection> memorySections = new List<NFCMemorySection>();

		/// <summary>
		/// Sections to send on the next write, in ascending BitOffset order, which GetDataToWrite
		/// relies on when merging spans. They are cleared after a successful write and by Clear.
		/// </summary>
		protected IList<NFCMemorySection> writeSections = new List<NFCMemorySection>();

		#endregion

		#region Header

		/// <summary>
		/// Last header parsed from the tag. When it is null, ReadRequest reads the header instead
		/// of the data, and its Size is the tag offset where the data block starts.
		/// </summary>
		protected NFCHeader NfcHeader;

		#endregion

		#region Header data

		/// <summary>
		/// Byte length of the parameter data block, not counting the CRC; the stored CRC sits at
		/// header size + dataSize.
		/// </summary>
		protected int dataSize;

		#endregion

		#region Header information

		protected bool isNfcEnabled;

		#endregion

		#region NFC flags

		/// <summary>
		/// Per-tag flag. PerformAuthenticatedAction resets it to false after every action, so each
		/// action authenticates again with the cached password.
		/// </summary>
		protected IDictionary<string, bool> isAuthenticated = new Dictionary<string, bool>();

		#endregion

		#region NFC passwords

		/// <summary>
		/// Per-tag password as UTF-8 bytes, used by the parameterless Authenticate.
		/// </summary>
		protected IDictionary<string, byte[]> password = new Dictionary<string, byte[]>();

		/// <summary>
		/// Per-tag cache, filled lazily from the tag by IsPasswordProtected.
		/// </summary>
		protected IDictionary<string, bool> isPasswordProtected = new Dictionary<string, bool>();

		#endregion

		#region Authentication flags

		/// <summary>
		/// Set when a handler subscribes to FirstMonitoringCompleted and cleared when the event is
		/// raised, so the event fires once after each subscription.
		/// </summary>
		private bool firstMonitoring;

		#endregion

		#region Cached NFC data

		/// <summary>
		/// Whole tag image from a ReadHeaderAndCacheData request; ReadCachedParametersData slices
		/// it without touching the tag.
		/// </summary>
		private byte[] cachedData;

		#endregion

		#region Expected CRC

		/// <summary>
		/// CRC16 of the data block after the last successful data read or write; a write is refused
		/// when the CRC stored on the tag differs from it.
		/// </summary>
		protected byte[] expectedCrc;

		#endregion

		#region Target project

		protected ApplicationInfo targetApplicationInfo;

		protected OemInfo targetOemInfo;

		/// <summary>
		/// Serial number of the target device; a header with another serial raises ProjectChanged
		/// and is rejected.
		/// </summary>
		protected ulong serialNumber;

		#endregion

		#region NFC source

		protected INFCSource nfcSource;

		#endregion

		#region Services

		private IDialogService dialogService;

		private ILoadingService loadingService;

		private CommunicationStatusService communicationStatus;

		#endregion

		#region Pending request

		/// <summary>
		/// Current request. On success its Operation moves to the matching Performed value, and
		/// Error carries the last error text from the source.
		/// </summary>
		protected NFCMessage pendingRequest;

		private readonly object requestLock = new object();

		#endregion

		#endregion

		#region Public fields

		#region Events

		public event EventHandler NfcAuthRequired;

		public event EventHandler<AuthenticationEventArg> NfcAuthCompleted;

		public event EventHandler<NFCHeaderEventArg> NfcReadHeaderCompleted;

		public event EventHandler<byte[]> NfcReadDataCompleted;

		public event EventHandler NfcWriteCompleted;

		public event EventHandler NfcWriteHeaderCompleted;

		public event EventHandler NfcPasswordSet;

		public event EventHandler NfcPasswordChanged;

		public event EventHandler NfcPasswordRemoved;

		public event EventHandler<NFCHeaderEventArg> ProjectChanged;

		private event EventHandler firstMonitoringCompleted;

		/// <summary>
		/// Subscribing arms firstMonitoring, so the next successful data parse raises the event.
		/// </summary>
		public event EventHandler FirstMonitoringCompleted {
			add {
				firstMonitoring = true;
				this.firstMonitoringCompleted += value;
			}
			remove => this.firstMonitoringCompleted -= value;
		}

		#endregion

		#region NFC source

		public INFCSource NFCSource => nfcSource;

		#endregion

		#region Services

		/// <summary>
		/// Resolved from the IoC container on first use and kept afterwards.
		/// </summary>
		protected IDialogService DialogService => dialogService ?? (dialogService = IoC.Instance.Resolve<IDialogService>());

		public ILoadingService LoadingService => loadingService ?? (loadingService = IoC.Instance.Resolve<ILoadingService>());

		public CommunicationStatusService CommunicationStatus => communicationStatus ?? (communicationStatus = IoC.Instance.Resolve<CommunicationStatusService>());

		#endregion

		#region Pending request

		public NFCMessage PendingRequest => pendingRequest;

		#endregion

		#region NFC settings

		/// <summary>
		/// Check if NFC is enabled on the device.
		/// </summary>
		public virtual bool IsNfcEnabled { get; }

		/// <summary>
		/// Check if the NFC feature is available on the device.
		/// </summary>
		public virtual bool IsNfcFeatureAvailable { get; }

		#endregion

		/// <summary>
		/// While false, ManageRequest returns without running the pending request.
		/// </summary>
		public bool CanPerformAction { get; set; } = true;

		public virtual bool IsPaused { get; set; } = true;

		public virtual bool UseDefaultAction { get; set; }

		#endregion

		#region Private methods

		/// <summary>
		/// Reads the general header to learn the version, then the full header, which must carry
		/// our serial number. It then reads the stored CRC at headerSize + dataSize and compares it
		/// with expectedCrc. Example: a header of 64 bytes and dataSize 100 read the CRC from bytes
		/// 164 and 165. A mismatch means the tag changed since the last read, so no data is written
		/// and a new read is started. Each failed header read clears the cached model.
		/// </summary>
		private bool WriteMemoryDataWithCrcValidation(LoadingOperation loadingOperation) {
			string errorMessage = NFCSource.Read(0, GeneralNFCHeader.Size, null, out byte[] data);
			if (!string.IsNullOrWhiteSpace(errorMessage)) {
				Clear();
				return false;
			}
			GeneralNFCHeader generalHeader = new GeneralNFCHeader();
			if (!generalHeader.TryLoad(data, out errorMessage)) {
				Clear();
				return false;
			}
			// Version 0x01 selects SizeV1; every other version selects SizeV2.
			int headerSize = generalHeader.Version == 0x01 ? NFCHeader.SizeV1 : NFCHeader.SizeV2;
			errorMessage = NFCSource.Read(0, headerSize, null, out data);
			if (!string.IsNullOrWhiteSpace(errorMessage) || !ValidateHeader(data, out NFCHeader nfcHeader)) {
				Clear();
				return false;
			}
			// Stored on the request so callers can see why the write stopped.
			pendingRequest.Error = NFCSource.Read(headerSize + dataSize, (int)NFC_CRC_SIZE, null, out byte[] crc16);
			if (!string.IsNullOrEmpty(pendingRequest.Error)) {
				ShowError(pendingRequest.Error);
				return false;
			}
			if (!crc16.SequenceEqual(expectedCrc)) {
				ShowError(Resources.ApplicaStrings.DataHasChanged + Resources.ApplicaStrings.ANewReadIsRquired);
				// Re-reading refreshes the sections and expectedCrc so the user can re-apply
				// changes on current tag data.
				ReadRequest();
				return false;
			}
			if (!WriteMemoryData(loadingOperation)) {
				return false;
			}
			// Only headers newer than version 1 carry the WrittenFromRF flag; the application
			// header lies right after the general, device info, OEM info and stone headers, so its
			// offset is the sum of their sizes.
			if (nfcHeader.GeneralNfcHeader.Version > 0x01) {
				// Write flags.
				nfcHeader.ApplicationNfcHeader.WrittenFromRF = 0x01;
				NFCSource.Write(
					GeneralNFCHeader.Size + DeviceInfoNFCHeader.Size + OEMInfoNFCHeader.Size + StoneNFCHeader.Size,
					nfcHeader.ApplicationNfcHeader.GetBytes(),
					null
				);
			}
			// The tag now holds the composed memory, so its CRC becomes the value the next write
			// expects.
			UpdateExpectedCrc();
			return true;
		}

		/// <summary>
		/// Writes every NFCData of the pending write message in order and stops at the first error,
		/// so later chunks stay unwritten. Casting a request of another type throws, and
		/// ManageRequest shows that as an error.
		/// </summary>
		private bool WriteMemoryData(LoadingOperation loadingOperation) {
			NFCWriteMessage writePendingRequest = (NFCWriteMessage)pendingRequest;
			if (loadingOperation != null) {
				loadingOperation.Title = Resources.ApplicaStrings.Writing;
			}
			foreach (NFCData nfcData in writePendingRequest.NFCDatas) {
				pendingRequest.Error = NFCSource.Write((int)nfcData.Offset, nfcData.Data, (progress) => {
					loadingOperation?.UpdateProgress(progress, nfcData.Data.Length);
				});
				if (!string.IsNullOrEmpty(pendingRequest.Error)) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// CRC over the first dataSize bytes of the composed memory, the same range ReadNFCData
		/// checks.
		/// </summary>
		private void UpdateExpectedCrc() {
			byte[] memory = ComposeNfcDataMemory();
			if (memory == null) {
				return;
			}
			Crc16 crc16Calculator = new Crc16();
			expectedCrc = crc16Calculator.ComputeChecksumBytes(memory.Take(dataSize).ToArray(), 0);
		}

		/// <summary>
		/// Builds data block + CRC from the sections. Byte sections are copied at BitOffset / 8.
		/// BitArray(byte[]) numbers bits least significant first, so bit i is bit i % 8 of byte i /
		/// 8, and bitsArray[BitOffset] is the section's bit. A bit section keeps its value in
		/// Memory[0] at position BitOffset % 8, the encoding ReadNFCData produces. Example:
		/// BitOffset 19 is byte 2, mask 1 &lt;&lt; 3 = 8. The CRC of the first dataSize bytes fills
		/// the last two bytes.
		/// </summary>
		private byte[] ComposeNfcDataMemory() {
			byte[] data = new byte[dataSize + 0x02];
			IEnumerable<NFCMemorySection> byteSections = memorySections.Where(section => (section.BitSize % 0x08) == 0x00);
			IEnumerable<NFCMemorySection> bitSections = memorySections.Where(section => (section.BitSize % 0x08) != 0x00);
			foreach (NFCMemorySection section in byteSections) {
				Array.Copy(section.Memory, 0, data, section.BitOffset / 0x08, section.BitSize / 0x08);
			}
			// Built after the byte copies, so bits outside the bit sections keep the values just
			// copied.
			BitArray bitsArray = new BitArray(data);
			foreach (NFCMemorySection section in bitSections) {
				bitsArray[(int)section.BitOffset] = (section.Memory[0x00] & (1 << (int)(section.BitOffset % 0x08))) != 0x00;
			}
			bitsArray.CopyTo(data, 0);
			Array.Copy(new Crc16().ComputeChecksumBytes(data.Take(dataSize).ToArray(), 0), 0, data, dataSize, NFC_CRC_SIZE);
			return data;
		}

		private byte[] ComposeHeaderDataMemory() {
			try {
				return NfcHeader.GetBytes();
			} catch (Exception) {
				return null;
			}
		}

		/// <summary>
		/// Turns the write sections into tag writes aligned to 4 bytes. A CRC section is added for
		/// the duration so the CRC is always sent, then removed. Each section's byte offset is
		/// rounded down to a multiple of 4, its size grows by the same amount and is rounded up to
		/// a multiple of 4. Example: byte offset 6, size 3 gives offset 4, size 5, rounded up to 8,
		/// so bytes 4 to 11 are sent. Offsets are data-block relative until fixedOffset, the header
		/// size, is added at the end.
		/// </summary>
		private IList<NFCData> GetDataToWrite(byte[] fullData, uint fixedOffset) {
			List<NFCData> nfcDatas = new List<NFCData>();
			// Sized by AlignSize(0x04) of the length, so the last aligned span can be sliced
			// without running past the buffer.
			byte[] dataAligned = new byte[fullData.Length.AlignSize(0x04)];
			Array.Copy(fullData, dataAligned, fullData.Length);
			uint crcOffset = (uint)(fullData.Length - 0x02);
			NFCMemorySection crc = new NFCMemorySection("Crc16", crcOffset, 0x00, 0x10) {
				Memory = dataAligned.Slice((int)crcOffset, 0x02)
			};
			AddWriteSection(crc);
			foreach (NFCMemorySection section in writeSections) {
				uint offset = (uint)(section.BitOffset / 0x08);
				uint size = (uint)((section.BitSize % 0x08 == 0x00) ? (section.BitSize / 0x08) : 0x01);
				if (offset % 0x04 != 0x00) {
					size += offset % 0x04;
					offset -= offset % 0x04;
				}
				if (size % 0x04 != 0x00) {
					size += 0x04 - (size % 0x04);
				}
				// A span starting inside or right at the end of an earlier chunk extends that
				// chunk. Example: a chunk at 4 of length 8 and a span at 12 of size 4 give
				// leftSize 12 - 4 + 4 = 12, so one write covers bytes 4 to 15.
				NFCData existingData = nfcDatas.FirstOrDefault(item => (item.Offset <= offset) && (!(offset > (item.Offset + item.Data.Length))));
				if (existingData != null) {
					uint leftSize = offset - existingData.Offset + size;
					existingData.Data = dataAligned.Slice((int)existingData.Offset, (int)leftSize);
				} else {
					nfcDatas.Add(new NFCData {
						Offset = offset,
						Data = dataAligned.Slice((int)offset, (int)size)
					});
				}
			}
			RemoveWriteSection(crc);
			foreach (NFCData nfcData in nfcDatas) {
				nfcData.Offset += fixedOffset;
			}
			return nfcDatas;
		}

		private long GetVariableEndIndex(NFCMemorySection section) {
			return (long)(section.BitOffset / 0x08) + (section.Memory.Length - 0x01);
		}

		/// <summary>
		/// Parses the header and requires its serial number to match serialNumber; a different
		/// serial raises ProjectChanged and fails validation.
		/// </summary>
		private bool ValidateHeader(byte[] data, out NFCHeader nfcHeader) {
			if (TryReadNFCHeader(out nfcHeader, data)) {
				if (!serialNumber.Equals(nfcHeader.DeviceInfoNfcHeader.SerialNumber)) {
					NotifyProjectChanged(nfcHeader);
					return false;
				}
				return true;
			};
			return false;
		}

		/// <summary>
		/// With no data given, parses the buffer of the pending read message. An empty buffer or a
		/// parse failure shows an error and leaves nfcHeader null.
		/// </summary>
		private bool TryReadNFCHeader(out NFCHeader nfcHeader, byte[] data = null) {
			nfcHeader = null;
			if (data == null) {
				if (!(pendingRequest is NFCReadMessage readPendingRequest)) {
					return false;
				}
				if (readPendingRequest.NFCData.Data.Length == 0) {
					ShowError(Resources.ApplicaStrings.NoDataReceived);
					return false;
				}
				data = readPendingRequest.NFCData.Data;
			}
			nfcHeader = new NFCHeader();
			if (!nfcHeader.TryLoad(data, out string errorMessage)) {
				nfcHeader = null;
				ShowError(errorMessage);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Stores the parsed header straight into NfcHeader, which is null after a failure.
		/// </summary>
		private bool ReadNFCHeader() {
			return TryReadNFCHeader(out NfcHeader);
		}

		/// <summary>
		/// Parses a buffer read from tag offset 0 that holds header, data and CRC. Example: with
		/// NfcHeader.Size 64 and dataSize 100, data is bytes 64 to 163 and the CRC is 164 and 165.
		/// The slices use the stored NfcHeader, so a header must already have been read. After the
		/// CRC check passes, each section's Memory is filled from the data.
		/// </summary>
		private bool ReadNFCData() {
			if (!(pendingRequest is NFCReadMessage readPendingRequest)) {
				return false;
			}
			if (!ValidateHeader(null, out NFCHeader nfcHeader)) {
				Clear();
				return false;
			}
			if (readPendingRequest.NFCData.Data.Length == 0) {
				ShowError(Resources.ApplicaStrings.NoDataReceived);
				return false;
			}
			byte[] data = readPendingRequest.NFCData.Data.Skip(NfcHeader.Size).Take(dataSize).ToArray();
			byte[] crc16 = readPendingRequest.NFCData.Data.Skip(NfcHeader.Size + dataSize).Take(0x02).ToArray();
			byte[] dataCrc16 = new Crc16().ComputeChecksumBytes(data, 0);
			if (!crc16.SequenceEqual(dataCrc16)) {
				ShowError(Resources.ApplicaStrings.WrongDataCRC);
				return false;
			}
			IEnumerable<NFCMemorySection> byteSections = memorySections.Where(section => (section.BitSize % 0x08) == 0x00);
			IEnumerable<NFCMemorySection> bitSections = memorySections.Where(section => (section.BitSize % 0x08) != 0x00);
			try {
				foreach (NFCMemorySection section in byteSections) {
					section.Memory = data.Skip((int)section.BitOffset / 0x08).Take((int)section.BitSize / 0x08).ToArray();
				}
				BitArray bitsArray = new BitArray(data);
				foreach (NFCMemorySection section in bitSections) {
					// One byte with only the section's bit at position BitOffset % 8, which
					// ComposeNfcDataMemory reads back the same way.
					section.Memory = new byte[] { (byte)(bitsArray[(int)section.BitOffset] ? (1 << ((int)section.BitOffset % 8)) : 0x00) };
				}
			} catch (Exception) {
				ShowError(Resources.ApplicaStrings.ErrorParametersDataParsing);
				return false;
			}
			// A successful parse is the new baseline for write validation and completes first
			// monitoring.
			UpdateExpectedCrc();
			OnFirstMonitoringCompleted();
			return true;
		}

		private void NotifyNfcAuthRequired() {
			NfcAuthRequired?.Invoke(this, EventArgs.Empty);
		}

		private void NotifyNfcWriteCompleted() {
			CommunicationStatus.UpdateStatus(Resources.ApplicaStrings.NfcStatusMemWrite);
			NfcWriteCompleted?.Invoke(this, EventArgs.Empty);
		}

		private void NotifyNfcWriteHeaderCompleted() {
			NfcWriteHeaderCompleted?.Invoke(this, EventArgs.Empty);
		}

		private void NotifyNfcReadHeaderCompleted(NFCHeader nfcHeader) {
			NfcReadHeaderCompleted?.Invoke(this, new NFCHeaderEventArg(nfcHeader));
		}

		private void NotifyNfcReadDataCompleted(byte[] readedData) {
			CommunicationStatus.UpdateStatus(Resources.ApplicaStrings.NfcStatusMemRead);
			NfcReadDataCompleted?.Invoke(this, readedData);
		}

		private void NotifyNfcAuthCompleted(bool isAuthenticated, bool isPasswordProtected) {
			NfcAuthCompleted?.Invoke(this, new AuthenticationEventArg(isAuthenticated, isPasswordProtected));
		}

		private void NotifyNfcPasswordSet() {
			NfcPasswordSet?.Invoke(this, EventArgs.Empty);
		}

		private void NotifyNfcPasswordChanged() {
			NfcPasswordChanged?.Invoke(this, EventArgs.Empty);
		}

		private void NotifyNfcPasswordRemoved() {
			NfcPasswordRemoved?.Invoke(this, EventArgs.Empty);
		}

		private void NotifyNfcAuthCompleted(bool isPasswordProtected) {
			NotifyNfcAuthCompleted(IsAuthenticated(), isPasswordProtected);
		}

		private void NotifyProjectChanged(NFCHeader nfcHeader) {
			ProjectChanged?.Invoke(this, new NFCHeaderEventArg(nfcHeader));
		}

		/// <summary>
		/// Runs the action only when the tag is authenticated or not protected; otherwise it is
		/// skipped, with NfcAuthRequired already raised. The finally block drops authentication
		/// after every run, even when the action throws.
		/// </summary>
		private void PerformAuthenticatedAction(Action actionToPerform) {
			ManageAuthentication();
			if (IsAuthenticated() || !IsPasswordProtected()) {
				try {
					actionToPerform();
				} finally {
					this.isAuthenticated[NFCSource.TagId] = false;
				}
			}
		}

		/// <summary>
		/// For a protected tag that is not yet authenticated, tries the cached password first and
		/// asks the UI for one only when that fails.
		/// </summary>
		private void ManageAuthentication() {
			if (!IsAuthenticated() && IsPasswordProtected()) {
				bool startAuthentication = true;
				if (this.password != null) {
					if (Authenticate()) {
						startAuthentication = false;
					}
				}
				if (startAuthentication) {
					NotifyNfcAuthRequired();
				}
			}
		}

		/// <summary>
		/// With no cached password for the tag, KeyNotFoundException resets the cache and returns
		/// false. AccessViolationException resets and returns true; any other exception is
		/// rethrown. On a normal return the result is cached and NfcAuthCompleted is raised with
		/// protection set to true.
		/// </summary>
		private bool Authenticate() {
			bool isAuthenticated = false;
			try {
				isAuthenticated = NFCSource.Authenticate(password[NFCSource.TagId]);
			} catch (Exception exception) {
				if (exception is AccessViolationException || exception is KeyNotFoundException) {
					Reset();
					return (exception is AccessViolationException);
				}
				throw;
			}
			this.isAuthenticated[NFCSource.TagId] = isAuthenticated;
			NotifyNfcAuthCompleted(true);
			return isAuthenticated;
		}

		/// <summary>
		/// On success caches the new password, marks the tag protected and moves the request to
		/// SetPasswordPerformed; on failure nothing cached changes.
		/// </summary>
		private bool SetPassword() {
			NFCSetPasswordMessage setPasswordPendingRequest = (NFCSetPasswordMessage)pendingRequest;
			byte[] newPassword = Encoding.UTF8.GetBytes(setPasswordPendingRequest.Password);
			bool setPassword = NFCSource.SetPassword(newPassword);
			if (setPassword) {
				password[NFCSource.TagId] = newPassword;
				isPasswordProtected[NFCSource.TagId] = true;
				NotifyNfcPasswordSet();
				pendingRequest.Operation = NFCOperation.SetPasswordPerformed;
			}
			return setPassword;
		}

		/// <summary>
		/// A rejected current password always ends in the invalid-password error, whatever the
		/// change result; only an accepted and completed change replaces the cached password.
		/// </summary>
		private bool ChangePassword() {
			NFCChangePasswordMessage changePasswordPendingRequest = (NFCChangePasswordMessage)pendingRequest;
			byte[] password = Encoding.UTF8.GetBytes(changePasswordPendingRequest.Password);
			byte[] newPassword = Encoding.UTF8.GetBytes(changePasswordPendingRequest.NewPassword);
			bool changePassword = NFCSource.ChangePassword(password, newPassword, out bool passwordAccepted);
			if (!passwordAccepted) {
				ShowError(Resources.ApplicaStrings.InvalidPassword);
				return false;
			}
			if (changePassword) {
				this.password[NFCSource.TagId] = newPassword;
				NotifyNfcPasswordChanged();
				pendingRequest.Operation = NFCOperation.ChangePasswordPerformed;
			}
			return changePassword;
		}

		/// <summary>
		/// On success drops the cached password and marks the tag unprotected.
		/// </summary>
		private bool RemovePassword() {
			NFCRemovePasswordMessage removePasswordPendingRequest = (NFCRemovePasswordMessage)pendingRequest;
			byte[] password = Encoding.UTF8.GetBytes(removePasswordPendingRequest.Password);
			bool removePassword = NFCSource.RemovePassword(password, out bool passwordAccepted);
			if (!passwordAccepted) {
				ShowError(Resources.ApplicaStrings.InvalidPassword);
				return false;
			}
			if (removePassword) {
				this.password.Remove(NFCSource.TagId);
				isPasswordProtected[NFCSource.TagId] = false;
				NotifyNfcPasswordRemoved();
				pendingRequest.Operation = NFCOperation.RemovePasswordPerformed;
			}
			return removePassword;
		}

		#region Execution

		/// <summary>
		/// Creating the request and dispatching it under one lock keeps another thread from
		/// replacing pendingRequest in between. Monitor locks are reentrant, so ManageRequest
		/// entering requestLock again on the same thread does not block.
		/// </summary>
		private void ExecuteRequest(Action requestToExecute, LoadingOperation loadingOperation) {
			lock (requestLock) {
				requestToExecute();
				ManageRequest(loadingOperation);
			}
		}

		#endregion

		#endregion

		#region Protected methods

		/// <summary>
		/// The dialog call is not awaited, so the caller carries on at once.
		/// </summary>
		protected void ShowError(string errorMessage) {
			this.DialogService.ShowMessageAsync(new DialogMessageSettings(errorMessage, null, DialogMessageType.Error), 2000);
		}

		protected void OnFirstMonitoringCompleted() {
			if (!firstMonitoring) {
				return;
			}
			this.firstMonitoring = false;
			this.firstMonitoringCompleted?.Invoke(this, EventArgs.Empty);
		}

		#endregion

		#region Public methd

		#region NFC operations

		/// <summary>
		/// Forgets the header, the sections and the cached tag image but keeps password state,
		/// which Reset clears. With NfcHeader null the next ReadRequest starts from the header.
		/// </summary>
		public void Clear() {
			NfcHeader = null;
			memorySections.Clear();
			writeSections.Clear();
			cachedData = null;
		}

		/// <summary>
		/// Duplicates are ignored. The section is inserted before the first one with a greater
		/// BitOffset, so order stays ascending and equal offsets keep insertion order. Example:
		/// offsets 0, 16, 32, adding 16 inserts at index 2.
		/// </summary>
		public void AddSection(NFCMemorySection memorySection) {
			if (memorySections.Contains(memorySection)) {
				return;
			}
			int idx = memorySections.IndexOf(section => (section.BitOffset > memorySection.BitOffset));
			if (idx == -1) {
				idx = memorySections.Count;
			}
			memorySections.Insert(idx, memorySection);
		}

		public void RemoveSection(NFCMemorySection memorySection) {
			if (!memorySections.Contains(memorySection)) {
				return;
			}
			memorySections.Remove(memorySection);
		}

		/// <summary>
		/// Same ordered insert as AddSection; GetDataToWrite merges spans correctly only because of
		/// this order.
		/// </summary>
		public void AddWriteSection(NFCMemorySection memorySection) {
			if (writeSections.Contains(memorySection)) {
				return;
			}
			int idx = writeSections.IndexOf(section => (section.BitOffset > memorySection.BitOffset));
			if (idx == -1) {
				idx = writeSections.Count;
			}
			writeSections.Insert(idx, memorySection);
		}

		public void ClearWriteSections() {
			writeSections.Clear();
		}

		public void RemoveWriteSection(NFCMemorySection memorySection) {
			if (!writeSections.Contains(memorySection)) {
				return;
			}
			writeSections.Remove(memorySection);
		}

		public void ClearPendingRequest() {
			this.pendingRequest = null;
		}

		/// <summary>
		/// True only for the Performed states; an Operation value not listed throws
		/// NotImplementedException.
		/// </summary>
		public bool PendigRequestAlreadyPerformed() {
			switch (pendingRequest.Operation) {
				case NFCOperation.NoOperation:
				case NFCOperation.Auth:
				case NFCOperation.ReadHeader:
				case NFCOperation.ReadParametersData:
				case NFCOperation.ReadHeaderAndCacheData:
				case NFCOperation.ReadCachedParametersData:
				case NFCOperation.Write:
				case NFCOperation.WriteHeader:
				case NFCOperation.SetPassword:
				case NFCOperation.ChangePassword:
				case NFCOperation.RemovePassword:
					return false;
				case NFCOperation.AuthPerformed:
				case NFCOperation.ReadCachedParametersDataPerformed:
				case NFCOperation.ReadHeaderPerformed:
				case NFCOperation.ReadParametersDataPerformed:
				case NFCOperation.ReadHeaderAndCacheDataPerformed:
				case NFCOperation.WritePerformed:
				case NFCOperation.WriteHeaderPerformed:
				case NFCOperation.SetPasswordPerformed:
				case NFCOperation.ChangePasswordPerformed:
				case NFCOperation.RemovePasswordPerformed:
					return true;
				default:
					throw new NotImplementedException(pendingRequest.Operation.ToString());
			}
		}

		/// <summary>
		/// Returns without doing anything when there is no source or request, when the tag is
		/// disconnected (except for the cached read, which needs no tag), or when CanPerformAction
		/// is false. If INotificationsUtility cannot be resolved, beeps and vibration are skipped.
		/// An exception from any case is shown as an error dialog, and the lock is released in
		/// finally.
		/// </summary>
		public void ManageRequest(LoadingOperation loadingOperation) {
			INotificationsUtility notificationsUtility;
			try {
				notificationsUtility = IoC.Instance.Resolve<INotificationsUtility>();
			} catch {
				notificationsUtility = null;
			}
			if ((NFCSource == null) || (pendingRequest == null) || (!NFCSource.IsConnected && (pendingRequest.Operation != NFCOperation.ReadCachedParametersData)) || !CanPerformAction) {
				return;
			}
			// One request at a time: a request set while another runs waits, and one already performed is not run again
			System.Threading.Monitor.Enter(requestLock);
			try {
				bool vibrate = false;
				switch (pendingRequest.Operation) {
					// A protected, unauthenticated tag raises NfcAuthRequired. Otherwise a tag
					// known to be unprotected clears the cached state. If the Operation no longer
					// reads Auth after the event handlers ran, the new request is dispatched at
					// once.
					case NFCOperation.Auth: {
							bool protectedTag = IsPasswordProtected();
							if (!IsAuthenticated() && protectedTag) {
								NotifyNfcAuthRequired();
							} else {
								if (isPasswordProtected.TryGetValue(NFCSource.TagId, out bool tmpIsPasswordProtected)) {
									if (!tmpIsPasswordProtected) {
										Reset();
									}
								}
								NotifyNfcAuthCompleted(protectedTag);
								if (pendingRequest.Operation != NFCOperation.Auth) {
									ManageRequest(loadingOperation);
								} else {
									pendingRequest.Operation = NFCOperation.AuthPerformed;
								}
							}
							vibrate = true;
							break;
						}
					// Two reads: the general header for the version, then the full header with
					// progress reporting.
					case NFCOperation.ReadHeader:
						PerformAuthenticatedAction(() => {
							NFCReadMessage readPendingRequest = (NFCReadMessage)pendingRequest;
							if (loadingOperation != null) {
								loadingOperation.Title = Resources.ApplicaStrings.Reading;
							}
							pendingRequest.Error = NFCSource.Read(0, GeneralNFCHeader.Size, null, out byte[] data);
							if (!string.IsNullOrEmpty(pendingRequest.Error)) {
								return;
							}
							GeneralNFCHeader headerHeader = new GeneralNFCHeader();
							if (!headerHeader.TryLoad(data, out pendingRequest.Error)) {
								return;
							}
							int size = headerHeader.Version == 0x01 ? NFCHeader.SizeV1 : NFCHeader.SizeV2;
							pendingRequest.Error = NFCSource.Read(0, size, (progress) => {
								loadingOperation?.UpdateProgress(progress, size);
							}, out readPendingRequest.NFCData.Data);
							if (string.IsNullOrEmpty(pendingRequest.Error)) {
								if (ReadNFCHeader()) {
									NotifyNfcReadHeaderCompleted(NfcHeader);
									pendingRequest.Operation = NFCOperation.ReadHeaderPerformed;
									vibrate = true;
								} else {
									Clear();
								}
							}
						});
						break;
					// DataLen covers header, data and CRC from offset 0. A failed parse still
					// reports completion with null and marks the request performed, so waiting
					// callers are released.
					case NFCOperation.ReadParametersData:
						PerformAuthenticatedAction(() => {
							NFCReadMessage readPendingRequest = (NFCReadMessage)pendingRequest;
							if (loadingOperation != null) {
								loadingOperation.Title = Resources.ApplicaStrings.Reading;
							}
							pendingRequest.Error = NFCSource.Read(0, (int)readPendingRequest.DataLen, (progress) => {
								loadingOperation?.UpdateProgress(progress, (int)readPendingRequest.DataLen);
							}, out readPendingRequest.NFCData.Data);
							if (string.IsNullOrEmpty(pendingRequest.Error)) {
								if (ReadNFCData()) {
									NotifyNfcReadDataCompleted(readPendingRequest.NFCData.Data);
									pendingRequest.Operation = NFCOperation.ReadParametersDataPerformed;
									vibrate = true;
									notificationsUtility?.PerformPositiveBeep();
								} else {
									Clear();
									NotifyNfcReadDataCompleted(null);
									pendingRequest.Operation = NFCOperation.ReadParametersDataPerformed;
								}
							}
						});
						break;
					// Reads the whole tag once so the data can later be parsed from cachedData
					// without a connection; progress is measured against NFCSource.Size().
					case NFCOperation.ReadHeaderAndCacheData:
						PerformAuthenticatedAction(() => {
							NFCReadMessage readPendingRequest = (NFCReadMessage)pendingRequest;
							if (loadingOperation != null) {
								loadingOperation.Title = Resources.ApplicaStrings.Reading;
							}
							pendingRequest.Error = NFCSource.ReadAll(progress => loadingOperation?.UpdateProgress(progress, NFCSource.Size()), out readPendingRequest.NFCData.Data);
							if (string.IsNullOrEmpty(pendingRequest.Error)) {
								if (ReadNFCHeader()) {
									cachedData = readPendingRequest.NFCData.Data;
									NotifyNfcReadHeaderCompleted(NfcHeader);
									pendingRequest.Operation = NFCOperation.ReadHeaderAndCacheDataPerformed;
									vibrate = true;
									notificationsUtility?.PerformPositiveBeep();
								} else {
									Clear();
								}
							}
						});
						break;
					// Never touches the tag: an empty cache sets an error, otherwise the first
					// DataLen bytes go through the same parsing as a live read.
					case NFCOperation.ReadCachedParametersData: {
							NFCReadMessage readPendingRequest = (NFCReadMessage)pendingRequest;
							pendingRequest.Error = (cachedData == null) || (cachedData.Length == 0) ? Resources.ApplicaStrings.WrongLengthException : null;
							if (string.IsNullOrEmpty(pendingRequest.Error)) {
								readPendingRequest.NFCData.Data = cachedData.Slice(0, (int)readPendingRequest.DataLen).ToArray();
								if (ReadNFCData()) {
									NotifyNfcReadDataCompleted(readPendingRequest.NFCData.Data);
									pendingRequest.Operation = NFCOperation.ReadCachedParametersDataPerformed;
								} else {
									Clear();
									NotifyNfcReadDataCompleted(null);
									pendingRequest.Operation = NFCOperation.ReadCachedParametersDataPerformed;
								}
							}
							break;
						}
					// After a validated write, every workspace parameter is marked unmodified and
					// the write sections are dropped, so the next write starts empty.
					case NFCOperation.Write:
						PerformAuthenticatedAction(() => {
							if (WriteMemoryDataWithCrcValidation(loadingOperation)) {
								if (string.IsNullOrEmpty(pendingRequest.Error)) {
									foreach (BusinessModels.Parameter parameter in IoC.Instance.Resolve<WorkspaceDesignerViewModel>().Workspace.Parameters) {
										parameter.IsModified = false;
									}
									ClearWriteSections();
									NotifyNfcWriteCompleted();
									pendingRequest.Operation = NFCOperation.WritePerformed;
									vibrate = true;
									notificationsUtility?.PerformPositiveBeep();
								}
							}
						});
						break;
					// Writes the request's chunks directly, without the CRC check that data writes
					// use.
					case NFCOperation.WriteHeader:
						PerformAuthenticatedAction(() => {
							if (WriteMemoryData(loadingOperation)) {
								if (string.IsNullOrEmpty(pendingRequest.Error)) {
									NotifyNfcWriteHeaderCompleted();
									pendingRequest.Operation = NFCOperation.WriteHeaderPerformed;
									vibrate = true;
									notificationsUtility?.PerformPositiveBeep();
								}
							}
						});
						break;
					// The password cases run without PerformAuthenticatedAction.
					case NFCOperation.SetPassword:
						if (SetPassword()) {
							vibrate = true;
							notificationsUtility?.PerformPositiveBeep();
						}
						break;
					case NFCOperation.ChangePassword:
						if (ChangePassword()) {
							vibrate = true;
							notificationsUtility?.PerformPositiveBeep();
						}
						break;
					case NFCOperation.RemovePassword:
						if (RemovePassword()) {
							vibrate = true;
							notificationsUtility?.PerformPositiveBeep();
						}
						break;
				}
				if (vibrate) {
					notificationsUtility?.Vibrate(100);
				}
			} catch (Exception exception) {
				ShowError(exception.Message);
			} finally {
				System.Threading.Monitor.Exit(requestLock);
			}
		}

		/// <summary>
		/// Reset clears the header and all cached passwords, so protection is queried from the tag
		/// again.
		/// </summary>
		public void AuthenticateRequest() {
			ExecuteRequest(() => {
				this.Reset();
				this.pendingRequest = new NFCAuthMessage();
			}, null);
		}

		/// <summary>
		/// A read is two steps: with no header known it reads the header; with one known it reads
		/// header + data + CRC. Example: 64 + 100 + 2 gives DataLen 166.
		/// </summary>
		public async Task ReadRequest() {
			LoadingOperation loadingOperation = new LoadingOperation(Resources.ApplicaStrings.PleaseWait, Resources.ApplicaStrings.Loading, 100);
			await LoadingService.ExecuteOperationAsync(loadingOperation, () => {
				ExecuteRequest(() => {
					if (NfcHeader != null) {
						this.pendingRequest = new NFCReadMessage() {
							Operation = NFCOperation.ReadParametersData,
							DataLen = (uint)(NfcHeader.Size + dataSize + NFC_CRC_SIZE)
						};
					} else {
						this.pendingRequest = new NFCReadMessage() {
							Operation = NFCOperation.ReadHeader
						};
					}
				}, loadingOperation);
			});
		}

		/// <summary>
		/// Reads NfcHeader.Size, so a header must be known, for example after
		/// ReadHeaderAndCacheDataRequest.
		/// </summary>
		public void ReadCachedDataRequest() {
			ExecuteRequest(() => {
				this.pendingRequest = new NFCReadMessage() {
					Operation = NFCOperation.ReadCachedParametersData,
					DataLen = (uint)(NfcHeader.Size + dataSize + NFC_CRC_SIZE)
				};
			}, null);
		}

		public async Task ReadHeaderAndCacheDataRequest() {
			LoadingOperation loadingOperation = new LoadingOperation(Resources.ApplicaStrings.PleaseWait, Resources.ApplicaStrings.Loading, 100);
			await LoadingService.ExecuteOperationAsync(loadingOperation, () => {
				ExecuteRequest(() => {
					this.pendingRequest = new NFCReadMessage() {
						Operation = NFCOperation.ReadHeaderAndCacheData
					};
				}, loadingOperation);
			});
		}

		/// <summary>
		/// Composes data + CRC from the sections and turns the write sections into aligned chunks
		/// shifted past the header.
		/// </summary>
		public async Task WriteRequest() {
			LoadingOperation loadingOperation = new LoadingOperation(Resources.ApplicaStrings.PleaseWait, Resources.ApplicaStrings.Loading, 100);
			await LoadingService.ExecuteOperationAsync(loadingOperation, () => {
				ExecuteRequest(() => {
					byte[] nfcMemoryData = this.ComposeNfcDataMemory();
					if (nfcMemoryData == null) {
						return;
					}
					this.pendingRequest = new NFCWriteMessage() {
						Operation = NFCOperation.Write,
						DataLen = (uint)nfcMemoryData.Length,
						NFCDatas = this.GetDataToWrite(nfcMemoryData, (uint)NfcHeader.Size)
					};
				}, loadingOperation);
			});
		}

		#endregion

		/// <summary>
		/// Caches the UTF-8 password for the current tag before trying it, so later actions can
		/// authenticate with it again.
		/// </summary>
		public bool Authenticate(string password) {
			bool isAuthenticated = IsAuthenticated();
			if (!isAuthenticated) {
				this.password[NFCSource.TagId] = Encoding.UTF8.GetBytes(password);
				isAuthenticated = Authenticate();
			}
			return isAuthenticated;
		}

		#region NFC manager

		public void Reset() {
			NfcHeader = null;
			ClearCachedPasswords();
		}

		/// <summary>
		/// The previous source is disposed before it is replaced; null is rejected.
		/// </summary>
		public void SetNfcSource(INFCSource nfcSource) {
			if (nfcSource == null) {
				throw new ArgumentNullException(nameof(nfcSource));
			}
			NFCSource?.Dispose();
			this.nfcSource = nfcSource;
		}

		public void SetNfcDataModel(int size, ApplicationInfo targetApplicationInfo, OemInfo? targetOemInfo, ulong serialNumber) {
			this.dataSize = size;
			if (targetApplicationInfo == null) {
				throw new ArgumentNullException(nameof(targetApplicationInfo));
			}
			if (targetOemInfo == null) {
				throw new ArgumentNullException(nameof(targetOemInfo));
			}
			this.targetApplicationInfo = targetApplicationInfo;
			this.targetOemInfo = (OemInfo)targetOemInfo;
			this.serialNumber = serialNumber;
		}

		/// <summary>
		/// Asks the tag once per TagId and answers from the cache afterwards.
		/// </summary>
		public bool IsPasswordProtected() {
			if (!this.isPasswordProtected.TryGetValue(NFCSource.TagId, out bool isPasswordProtected)) {
				isPasswordProtected = NFCSource.IsProtected(out AuthStatus authStat);
				this.isPasswordProtected.Add(NFCSource.TagId, isPasswordProtected);
			}
			return isPasswordProtected;
		}

		/// <summary>
		/// A tag never authenticated counts as not authenticated.
		/// </summary>
		public bool IsAuthenticated() {
			if (!this.isAuthenticated.TryGetValue(NFCSource.TagId, out bool isAuthenticated)) {
				return false;
			}
			return isAuthenticated;
		}

		public void ClearCachedPasswords() {
			isAuthenticated.Clear();
			password.Clear();
			isPasswordProtected.Clear();
		}

		#endregion

		#region NFC iface

		/// <summary>
		/// No-op by default; subclasses may override it.
		/// </summary>
		public virtual void Enable() {

		}

		#endregion

		#endregion

		#region Overrided methods

		protected override void OnDispose() {
			NFCSource?.Dispose();
			base.OnDispose();
		}

		#endregion
	}
}
