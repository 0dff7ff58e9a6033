/*
 * Loads custom log filters from INI files shipped next to the app, turns a picked date and time
 * into a log query, and refreshes the log data and chart series. LoadCustomFilters reads each
 * section of the filter file into an IniDataFilter, naming it from a language-specific description
 * file when one matches the UI culture. DateSelected validates the pick and raises an event that
 * the constructor wires to QueryStoredLogs, which loads the stored logs up to that time.
 * RefreshAllData checks for and loads logs according to initRequired and forceDataRefresh, and
 * RefreshAllDataGraphic then rebuilds the series from them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.Services;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Communication;
using ObvaVex.Components.Services;
using ObvaVex.Targeting;
using ObvaVex.Targeting.BusinessModels;
using ObvaVex.Utils;
using Xamarin.Forms;
using System.Linq.Dynamic.Core;
using System.Globalization;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public partial class LogManagementViewModel : BaseMobileNavigableViewModel
	{
		#region private methods

		private void LoadCustomFilters()
		{
			string lang_filePath = null;
			string dataIniFilePath = Path.Combine(Path.GetDirectoryName(GetType().GetTypeInfo().Assembly.Location), "Resources", "AvailableFilters.Custom.ini");
			string langDescIniFilePath = Path.Combine(Path.GetDirectoryName(GetType().GetTypeInfo().Assembly.Location), "Resources", "Resources.LocalFilters");

			// Picks descr_xx.ini, where xx is the two-letter UI language, ignoring case; with no
			// match, lang_filePath stays null and File.Exists below returns false.
			Directory.GetFiles(langDescIniFilePath, "*.ini").ForEach(
			file =>
			{
				if (Path.GetFileName(file).Equals($"descr_{CultureInfo.DefaultThreadCurrentUICulture.TwoLetterISOLanguageName}.ini", StringComparison.InvariantCultureIgnoreCase))
				{
					lang_filePath = file;
				}
			});

			INIFile dataIniFile = File.Exists(dataIniFilePath) ? new INIFile(dataIniFilePath) : null;
			INIFile langDescIniFile = File.Exists(lang_filePath) ? new INIFile(lang_filePath) : null;
			// Fallback descriptions are read from the filter file itself.
			INIFile enDescIniFile = new INIFile(dataIniFilePath);

			if (dataIniFile is null || enDescIniFile is null) return;

			List<IniDataFilter> newFilters = new List<IniDataFilter>();

			foreach (string section in dataIniFile.TryGetSections())
			{
				// The keys type, iscustom and ishidden are matched ignoring case; missing or
				// unparsable values leave the enum default and false.
				Enum.TryParse(dataIniFile[section].FirstOrDefault(k => k.Item1.ToLower() == "type")?.Item2, true, out VisualizationType type);
				bool.TryParse(dataIniFile[section].FirstOrDefault(k => k.Item1.ToLower() == "iscustom")?.Item2, out bool isCustom);
				bool.TryParse(dataIniFile[section].FirstOrDefault(k => k.Item1.ToLower() == "ishidden")?.Item2, out bool isHidden);

				string filterName = section;
				// The display name is the section's description from the language file, else from
				// the filter file, else the section name, and a blank description is ignored. When
				// the language file has the key, the filter file is not consulted even if that
				// value is blank.
				if (langDescIniFile != null && langDescIniFile.Source.SelectMany(s => s.Value).Any(f => f.Item1 == section))
				{
					var descString = langDescIniFile.Source.SelectMany(s => s.Value).First(f => f.Item1 == section).Item2; ;
					if (!string.IsNullOrWhiteSpace(descString))
					{
						filterName = descString;
					}
				}
				else if (enDescIniFile.Source.SelectMany(s => s.Value).Any(f => f.Item1 == section))
				{
					var descString = enDescIniFile.Source.SelectMany(s => s.Value).First(f => f.Item1 == section).Item2;
					if (!string.IsNullOrWhiteSpace(descString))
					{
						filterName = descString;
					}
				}
				// Live sections get a log entry for the parameters, so the association list built
				// below contains it.
				if(type == VisualizationType.LIVE)
				{
					dataIniFile.Add(section, "log", CommissioningStrings.Parameters);
				}

				// Associations come from the entries named log or ending in .log.
				IniDataFilter newFilter = new IniDataFilter { VisualizationType = type, FilterKey = section, FilterName = filterName, IsCustom = isCustom, IsHidden = isHidden, DataAssociation = dataIniFile[section].Where(pair => pair.Item1.ToLower().EndsWith(".log") || pair.Item1.ToLower().Equals("log")).Select(a => new IniDataAssociation(a.Item1, a.Item2)).ToList() };

				string? GetDescription(string k)
				{
					string? desc = null;
					string? lang_desc = langDescIniFile?.Source.SelectMany(s => s.Value).FirstOrDefault(f => f.Item1 == k)?.Item2;
					if (lang_desc != null && !string.IsNullOrWhiteSpace(lang_desc))
					{
						desc = lang_desc;
					}
					else
					{
						string? en_desc = enDescIniFile.Source.SelectMany(s => s.Value).FirstOrDefault(f => f.Item1 == k)?.Item2;
						if (en_desc != null && !string.IsNullOrWhiteSpace(en_desc))
						{
							desc = en_desc;
						}
					}
					return desc;
				}

				// Add custom filter to list
				newFilters.Add(newFilter);
			}

			// The filter list is replaced as a whole.
			IniFilters = newFilters;
		}


		private string _selectedDataFilter;
		

		private string _selectedTimestamp;

		/// <summary>Gets or sets the date picked to query the logs.</summary>
		public DateTime SelectedTimestampLiveDate { get; set; } = DateTime.Now;

		/// <summary>Gets or sets the time of day picked to query the logs.</summary>
		public DateTime SelectedTimestampLiveTime { get; set; } = DateTime.Now;

		/// <summary>Raised with the picked date and time, in device seconds, to query the logs.</summary>
		public event EventHandler<ulong> QueryLogsBySelectedDateAndTimeRequestSent;

		public void DateSelected()
		{
			// Comparing midnight of the picked date with now rejects only dates after today.
			if (SelectedTimestampLiveDate.Date > DateTime.Now)
			{
				IoC.Instance.Resolve<IDialogService>().ShowMessage(new DialogMessageSettings(ApplicaStrings.LogInvalidDateSelectionMessage1, DialogMessageType.Error));
				return;
			}

			if (SelectedTimestampLiveDate.Date == DateTime.Now.Date && SelectedTimestampLiveTime.TimeOfDay > DateTime.Now.TimeOfDay)
			{
				IoC.Instance.Resolve<IDialogService>().ShowMessage(new DialogMessageSettings(ApplicaStrings.LogInvalidDateSelectionMessage2, DialogMessageType.Error));
				return;
			}
			//Prepare the date and time variables.
			DateTime selectedTime = (SelectedTimestampLiveDate.Date + SelectedTimestampLiveTime.TimeOfDay).ToUniversalTime();
			// The local pick is converted to UTC and split into the UTC day and the seconds into
			// that day. For 12:30:15 UTC that is 45015 seconds, which are added to the day's Unix
			// seconds after they pass through UInt40ToUInt64.
			DateTime selectedDate = selectedTime.Date;
			DateTimeOffset selectedDateOffSet = new DateTimeOffset(selectedDate, TimeSpan.Zero);
			uint totalTime = (uint)(selectedTime.Hour * 3600 + selectedTime.Minute * 60 + selectedTime.Second);
			ulong totalSeconds = DateAndTime.UInt40ToUInt64(Convert.ToUInt64(selectedDateOffSet.ToUnixTimeSeconds())) + totalTime;
			QueryLogsBySelectedDateAndTimeRequestSent?.Invoke(this, totalSeconds);
		}

		/// <summary>Creates the view model, whose date queries are answered from the logs stored for the device.</summary>
		public LogManagementViewModel()
		{
			// Every date query is answered from the stored logs.
			QueryLogsBySelectedDateAndTimeRequestSent += QueryStoredLogs;
		}

		/// <summary>Lists the events stored up to the queried time, the latest first; the next refresh lists them all again.</summary>
		private void QueryStoredLogs(object sender, ulong totalSeconds)
		{
			// Blocks until the stored logs up to one second past the picked time are read;
			// initRequired makes the next RefreshAllData reload the full set.
			LogsForCurrentDevice = MobileWorkspace.RetrieveStoredLogsForDeviceForPeriodAsync(MobileWorkspace.DeviceInfo?.SerialNumber, null, DateAndTime.MinValue.AddSeconds(totalSeconds + 1)).GetAwaiter().GetResult();
			initRequired = true;
			RefreshTimestamps();
		}

		#endregion

		private void RefreshAllData(LoadingOperation o)
		{
			bool downloadOnConnection;
			// A missing registry value reads as false.
			RegistryService.TryGetValue("LogMgmtDownloadOnConnection", out downloadOnConnection, false);

			// New logs are looked for when a refresh is forced, or when automatic download is off
			// and the workspace has not yet checked. Only the graph and event pages act on this,
			// and forceDataRefresh is cleared only there.
			if (forceDataRefresh || (!downloadOnConnection && !MobileWorkspace.LogsChecked))
			{
				// Check if new logs were produced since last retrieving
				if (IsPeriodicalSelected || IsEventSelected)
				{
					o.Message = ApplicaStrings.LogFeatureCheckingForNewLogs;
					if (MobileWorkspace.CheckForNewLogs(true))
					{
						// A forced refresh retrieves without asking; otherwise the user must
						// confirm.
						if (forceDataRefresh || IoC.Instance.Resolve<IDialogService>().ShowMessage(new DialogMessageSettings(ApplicaStrings.LogFeatureNewLogsFound, DialogMessageType.Info, DialogButton.YesNo)) == DialogResult.Yes)
						{
							o.Message = ApplicaStrings.LogFeatureRetrievingLogsFromDevice;
							MobileWorkspace.RetrieveLogsFromDevice(o, true);
							// Refresh UI data source
							initRequired = true;
						}
					}
					forceDataRefresh = false;
				}
			}

			if (initRequired)
			{

				if (IsPeriodicalSelected || IsEventSelected)
				{
					// Blocking read of all the stored logs for the device's serial number.
					LogsForCurrentDevice = MobileWorkspace.RetrieveStoredLogsForDeviceAsync(MobileWorkspace.DeviceInfo?.SerialNumber).GetAwaiter().GetResult();
					initRequired = false;
				}
			}

			// Load records into UI
			if (IsEventSelected)
			{
				RefreshTimestamps();
			}
		}

		private void RefreshAllDataGraphic(LoadingOperation o)
		{
			if (IsPeriodicalSelected)
			{
				try
				{
					// GetSeries runs first because GetAreaSeries uses its result to find the
					// bounding curves and to copy Max and Min. Exceptions here are swallowed, so a
					// failed build skips the change notification.
					LogSeriesList = GetSeries(LogSeriesList);
					LogAreaSeriesList = GetAreaSeries(LogAreaSeriesList, LogSeriesList);
					OnPropertyChanged(nameof(LogSeriesList));
				}
				catch (Exception) { }
			}

			if (IsLiveTrendSelected)
			{
				// Live series are rebuilt the same way but without a catch, and the live view is
				// then unpaused.
				LiveSeriesList = GetSeries(LiveSeriesList);
				LiveAreaSeriesList = GetAreaSeries(LiveAreaSeriesList, LiveSeriesList);
				OnPropertyChanged(nameof(LiveSeriesList));
				IsPaused = false;
			}
		}
	}
}
