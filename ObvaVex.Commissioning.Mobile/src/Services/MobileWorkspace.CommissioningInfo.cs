/*
 * Builds the commissioning description of a legacy device, meaning its parameters and memory
 * layouts, from an ISAI XML file or a 2CF file. Both loaders accept the file only if the device's
 * layout ID is found in it and the stored layout CRC matches, and they return null otherwise. The
 * ISAI loader also selects the unit conversion zone and fills LegacyAlarmsName. The file also
 * sends attachments by mail, pairs alarm-name parameters with alarm-code parameters, keeps a start
 * and end history of alarms, and filters parameters by SearchText.
 */
using Pribero.Compiler.DataModel;
using Pribero.Compiler.Helpers;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Extensions;
using ObvaVex.Commissioning.Mobile.Modbus;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.Services;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Communication;
using ObvaVex.Components.Services;
using ObvaVex.Targeting;
using ObvaVex.Targeting.Models.Outputs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reactive.Linq;
using File2CFHelper.HighLevel;
using File2CFHelper.HighLevel.CF;
using File = File2CFHelper.HighLevel.File2CF;

namespace ObvaVex.Commissioning.Mobile.Services
{
	public partial class MobileWorkspace : WorkspaceDesignerViewModel
	{
		#region Private Methods
		private CommissioningInfo LoadCommissioningInfoFromIsaiXml(string xmlFile, ApplicaOptionalSection applicaOptionalSection)
		{
			var tmpResult = ISAIHelper.Load(xmlFile);

			ISAIConversionService.Load(tmpResult);

			RegistryService.TryGetValue("ISAIUoM", out long tmpUoM);

			// A stored index outside the available zones falls back to the first zone. For
			// example, a value of 5 with three zones gives index 0.
			var index = tmpUoM >= 0 && tmpUoM < ISAIConversionService.AvailableZones.Count() ? (int)tmpUoM : 0;

			ISAIConversionService.ConversionZone = ISAIConversionService.AvailableZones.ElementAt(index);

			ISAI_ModbusSlaveLineFileItemT line = null;

			if (applicaOptionalSection != null)
			{
				// The first Modbus slave line whose id equals the layout ID written as a decimal
				// string is used.
				line = tmpResult.isai_line.Items?.FirstOrDefault(x => x.GetType() == typeof(ISAI_ModbusSlaveLineFileItemT) && ((ISAI_ModbusSlaveLineFileItemT)x).id == applicaOptionalSection.LayoutID.ToString()) as ISAI_ModbusSlaveLineFileItemT;

				if (line == null)
				{
					if (IsVerboseEnabled)
					{
						DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {CommissioningStrings.Error}:Layout Id not found on ISAI lines");
						DialogService.ShowMessage(new DialogMessageSettings("Layout Id not found on ISAI lines", CommissioningStrings.Error));
					}
					return null;
				}

				// The CRC bytes are joined as two-digit uppercase hex and compared ignoring case.
				// For example, bytes 0x0A and 0xFF give "0AFF", which matches "0aff".
				if (!string.Equals(line.crc, string.Join("", applicaOptionalSection.LayoutCRC.Select(b => $"{b:X2}")), StringComparison.InvariantCultureIgnoreCase))
				{
					if (IsVerboseEnabled)
					{
						DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {CommissioningStrings.Error}:{ApplicaStrings.MemoryLayoutMismatch}");
						DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.MemoryLayoutMismatch, DialogMessageType.Error));
					}
					return null;
				}

				var commissioningInfo = new CommissioningInfo
				{
					Info = new ApplicationInfo
					{
						Name = tmpResult.swName,
						Version = tmpResult.swVers,
						Guid = new Guid(tmpResult.pGUID),
					},
					Layouts = new CommissioningLayoutInfo[]
					{
						new CommissioningLayoutInfo
						{
							Type = CommissioningLayoutType.ParameterModbus,
							Name = "Parameters",
							Parameters = line?.dev?.FirstOrDefault()?.p?.Select(p => p.ToParameterLayoutInfo()).ToArray() ?? new ParameterLayoutInfo[0],
						}
					},
					Parameters = line?.dev?.FirstOrDefault()?.p?.Select(p => p.ToParameterInfo()).Union(tmpResult.isai_log.Items?.SelectMany(p => p.ToParameterInfo()) ?? new ParameterInfo[0]).ToArray() ?? new ParameterInfo[0],
				};

				// Duplicate names keep their first occurrence. For example, two entries named
				// "SetA" leave the first one.
				commissioningInfo.Layouts[0].Parameters = commissioningInfo.Layouts[0].Parameters.GroupBy(p => p.Name).Select(g => g.First()).ToArray();

				var tmpLayouts = commissioningInfo.Layouts.ToList();
				// Only log items whose isSmall is explicitly set to false become extra layouts.
				// They are appended after the parameter layout, so the parameter layout stays at
				// index 0.
				var logLayouts = tmpResult.isai_log.Items?.Where(item => item.isSmallSpecified && item.isSmall == IsaiBoolT.@false).Select(item => item.ToCommissioningLayoutInfo()) ?? new CommissioningLayoutInfo[0];

				tmpLayouts.AddRange(logLayouts);
				commissioningInfo.Layouts = tmpLayouts.ToArray();

				commissioningInfo.Parameters = commissioningInfo.Parameters.GroupBy(p => p.Name).Select(g => g.First()).ToArray();

				// Alarm IDs map to names. The map is null when the file has no alarm section, and
				// a repeated ID makes ToDictionary throw.
				LegacyAlarmsName = tmpResult.isai_alm?.Items?.Select(AlarmInfo.ToASwitchLayoutInfo).ToDictionary(item => item.ID, item => item.Name);

				return commissioningInfo;
			}
			else
			{
				// Without an optional section there is no layout or CRC check. Parameters come
				// from the main section, and a single untyped layout lists them by name.
				var commissioningInfo = new CommissioningInfo
				{
					Info = new ApplicationInfo
					{
						Name = tmpResult.swName,
						Version = tmpResult.swVers,
					},
					Parameters = tmpResult.isai_main.Items?.Select(item => item.ToParameterInfo()).ToArray() ?? new ParameterInfo[0],
				};

				commissioningInfo.Parameters = commissioningInfo.Parameters.GroupBy(p => p.Name).Select(g => g.First()).ToArray();

				commissioningInfo.Layouts = new CommissioningLayoutInfo[] { new CommissioningLayoutInfo { Name = "Parameters", Parameters = commissioningInfo.Parameters.Select(p => new ParameterLayoutInfo { Name = p.Name }).ToArray() } };

				return commissioningInfo;
			}
		}

		/// <summary>
		/// Both optional sections are dereferenced, so they must not be null. Unlike the ISAI
		/// loader, a failed layout check here also starts closing the workspace without awaiting
		/// it.
		/// </summary>
		private CommissioningInfo LoadCommissioningInfoFrom2CF(string file2cf, ApplicaOptionalSection applicaOptionalSection, PcoOptionalSection pcoOptionalSection)
		{
			var tmpResult = new File();
			tmpResult.Load(file2cf);

			if (!tmpResult.SVPorts.ContainsKey((int)applicaOptionalSection.LayoutID))
			{
				if (IsVerboseEnabled)
				{
					DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {CommissioningStrings.Error}:Layout Id not found on 2CF");
					DialogService.ShowMessage(new DialogMessageSettings("Layout Id not found on 2CF", CommissioningStrings.Error));
				}

				_ = Close(true);
				return null;
			}

			var port = tmpResult.SVPorts[(int)applicaOptionalSection.LayoutID];
			if (!string.Equals(port.Crc, string.Join("", applicaOptionalSection.LayoutCRC.Select(b => $"{b:X2}")), StringComparison.InvariantCultureIgnoreCase))
			{
				if (IsVerboseEnabled)
				{
					DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {CommissioningStrings.Error}:{ApplicaStrings.MemoryLayoutMismatch}");
					DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.MemoryLayoutMismatch, DialogMessageType.Error));
				}

				_ = Close(true);
				return null;
			}

			var commissioningInfo = new CommissioningInfo
			{
				Info = new ApplicationInfo
				{
					Name = tmpResult.Device.HWType,
					Version = tmpResult.Device.FWVer,
				},
				Layouts = new CommissioningLayoutInfo[]
				{
					new CommissioningLayoutInfo
					{
						// Variables of a type that GetLegacyInfo does not handle give null entries
						// in this array.
						Type = CommissioningLayoutType.ParameterModbus,
						Name = "Parameters",
						Parameters = port.Variables.Select(p => GetLegacyInfo(p.Value, pcoOptionalSection.ProtocolKind, pcoOptionalSection.SupervisorExtension)).ToArray() ?? new ParameterLayoutInfo[0],
					}
				},
				Parameters = port.Variables.Select(p => GetInfo(p.Value)).ToArray()
			};
			return commissioningInfo;
		}
		#endregion


		#region Public Methods

		public void SendAttachmentsViaMail(string subject, IEnumerable<string> attachments, string[] to = null, string[] cc = null, string[] bcc = null)
		{
			// Null or empty attachments do nothing. Null recipient lists become empty arrays, and
			// the draft has an empty body.
			if (attachments != null && attachments.Count() > 0)
			{
				IoC.Instance.Resolve<IMailSender>().ShowDraft(subject ?? string.Empty, string.Empty, false, to ?? new string[] { }, cc ?? new string[] { }, bcc ?? new string[] { }, attachments);
			}
		}

		private List<ParamNameCode> GetAlarmsParameterAssociationList()
		{
			// Each watched parameter marked as an alarm name is paired with the parameter named by
			// the Code of the first active alarm that has its name. ParamCode is null when no such
			// alarm or parameter exists.
			return Workspace.Parameters.Where(p => p.HasAttribute(ParameterAttributes.AlarmName) && p.Watch != null).Select(p => new ParamNameCode
			{
				ParamName = p,
				ParamCode = Workspace.Parameters.FirstOrDefault(param => param.Name == Workspace.AlarmsActive.FirstOrDefault(a => a.Name == p.Name)?.Code),
			}).ToList<ParamNameCode>();
		}

		private void FindIfExistingOnListAndUpdateIt(List<AlarmInfoModel> alarmList, AlarmStatus status, DateTime? timestamp, string code, string name, string description)
		{
			// An Active event always appends a new open entry, with IsActive false and no end
			// time.
			if (status == AlarmStatus.Active)
			{
				alarmList.Add(new AlarmInfoModel
				{
					AlarmCode = code,
					Description = description ?? string.Empty,
					AlarmName = name,
					IsActive = false,
					DateTimeStart = timestamp,
				});
				return;
			}

			// Any other status closes the newest open entry with the same code that did not start
			// after the timestamp, and a null timestamp matches any start. For example, with open
			// entries from 10:00 and 10:05, an event at 10:03 closes the 10:00 one. Entries with a
			// null start never match.
			var model = alarmList.Where(ai => ai.AlarmCode == code && !ai.IsActive && ai.DateTimeEnd == null && ai.DateTimeStart <= (timestamp ?? DateTime.MaxValue)).LastOrDefault();

			if (model != null)
			{
				if (string.IsNullOrEmpty(model.Description))
				{
					model.Description = description ?? string.Empty;
				}
				model.DateTimeEnd = timestamp;
			}
		}

		/// <summary>
		/// A parameter matches when SearchText appears, ignoring case, in its name, its description
		/// or any tag name. An empty SearchText matches every parameter.
		/// </summary>
		private bool ShowParameter(Parameter parameter)
		{
			if (parameter.Name.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
				return true;

			if (!string.IsNullOrWhiteSpace(parameter.Description) && parameter.Description.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
				return true;

			if (parameter.Tags.Any(tag => tag.Name.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0))
				return true;

			return false;
		}

		#endregion
	}
}
