/*
 * Builds spreadsheet exports of recorded device logs and converts controller variable definitions
 * into parameter and register-layout descriptions. ExportLog groups the log items by log name and
 * writes one workbook per log into the reports folder. Each workbook has one row per timestamp and
 * one column per variable. LoadExternalData declares local converters that share the parsed
 * section list and the unit-zone section read once at its start. Those converters resolve names,
 * types, units, limits, alarm flags and categories by matching variable ids across the sections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObvaVex.Commissioning.Mobile.Modbus;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Services;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Targeting;
using Pribero.Compiler.DataModel;
using ObvaVex.Commissioning.Mobile.Cpco;

namespace ObvaVex.Commissioning.Mobile.Services
{
    /// <summary>
	/// Mobile implementation of the <see cref="WorkspaceDesignerViewModel"/>.
	/// </summary>
	public partial class MobileWorkspace : WorkspaceDesignerViewModel
    {
		#region Device Log Export

		private void ExportLog()
        {
			string deviceName = PersonalPaths.ActiveDeviceName;
			string date = DateTime.Now.ToString();

			List<string> results = new List<string>();
			this.LogItems.GroupBy(l => l.LogName).ForEach(group =>
			{
				// The colons in the local date text are replaced with dots, so a time part such as
				// 14:05:09 becomes 14.05.09 in the file name.
				string fileName = $"{deviceName}_{TargetOemInfo.OV_MachineCode}_{Workspace.Info.Version}_{group.Key}_log_{date.Replace(":", ".").Replace("/", "-")}.xlsx";

				string filePath = Path.Combine(PersonalPaths.ReportsFolder, fileName);
				// This runs once per log group; CreateDirectory does nothing when the folder
				// already exists.
				Directory.CreateDirectory(PersonalPaths.ReportsFolder);

				// Readings sharing the same Date become one row, and rows are ordered oldest
				// first. Each row takes its display text from its first reading and lists its
				// readings sorted by variable name, so column order matches the header.
				var timestampValues = group.GroupBy(log => log.Date).OrderBy(timeStampGroup => timeStampGroup.Key).Select(timestampGroup =>
					new LogsForTimestamp
					{
						TimestampString = timestampGroup.FirstOrDefault()?.TimeStampString,
						AssociatedLogs = timestampGroup.OrderBy(log => log.VarName).ToList()
					}).ToList();

				// Column headers come only from the earliest row, keyed by variable name. A unit
				// symbol is appended in brackets, for example "Supply temp" with "°C" gives
				// "Supply temp [°C]". ToDictionary throws if that row holds the same variable name
				// twice.
				var Header = timestampValues.FirstOrDefault()?.AssociatedLogs?.Select(l => new { Name = l.VarName, Description = string.IsNullOrWhiteSpace(l.UomSymbol) ? l.Label : $"{l.Label} [{l.UomSymbol}]" }).ToDictionary(l => l.Name, l => l.Description);

				ExcelUtils.WriteTwoWayTable(filePath, timestampValues, Header);

				results.Add(filePath);
			});

		}

		#endregion

		#region Pribero Init

		public void LoadExternalData(ISAI_section_list tmpResult)
		{
			{
				// Any failure while reading the optional section leaves it null, and the
				// converters then use unit zone 0.
				ApplicaOptionalSection applicaOptionalSection = null;
				try
				{
					applicaOptionalSection = ApplicaOptionalSection.GetOptionalId(tmpResult?.cfield?.ISAIMain?.onto);
				}
				catch { }

				// Builds a parameter for a Modbus point by matching point.varId against the main
				// items, name entries, alarms and field variables. The type falls back to Bool
				// when no main item matches. The unit becomes the zone's converted unit when the
				// zone table maps it; otherwise the raw unit is kept.
				ParameterInfo convertMod(ISAI_ModbusSlavePointT point)
				{
					ISAI_MainFileItemT mainItem = tmpResult.isai_main?.Items?.FirstOrDefault(item => item.id == point.varId);

					ParameterInfo parameter = new ParameterInfo()
					{
						DataKind = (mainItem?.type ?? ISAI_VarTypeT.ISAI_VarType_Bool).GetVarType(),
						ReadOnly = point.w == ISAI_PointWriteT.ISAI_PointWrite_RO,
						Attributes = 512u,
						Name = tmpResult.isai_ext?.e?.FirstOrDefault(e => e.varId == point.varId)?.n,
						ISAI_UoM = ISAIConversionService.Zones.TryGetValue((ISAI_UoMZoneIndexT)(applicaOptionalSection == null ? 0 : applicaOptionalSection.UnityOfMeasurement), out var tmpConv) && tmpConv.TryGetValue(mainItem?.uom ?? ISAI_VarUoMT.ISAI_VarUoM_adim, out var ItemItemFinal) ? (long)ItemItemFinal.To : (long)(mainItem?.uom ?? ISAI_VarUoMT.ISAI_VarUoM_adim),
					};

					// The 16384 flag is added on top of the base 512 only when some alarm's actId
					// equals this point's variable id.
					if (tmpResult.isai_alm?.Items?.FirstOrDefault(a => a.actId == point.varId) != null)
						parameter.Attributes |= 16384u;

					CFieldVariable cfieldVar = tmpResult.cfield?.vars.v.FirstOrDefault(variable => variable.id == point.varId);
					if (cfieldVar != null)
					{
						List<string> categories = new List<string>();
						// Each category id is resolved to its name; an id with no match adds a
						// null entry, which string.Join writes as empty text.
						cfieldVar.cat?.ForEach(c => categories.Add(tmpResult.cfield?.cats?.cat?.FirstOrDefault(cat => cat.id == c.id)?.n));

						// Minimum precedence is a literal value, then the name of a referenced
						// variable, then a float read from the bytes GetIeeeBytes returns. Max
						// below follows the same order.
						if (!string.IsNullOrWhiteSpace(cfieldVar.minV))
							parameter.Min = cfieldVar.minV;
						else if (!string.IsNullOrWhiteSpace(cfieldVar.minId))
							parameter.Min = tmpResult.isai_ext?.e?.FirstOrDefault(e => e.varId == cfieldVar.minId)?.n;
						else if (!string.IsNullOrWhiteSpace(cfieldVar.minVIEEE))
							parameter.Min = BitConverter.ToSingle(GetIeeeBytes(cfieldVar.minVIEEE), 0).ToString();

						if (!string.IsNullOrWhiteSpace(cfieldVar.maxV))
							parameter.Max = cfieldVar.maxV;
						else if (!string.IsNullOrWhiteSpace(cfieldVar.maxId))
							parameter.Max = tmpResult.isai_ext?.e?.FirstOrDefault(e => e.varId == cfieldVar.maxId)?.n;
						else if (!string.IsNullOrWhiteSpace(cfieldVar.maxVIEEE))
							parameter.Max = BitConverter.ToSingle(GetIeeeBytes(cfieldVar.maxVIEEE), 0).ToString();

						// The interpolation yields a plain comma, so two categories A and B give
						// "A,B".
						parameter.TagsString = string.Join($"{','}", categories);
					}

					return parameter;
				}

				ParameterLayoutInfo convertModLayout(ISAI_ModbusSlavePointT point, int devEndianness)
				{
					ISAI_VarTypeT? varType = tmpResult.isai_main?.Items?.FirstOrDefault(item => item.id == point.varId)?.type;

					ParameterLayoutInfo layout = new ParameterLayoutInfo();
					// An explicit point endianness wins. Otherwise coils, discrete inputs and
					// single registers use 0, and the doubleword and float types inherit
					// devEndianness.
					layout.Endianness = (Endianness)(point.endSpecified ? (int)point.end : point.type == ISAI_PointModbusTypeT.ISAI_Point_Coil || point.type == ISAI_PointModbusTypeT.ISAI_Point_DigitalInput || point.type == ISAI_PointModbusTypeT.ISAI_Point_HoldingRegister || point.type == ISAI_PointModbusTypeT.ISAI_Point_InputRegister ? 0 : devEndianness);

					switch (point.type)
					{
						case ISAI_PointModbusTypeT.ISAI_Point_Coil:
							layout.Kind = DataItemKind.Coil;
							break;
						case ISAI_PointModbusTypeT.ISAI_Point_DigitalInput:
							layout.Kind = DataItemKind.DiscreteInput;
							break;
						case ISAI_PointModbusTypeT.ISAI_Point_HoldingRegister:
							layout.Kind = DataItemKind.HoldingRegister;
							// Only single holding or input registers carrying Word or Volt
							// variables get a 0.1 scale; a raw 235 then reads 23.5.
							if (varType == ISAI_VarTypeT.ISAI_VarType_Word || varType == ISAI_VarTypeT.ISAI_VarType_Volt)
								layout.Factor = 0.1f;
							break;
						case ISAI_PointModbusTypeT.ISAI_Point_InputRegister:
							layout.Kind = DataItemKind.InputRegister;
							if (varType == ISAI_VarTypeT.ISAI_VarType_Word || varType == ISAI_VarTypeT.ISAI_VarType_Volt)
								layout.Factor = 0.1f;
							break;
						// Doubleword and float points span two registers through Dimension 2 and
						// keep the default factor.
						case ISAI_PointModbusTypeT.ISAI_Point_HoldingDoublewordB:
							layout.Kind = DataItemKind.HoldingRegister;
							layout.Dimension = 2;
							break;
						case ISAI_PointModbusTypeT.ISAI_Point_InputDoublewordB:
							layout.Kind = DataItemKind.InputRegister;
							layout.Dimension = 2;
							break;
						case ISAI_PointModbusTypeT.ISAI_Point_HoldingFloat:
							layout.Kind = DataItemKind.HoldingRegister;
							layout.Dimension = 2;
							break;
						case ISAI_PointModbusTypeT.ISAI_Point_InputFloat:
							layout.Kind = DataItemKind.InputRegister;
							layout.Dimension = 2;
							break;
					}

					// addr must be an unsigned decimal number; uint.Parse throws on anything else.
					layout.Offset = uint.Parse(point.addr);
					layout.Name = tmpResult.isai_ext?.e?.FirstOrDefault(e => e.varId == point.varId)?.n;
					return layout;
				}

				// Maps a data-log variable to its offset, bit and name; offset or bit text that
				// does not parse becomes 0.
				ParameterLayoutInfo convertDLogLayout(ISAI_LogVarT var) => new ParameterLayoutInfo()
				{
					Offset = uint.TryParse(var.o, out uint OffsetResult) ? OffsetResult : 0x00,
					Bit = uint.TryParse(var.b, out uint BitResult) ? BitResult : 0x00,
					Name = tmpResult.isai_ext?.e?.FirstOrDefault(e => e.varId == var.varId)?.n,
				};

				// Gives a data-log variable the same type, name and unit resolution as convertMod,
				// without access, attributes, limits or categories.
				ParameterInfo convertDLog(ISAI_LogVarT var) => new ParameterInfo()
				{
					DataKind = (tmpResult.isai_main?.Items?.FirstOrDefault(item => item.id == var.varId)?.type ?? ISAI_VarTypeT.ISAI_VarType_Bool).GetVarType(),
					Name = tmpResult.isai_ext?.e?.FirstOrDefault(e => e.varId == var.varId)?.n,
					ISAI_UoM = ISAIConversionService.Zones.TryGetValue((ISAI_UoMZoneIndexT)(applicaOptionalSection == null ? 0 : applicaOptionalSection.UnityOfMeasurement), out var tmpConv) ? (tmpConv.TryGetValue(tmpResult.isai_main?.Items?.FirstOrDefault(item => item.id == var.varId)?.uom ?? ISAI_VarUoMT.ISAI_VarUoM_adim, out var ItemItemFinal) ? (long)ItemItemFinal.To : (long)(tmpResult.isai_main?.Items?.FirstOrDefault(item => item.id == var.varId)?.uom ?? ISAI_VarUoMT.ISAI_VarUoM_adim)) : (long)(tmpResult.isai_main?.Items?.FirstOrDefault(item => item.id == var.varId)?.uom ?? ISAI_VarUoMT.ISAI_VarUoM_adim),
				};
			}
		}
		#endregion
	}
}
