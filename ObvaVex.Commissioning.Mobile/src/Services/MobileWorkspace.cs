/*
 * Holds the mobile app's workspace state: the active channel, connection and device type, the
 * slave id response and the menu titles, plus the content-service credentials kept in the registry
 * service. It adapts the designer workspace hooks to the mobile app: there is no save prompt and
 * no user settings, and profiles are chosen through dialogs. On connect, OnTargetConnected records
 * the physical channel and builds DeviceInfo before the base runs. On disconnect,
 * OnTargetDisconnected unsubscribes and calls OnDisconnect unless closing is set. When loading
 * finishes, OnLoadCompleted raises LoadCompleted and sends periodic logs. GetToken reuses the
 * stored JWT and calls WelsaliaLogin again with the stored credentials once it has expired.
 */
using Pribero.Compiler.DataModel;
using ObvaVex;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Welsalia;
using ObvaVex.Commissioning.Mobile.Http;
using ObvaVex.Commissioning.Mobile.Legacy;
using ObvaVex.Commissioning.Mobile.Modbus;
using ObvaVex.Commissioning.Mobile.NFC;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.Services;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Communication;
using ObvaVex.Components.Services;
using ObvaVex.Targeting;
using ObvaVex.Targeting.BusinessModels;
using ObvaVex.Targeting.DataLogs;
using ObvaVex.Targeting.Messages;
using ObvaVex.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ObvaVex.Commissioning.Extensions;

namespace ObvaVex.Commissioning.Mobile.Services
{
	public partial class MobileWorkspace : WorkspaceDesignerViewModel
	{
		//declare ACU and BCU constant values
		const ushort ACU_HWCODE = 434;
		const ushort BCU_HWCODE = 525;
		const ushort HEOS_HWCODE = 551;
		const ushort CPCO_MACHINE_TYPE = 312;

		//declare events
		public event EventHandler<EventArgs> LoadCompleted;
		public event EventHandler<EventArgs> Disconnected;
		public event EventHandler<EventArgs> MenuTitleChanged;
		public event EventHandler<EventArgs> MenuSubTitleChanged;

		protected bool IsKeepAliveActive { get; set; }

		private string searchText;
		private string bleDeviceName;
		private string menuTitle;
		private string menuSubTitle;

		private IRegistryService registryService;
		private ConnectionType connectionType;
		private DeviceType deviceType;
		private CommunicationStatusService communicationStatus;
		private List<string> unsupportedDataTypes;
		/// <summary>
		/// When true, OnTargetDisconnected skips its OnDisconnect(true) call.
		/// </summary>
		private bool closing;

		public bool DataLoaded { get; private set; }
		/// <summary>
		/// True when at least one tag has a name other than "(None)".
		/// </summary>
		public bool HasAvailableTags => AvailableTags.Count(t => t.Name != "(None)") > 0;
		public bool LegacyTarget { get; set; }
		public Dictionary<string, string> LegacyAlarmsName { get; set; }
		public ulong CurrentSerialNumber { get; protected set; }

		public override bool IsPriberoUser
		{
			get
			{
				// Reads the flag with a default of false; WelsaliaLogin sets this key to true, and
				// nothing in this file sets it back to false.
				RegistryService.TryGetValue("PriberoUserEnabled", out bool loggedAsPribero, false);
				return loggedAsPribero;
			}
		}

		public override bool IsDeveloperUser
		{
			get
			{
				RegistryService.TryGetValue("LoggedAsDeveloper", out bool loggedAsDeveloper, false);
				return loggedAsDeveloper;
			}
		}

		public string UIBackgroundColor { get; set; }

		public string SearchText
		{
			// A null backing field is replaced by an empty string on first read, so bindings never
			// receive null.
			get => searchText ?? (searchText = string.Empty);

			set
			{
				// SetProperty returns true only when the value really changes, so typing the same
				// text does not rerun ProcessParametersOperation.
				if (SetProperty(ref searchText, value))
				{
					ProcessParametersOperation();
				}
			}
		}

		public string BleDeviceName
		{
			get { return bleDeviceName; }
			set
			{
				// The value is cleaned with RemoveInvalidCharacters and trimmed before the
				// comparison; the menu title follows the device name only when the cleaned name
				// differs from the stored one.
				if (SetProperty(ref bleDeviceName, value.RemoveInvalidCharacters().Trim()))
				{
					MenuTitle = bleDeviceName;
				}
			}
		}

		public string WelsaliaPlant { get; set; }

		public string WelsaliaDeviceName { get; set; }

		public string MenuTitle
		{
			get { return menuTitle; }
			set
			{
				if (SetProperty(ref menuTitle, value))
				{
					// Raised with null args, and only after an actual change.
					MenuTitleChanged?.Invoke(this, null);
				}
			}
		}

		public string MenuSubTitle
		{
			get { return menuSubTitle; }
			set
			{
				if (SetProperty(ref menuSubTitle, value))
				{
					MenuSubTitleChanged?.Invoke(this, null);
				}
			}
		}

		public string PgdxDeviceName { get; set; }

		public bool LogsChecked
		{
			get;
			set;
		}

		public ICommChannel Channel { get; set; }

		/// <summary>
		/// Resolved from the IoC container on first use and cached in the field afterwards.
		/// </summary>
		protected IRegistryService RegistryService => registryService ?? (registryService = ObvaVex.IoC.Instance.Resolve<IRegistryService>());

		public ConnectionType ConnectionType
		{
			get { return connectionType; }
			set { SetProperty(ref connectionType, value); }
		}

		public DeviceType ConnectedDeviceType
		{
			get { return deviceType; }
			set { SetProperty(ref deviceType, value); }
		}

		protected DateTime LastModbusWriteExecutedTime { get; set; }

		protected BaseNFCManager NfcManager { get; }

		protected BaseHttpManager HttpManager { get; private set; }

		/// <summary>
		/// Non-null only when Channel is a Bluetooth LE channel, which OnTargetConnected arranges
		/// by unwrapping second-level channels.
		/// </summary>
		public BLEDeviceInformation BLEDeviceInformation => (Channel as CommChannelBluetoothLE)?.DeviceInformation;

		protected CommunicationStatusService CommunicationStatus => communicationStatus ?? (communicationStatus = ObvaVex.IoC.Instance.Resolve<CommunicationStatusService>());

		public LegacyManager LegacyManager { get; }

		public ModbusReportSlaveResponse CurrentSlaveIdResponse { get; private set; }

		/// <summary>
		/// Null when there is no targets manager or when the active target is not a RuntimeTarget.
		/// </summary>
		protected RuntimeTarget CurrentTarget => TargetsManager?.ActiveTarget as RuntimeTarget;

		public List<string> UnsupportedDataTypes
		{
			// Created lazily so callers can add to it directly; this path assigns the field
			// without SetProperty, so no change notification is raised.
			get { return unsupportedDataTypes ?? (unsupportedDataTypes = new List<string>()); }
			private set { SetProperty(ref unsupportedDataTypes, value); }
		}

		/// <summary>
		/// The constructor throws on a null NFC manager, then wires the legacy manager's
		/// disconnection event and routes both the full-write and header-write completions to the
		/// same handler.
		/// </summary>
		public MobileWorkspace(BaseNFCManager nfcManager)
		{
			if (nfcManager == null)
			{
				throw new ArgumentNullException(nameof(nfcManager));
			}

			LegacyManager = new Legacy.LegacyManager();
			LegacyManager.Disconnected += LegacyMaster_OnConnectionLost;

			NfcManager = nfcManager;
			NfcManager.NfcWriteCompleted += NfcService_NfcWriteCompleted;
			NfcManager.NfcWriteHeaderCompleted += NfcService_NfcWriteCompleted;
		}

		#region Overrides

		/// <summary>
		/// Returns the UnknownError text when no RuntimeTarget is active; otherwise it brackets the
		/// target's download with BeforeFlash and AfterFlash messages and returns the target's
		/// result. AfterFlash is sent only if the download returns normally.
		/// </summary>
		public virtual string FullDownloadSmart(byte[] file, LoadingOperation operation)
		{
			var target = TargetsManager.ActiveTarget as RuntimeTarget;

			if (target == null)
			{
				return ApplicaStrings.UnknownError;
			}

			Messenger.Instance.Send(new TargetMessage(TargetOperation.BeforeFlash, target));
			var result = target.FullDownloadSmart(file, operation);

			Messenger.Instance.Send(new TargetMessage(TargetOperation.AfterFlash, target));

			return result;
		}

		/// <inheritdoc />
		protected override void AskSaveWorkspace()
		{
		}
		/// <summary>
		/// A second-level channel is unwrapped to its BaseChannel, so Channel always holds the link
		/// that carries the traffic; BLEDeviceInformation depends on this.
		/// </summary>
		protected override bool OnTargetConnected(RuntimeTarget target, LoadingOperation operation)
		{
			if (target.Master.Channel is ICommChannel2ndLevel)
			{
				Channel = (target.Master.Channel as ICommChannel2ndLevel).BaseChannel;
			}
			else
			{
				Channel = target.Master.Channel;
			}

			// Paired with the removal in OnTargetDisconnected, so each connection adds exactly one
			// handler.
			target.Master.OnConnectionLost += Master_OnConnectionLost;

			// identity of the device from its report slave id, read before it was connected as a target
			DeviceInfo = new DataModels.DeviceInfoData()
			{
				FirmwareVersion = $"{CurrentSlaveIdResponse?.FwVersion}",
				BootloaderVersion = $"{CurrentSlaveIdResponse?.BlVersion}",
				SerialNumber = $"{Convert.ToUInt64(CurrentSlaveIdResponse?.SerialNumber):X16}",
			};

			// DeviceInfo is assigned before the base call. With no slave id response, both
			// versions are empty strings and the serial converts from null to 0, giving
			// "0000000000000000".
			bool result = base.OnTargetConnected(target, operation);

			// When the device system error file exists, a copy goes to
			// MyDocuments/DeviceSystemErrors, named with the UTC time plus a new GUID so that
			// copies do not overwrite each other. The return value is the base result either way.
			if (File.Exists(CommissioningConstants.DeviceSystemErrorFilePath))
			{
				var errorsDir = PathUtils.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "DeviceSystemErrors");
				Directory.CreateDirectory(errorsDir);
				FileUtils.CopySafe(CommissioningConstants.DeviceSystemErrorFilePath, PathUtils.Combine(errorsDir, $"{DateTime.UtcNow:u} {Guid.NewGuid()}.xml"), true);
			}

			return result;
		}
		/// <summary>
		/// The handler is removed before the base runs; OnDisconnect(true) follows only when
		/// closing is false.
		/// </summary>
		protected override void OnTargetDisconnected(RuntimeTarget target, LoadingOperation operation)
		{
			target.Master.OnConnectionLost -= Master_OnConnectionLost;
			base.OnTargetDisconnected(target, operation);
			if (!closing)
			{
				OnDisconnect(true);
			}
		}

		/// <inheritdoc />
		public override void OnLoadCompleted()
		{
			// The base runs first, then DataLoaded is set and LoadCompleted is raised, so handlers
			// see the loaded state. The periodic logs cover midnight DayCountToExport days ago
			// through 23:59:59 today; for example, a count of 7 covers eight calendar days
			// including today.
			base.OnLoadCompleted();

			DataLoaded = true;
			LoadCompleted?.Invoke(this, null);

			// Any collected unsupported data types are joined one per line, written to the debug
			// log with a UTC stamp and shown in an info dialog.
			if (UnsupportedDataTypes.Count > 0)
			{
				string unsupportedDataTypes = string.Join("\n", UnsupportedDataTypes);
				DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {ApplicaStrings.UnsupportedDataTypesFound}:{unsupportedDataTypes}");
				TaskUtils.DoAction(() => DialogService.ShowMessage(new DialogMessageSettings(unsupportedDataTypes, ApplicaStrings.UnsupportedDataTypesFound, DialogMessageType.Info, DialogButton.OK)), nameof(OnLoadCompleted));
			}

			// Send periodic logs for the configured export period
			SendPeriodicLogs(DateTime.Today.AddDays(-LogSettingsViewModel.DayCountToExport()), DateTime.Today.AddDays(1).AddSeconds(-1));
		}

		/// <inheritdoc />
		protected override void UpdateFirmware()
		{
			ObvaVex.IoC.Instance.Resolve<UploadFirmwareViewModel>().Appear();
		}

		/// <summary>
		/// With no profiles, the method returns null. With one profile, it is taken without a
		/// dialog; with several, the user picks one, and a cancelled pick (null) returns null. A
		/// password is asked for only when the chosen profile has one: the input is read-only when
		/// the password's DataKind matches String16, and masked otherwise.
		/// </summary>
		protected override Profile SelectProfile(out string password, CancellationToken? token = null)
		{
			password = null;

			var profileNames = Workspace.Profiles?.Select(p => p.Name).ToArray();
			if (profileNames == null || profileNames.Length == 0)
			{
				return null;
			}

			string selectedProfileName = profileNames[0];

			if (profileNames.Length > 1)
			{
				selectedProfileName = DialogService.SelectInput(
					new DialogInputSettings(ApplicaStrings.ChooseProfile, ApplicaStrings.Profile, profileNames, false, null, token))?.FirstOrDefault();
			}

			if (selectedProfileName == null)
			{
				return null;
			}

			var profile = this.Workspace.Profiles.FirstOrDefault(p => p.Name == selectedProfileName);

			if (profile?.Password != null)
			{
				bool isReadOnlyPassword = profile.Password != null && profile.Password.DataKind.MatchWith(DataKind.String16);
				password = DialogService.RequestInput(new DialogInputSettings(ApplicaStrings.InsertProfilePasswordRequest, ApplicaStrings.Profile,
					isReadOnlyPassword ? DialogInputType.ReadOnly : DialogInputType.Password, ApplicaStrings.NFCPasswordPlaceHolder, null, token));
			}

			return profile;
		}
		/// <summary>
		/// Always returns null, so no stored profile data is offered from here.
		/// </summary>
		protected override ProfileData RetrieveProfile(CancellationToken? token = null)
		{
			return null;
		}
		/// <summary>
		/// Alarms are initialized only for a real profile, not for null and not for the NoProfile
		/// sentinel.
		/// </summary>
		protected override void OnActiveProfileChanged(Profile profile)
		{
			base.OnActiveProfileChanged(profile);
			if (profile != null && profile != ObvaVex.Commissioning.ViewModels.WorkspaceManagerViewModel.NoProfile)
			{
				InitializeAlarms();
			}
		}

		/// <inheritdoc />
		protected override IEnumerable<Parameter> FilterVisibleParameters(IEnumerable<Parameter> parameters)
		{
			// Applies the base filter first, then keeps only the parameters that ShowParameter
			// accepts.
			return base.FilterVisibleParameters(parameters).Where(ShowParameter);
		}

		/// <inheritdoc />
		protected override void LoadUserSettings()
		{
		}

		/// <inheritdoc />
		protected override void SaveUserSettings()
		{
		}

		#region Methods to be overrided by derived class

		/// <inheritdoc />
		public override string[] GetLanguagesToDownload()
		{
			// Each language key is cut at its first '-', for example "en-US" to "en"; duplicates
			// are kept, so "en-US" and "en-GB" both yield "en".
			return LanguageService.ManagedLanguagesKeys.Select(lang => lang.Split('-').First()).ToArray();
		}

		/// <inheritdoc />
		public override string GetCategoryTargetToDownload()
		{
			return ApplicationConstants.ContentManagerApp;
		}

		/// <inheritdoc />
		public override string[] GetCategoriesToDownload()
		{
			return new string[]
			{
				WorkspacePackageProvider.CATEGORY_CLONING,
				WorkspacePackageProvider.CATEGORY_CONFIGURATIONS,
				WorkspacePackageProvider.CATEGORY_CWEB,
				WorkspacePackageProvider.CATEGORY_DOCS,
				WorkspacePackageProvider.CATEGORY_FIRMWARE,
				WorkspacePackageProvider.CATEGORY_I18N,
				WorkspacePackageProvider.CATEGORY_LOGO,
				WorkspacePackageProvider.CATEGORY_MULTISTATE,
				WorkspacePackageProvider.CATEGORY_PROFILES,
				WorkspacePackageProvider.CATEGORY_VARIABLES_MODEL,
				WorkspacePackageProvider.CATEGORY_DATA_PRESENTATION
			};

		}

		/// <inheritdoc />
		public override string GetDeviceIdiom()
		{
			// Any exception from resolving the idiom service or calling GetIdiom falls back to the
			// base idiom.
			try
			{
				return ObvaVex.IoC.Instance.Resolve<ObvaVex.Commissioning.Mobile.Services.Contracts.IIdiomService>().GetIdiom();
			}
			catch
			{
				return base.GetDeviceIdiom();
			}
		}

		/// <inheritdoc />
		public override string GetEnvironment()
		{
			RegistryService.TryGetValue("ContentEnvironment", out string contentEnvironment);
			return contentEnvironment;
		}

		/// <inheritdoc />
		public override string GetTenant()
		{
			RegistryService.TryGetValue("ContentTenant", out string contentTenant);
			return contentTenant;
		}

		/// <inheritdoc />
		public async override Task<string> GetToken()
		{
			// An empty or whitespace token is returned unchanged. An unreadable token gets the
			// default (minimum) expiry date from GetJwtExpirationDate, which is earlier than now
			// and so triggers a new login. If that login fails, WelsaliaLogin returns null and so
			// does this method.
			RegistryService.TryGetValue("ContentToken", out string contentToken);
			if (!String.IsNullOrWhiteSpace(contentToken))
			{
				var expitingDate = GetJwtExpirationDate(contentToken);
				if (expitingDate < DateTime.UtcNow)
				{
					RegistryService.TryGetValue("ContentTenant", out string tmpContentTenant);
					RegistryService.TryGetValue("ContentUser", out string tmpContentUser);
					RegistryService.TryGetValue("ContentPassword", out string tmpContentPassword);


					contentToken = await WelsaliaLogin(RegistryService, tmpContentTenant, tmpContentUser, tmpContentPassword);
				}
			}
			return contentToken;
		}

		/// <inheritdoc />
		public override bool CheckPackageValidity()
		{
			return true;
		}

		/// <inheritdoc />
		public override uint GetLastManagedTargetLogDate()
		{
			// The result is seconds since DateAndTime.MinValue, as a uint. The registry default of
			// 3 gives one month back, 2 gives seven days and 4 gives six months; any other value,
			// such as 1, keeps the one-day default set here.
			var lastLogDate = Convert.ToUInt32((DateTime.UtcNow.AddDays(-1) - DateAndTime.MinValue).TotalSeconds);

			RegistryService.TryGetValue("LogMgmtDownloadPeriod", out int logMgmtDownloadPeriod, 3);

			switch (logMgmtDownloadPeriod)
			{
				case 2:
					lastLogDate = Convert.ToUInt32((DateTime.UtcNow.AddDays(-7) - DateAndTime.MinValue).TotalSeconds); // 7 gg
					break;
				case 3:
					lastLogDate = Convert.ToUInt32((DateTime.UtcNow.AddMonths(-1) - DateAndTime.MinValue).TotalSeconds); // 1 month
					break;
				case 4:
					lastLogDate = Convert.ToUInt32((DateTime.UtcNow.AddMonths(-6) - DateAndTime.MinValue).TotalSeconds); // 6 month
					break;
			}

			return lastLogDate;
		}

		/// <inheritdoc />
		public override void StorePeriodicLogsOnLocalCache(CommissioningInfo commissioningInfo, DeviceLogs deviceLogs, ulong serialNumber)
		{
			// A serial number of 0 stores nothing. Otherwise the device UUID is the serial as 16
			// uppercase hex digits, for example 255 becomes "00000000000000FF".
			if (serialNumber == 0)
			{
				return;
			}

			try
			{
				var dbLogs = new List<LogItem>();
				string deviceUUID = serialNumber.ToString("X16");

				deviceLogs.Logs?.ForEach(log =>
				{
					log.Variables?.ForEach(variable =>
					{
						uint lastTimestamp = 0;
						long ticks = 0;

						// Samples that share a timestamp get increasing tick offsets so their
						// times stay distinct and ordered: timestamps 10, 10, 10, 11 give ticks 0,
						// 1, 2, 0. Because lastTimestamp starts at 0, a first sample stamped 0
						// gets tick 1.
						variable.Samples?.ForEach(sample =>
						{
							if (lastTimestamp != sample.TimeStamp)
							{
								ticks = 0;
								lastTimestamp = sample.TimeStamp;
							}
							else
							{
								ticks++;
							}

							// A variable with no matching parameter is stored as Unsigned8 with a
							// null unit; a value that fails to parse is stored as null rather than
							// dropped.
							var currentParameter = commissioningInfo.Parameters.FirstOrDefault(p => p.Name == variable.Name);
							string parseError = DataTypeConverter.TryParseValue(sample.Value?.ToString(), currentParameter?.DataKind ?? DataKind.Unsigned8, out ValueUnion value);

							dbLogs.Add(new LogItem(DateAndTime.MinValue.
								AddSeconds(sample.TimeStamp).AddTicks(ticks),
								string.IsNullOrWhiteSpace(parseError) ? value as ValueUnion? : null,
								currentParameter?.DataKind ?? DataKind.Unsigned8,
								UnitOfMeasure.Parse(currentParameter?.UoM),
								(ISAI_VarUoMT?)currentParameter?.ISAI_UoM)
							{
								LogType = (int)log.Kind,
								VarName = variable.Name,
								DeviceUUID = deviceUUID,
								LogId = log.ID.ToString(),
								LogName = log.Name
							});
						});
					});
				});

				// The directory is created before the save, and the save is awaited synchronously.
				// Any exception raised while building or saving is caught and ignored, so the
				// method always returns normally.
				Directory.CreateDirectory(CommissioningConstants.DatabasesDir);


				ObvaVex.IoC.Instance.Resolve<ILogsDbService>().SaveItemsAsync(dbLogs).GetAwaiter().GetResult();
			}
			catch (Exception ex)
			{

			}
		}

		/// <inheritdoc />
		public override void ClearOldCachedLogs()
		{
			try
			{
				// Runs through TaskUtils.DoAction. It deletes old database items and every file in
				// the databases directory whose name ends with ".xls" (case-sensitive), so ".XLS"
				// and ".xlsx" files stay.
				TaskUtils.DoAction(() =>
				{
					ObvaVex.IoC.Instance.Resolve<ILogsDbService>().DeleteOldItems();

					if (Directory.Exists(CommissioningConstants.DatabasesDir))
					{
						Directory.GetFiles(CommissioningConstants.DatabasesDir)
							.Where(f => f.EndsWith(".xls"))
							.ForEach(f => File.Delete(f));
					}
				}, nameof(ClearOldCachedLogs));
			}
			catch
			{

			}
		}

		/// <inheritdoc />
		public override string GetMissingContentMessage()
		{
			return $"{CommissioningStrings.MissingDataForTargetCommunication}{System.Environment.NewLine}"
				+ $"{CommissioningStrings.GoToDeviceManager}";
		}

		/// <inheritdoc />
		public override string GenerateDefaultConfigurationName()
		{
			// The OV machine code is used when OV_OemID is valid, then MachineCode, then the
			// package's meaningful name. A found code gets the workspace version appended with
			// dots turned to dashes, while the fallback Configuration text does not. For example,
			// "M1" with version "1.2" gives "M1_1-2"; if "M1_1-2.stconfiguration" already exists
			// and "M1_1-2_1.stconfiguration" does not, the result is "M1_1-2_1". The returned name
			// has no extension.
			var machineCode = TargetOemInfo.OV_OemID.IsValid() ? TargetOemInfo.OV_MachineCode : TargetOemInfo.MachineCode;

			if (String.IsNullOrWhiteSpace(machineCode))
			{
				machineCode = ProductManifest?.PackageMeaningufulName;
			}

			if (!String.IsNullOrWhiteSpace(machineCode))
			{
				machineCode = $"{machineCode}_{Workspace?.Info?.Version.Replace(".", "-")}";
			}
			else
			{
				machineCode = CommissioningStrings.Configuration;
			}

			int i = 0;
			string fileName = $"{machineCode}.stconfiguration";
			while 
				(
					File.Exists
					(
						PathUtils.Combine(PersonalPaths.ConfigurationsFolder, fileName)
					)
				)
			{
				i++;
				fileName = $"{machineCode}_{i}.stconfiguration";
			}

			if (i > 0)
			{
				machineCode += $"_{i}";
			}

			return machineCode;
		}

#endregion Methods to be overrided by derived class

#endregion Overrides

		#region Welsalia Methods
		/// <summary>
		/// Only decodes the token; the signature is not validated. A malformed token yields
		/// default(DateTime), and a token without an expiry claim yields DateTime.MinValue, so
		/// callers treat both as expired.
		/// </summary>
		public static DateTime GetJwtExpirationDate(string token)
		{
			try
			{
				return new JwtSecurityToken(token).ValidTo;
			}
			catch
			{

			}

			return default;
		}

		/// <summary>
		/// Only an OK response that carries a token leads to storing tenant, user, password and
		/// token (nothing is stored when registryService is null) and to returning the token. The
		/// token is returned even when the user lookup fails; a non-OK response, a missing token or
		/// any exception returns null.
		/// </summary>
		public static async Task<string> WelsaliaLogin(IRegistryService registryService, string tenant, string user, string password)
		{
			try
			{
				using var response = await WelsaliaAPI.PostWelsaliaToken(tenant, user, password);
				               
				if (response.StatusCode == HttpStatusCode.OK)
				{
					var content = await response.Content.ReadAsStringAsync();
					var tokenResponse = JsonConvert.DeserializeObject<TokenResponse>(content);
					if (tokenResponse?.Token != null)
					{
						registryService?.TrySetValue("ContentTenant", tenant);
						registryService?.TrySetValue("ContentUser", user);
						registryService?.TrySetValue("ContentPassword", password);
						registryService?.TrySetValue("ContentToken", tokenResponse.Token);

						using var getUserResponse = await WelsaliaAPI.GetUser(tokenResponse.Token, tenant, user);
						if (getUserResponse.StatusCode == HttpStatusCode.OK)
						{
							try
							{
								var userResponseContentStr = await getUserResponse.Content.ReadAsStringAsync();
								var userResponseContent = JsonConvert.DeserializeObject<UserResponse>(userResponseContentStr);

								// Looks for the "contentmanager" profiles entry
								// case-insensitively; any role containing "developer" sets
								// LoggedAsDeveloper. When the entry is missing, the lookup throws
								// and the empty catch leaves the flag unset.
								if (userResponseContent.Profiles.FirstOrDefault(p => p.Key.Equals("contentmanager", StringComparison.InvariantCultureIgnoreCase)).Value.Any(p => p.ToLower().Contains("developer")))
								{
									registryService?.TrySetValue("LoggedAsDeveloper", true);
								}
							}
							catch
							{
							}


							try
							{
								var userResponseContentStr = await getUserResponse.Content.ReadAsStringAsync();
								var userResponseContent = JsonConvert.DeserializeObject<UserResponse>(userResponseContentStr);

								// Requires the tenant to end with the fixed suffix and a role
								// containing both "fw" and "developer" after lowercasing; for
								// example, "FW-Developer" matches.
								if (tenant.ToLower().EndsWith("tenant.cloud.example") && userResponseContent.Profiles.FirstOrDefault(p => p.Key.Equals("contentmanager", StringComparison.InvariantCultureIgnoreCase)).Value.Any(p => p.ToLower().Contains("fw") && p.ToLower().Contains("developer")))
								{
									registryService?.TrySetValue("PriberoUserEnabled", true);
								}
							}
							catch
							{
							}
						}

						return tokenResponse.Token;
					}
				}
			}
			catch
			{

			}

			return null;
		}
		#endregion

		/// <summary>
		/// "tablet" selects the tablet folder; "mobile", the base idiom's result and any other
		/// value select the mobile folder.
		/// </summary>
		public override string GetCurrentUIFolderPath()
		{
		    switch (GetDeviceIdiom())
		    {
			case "mobile":
			    return Paths.UIMobileFolder;
			case "tablet":
			    return Paths.UITabletFolder;
			default:
			    return Paths.UIMobileFolder;
		    }
		}
	}
}
