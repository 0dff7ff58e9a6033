using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Pribero.Compiler.DataModel;
using ObvaVex.Commissioning.Mobile.Cpco;
using ObvaVex.Commissioning.Mobile.Modbus;
using ObvaVex.Commissioning.Services;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Targeting;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.Services
{
	/// <summary>
	/// Mobile Workspace
	/// </summary>
	public partial class MobileWorkspace : WorkspaceDesignerViewModel
	{
		/// <summary>
		/// ISAI file of the device: the XML file of the memory layout folder.
		/// </summary>
		private string _isaiFileName => System.IO.Directory.GetFiles(Paths.MemoryLayoutFolder, "*", System.IO.SearchOption.TopDirectoryOnly).FirstOrDefault(f => f.ToLower().EndsWith(".xml"));

		/// <summary>
		/// Loads workspace model from ISAI file.
		/// </summary>
		private async Task LoadWorkspaceModelFromIsaiAsync()
		{
			var tmpResult = ISAI_section_list.parseFile(_isaiFileName);

			ApplicaOptionalSection applicaOptionalSection = null;
			if (tmpResult.isai_opt != null)
			{
				byte[] data = Convert.FromBase64String(tmpResult.isai_opt);
				applicaOptionalSection = new ApplicaOptionalSection(data);
			}

			var mainFileItems = tmpResult.isai_mf?.Items;
			if (mainFileItems is null)
				return;

			ParameterInfo GetParameterInfo(ISAI_MainFileItemT item)
			{
				var parameter = new ParameterInfo
				{
					DataKind = item.type.GetVarType(),
					Name = tmpResult.isai_ext?.e?.FirstOrDefault(e => e.varId == item.id)?.n,
					ISAI_UoM = (long)(ISAIConversionService.Zones.TryGetValue((ISAI_UoMZoneIndexT?)(applicaOptionalSection?.UnityOfMeasurement ?? 0), out var zone) 
						? zone.TryGetValue(item?.uom ?? ISAI_VarUoMT.ISAI_VarUoMT_1, out var uom) ?
							uom.To :
							item?.uom
						: item?.uom),
					ReadOnly = item.w == IsaiBoolT.Item1,
					Attributes = 512, // Var = 9
				};

				if (tmpResult.isai_alm?.Items?.FirstOrDefault(a => a.actId == item.id) != null)
					parameter.Attributes |= 16384;

				var cfieldVar = tmpResult.cfield?.vars.v.FirstOrDefault(variable => variable.id == item.id);
				if (cfieldVar is null)
					return parameter;

				List<string> categories = new List<string>();

				// Get categories
				cfieldVar.cat?.ForEach(c => categories.Add(tmpResult.cfield?.cats?.cat?.FirstOrDefault(cat => cat.id == c.id)?.n));

				if (!string.IsNullOrWhiteSpace(cfieldVar.minV))
					parameter.Min = cfieldVar.minV;
				else if (!string.IsNullOrWhiteSpace(cfieldVar.minId))
					parameter.Min = tmpResult.isai_ext?.e?.FirstOrDefault(e => e.varId == cfieldVar.minId)?.n;
				else if (!string.IsNullOrWhiteSpace(cfieldVar.minVIEEE))
					parameter.Min = BitConverter.ToSingle(ConvertFromHex(cfieldVar.minVIEEE), 0).ToString();

				if (!string.IsNullOrWhiteSpace(cfieldVar.maxV))
					parameter.Max = cfieldVar.maxV;
				else if (!string.IsNullOrWhiteSpace(cfieldVar.maxId))
					parameter.Max = tmpResult.isai_ext?.e?.FirstOrDefault(e => e.varId == cfieldVar.maxId)?.n;
				else if (!string.IsNullOrWhiteSpace(cfieldVar.maxVIEEE))
					parameter.Max = BitConverter.ToSingle(ConvertFromHex(cfieldVar.maxVIEEE), 0).ToString();

				parameter.TagsString = string.Join($"{','}", categories);
				return parameter;
			}

			string GetName(string varId) => tmpResult.isai_ext?.e?.FirstOrDefault(e => e.varId == varId)?.n;

			// A Modbus point or a log variable is the variable of the main file it refers to
			ParameterInfo GetParameterItem(ISAI_ModbusSlavePointT point)
			{
				var parameter = GetParameterInfo(mainFileItems.First(item => item.id == point.varId));
				parameter.ReadOnly = point.w == ISAI_PointWriteT.ISAI_PointWrite_RO;
				return parameter;
			}

			ParameterInfo GetLogVarItem(ISAI_LogVarT variable) => GetParameterInfo(mainFileItems.First(item => item.id == variable.varId));

			ParameterLayoutInfo GetLogVarLayoutItem(ISAI_LogVarT variable) => new ParameterLayoutInfo
			{
				Offset = uint.TryParse(variable.o, out uint offset) ? offset : 0,
				Bit = uint.TryParse(variable.b, out uint bit) ? bit : 0,
				Name = GetName(variable.varId),
			};

			ParameterLayoutInfo GetParameterLayoutItem(ISAI_ModbusSlavePointT point, int devEndianness)
			{
				var varType = mainFileItems.FirstOrDefault(item => item.id == point.varId)?.type;
				bool tenths = varType == ISAI_VarTypeT.ISAI_VarType_Word || varType == ISAI_VarTypeT.ISAI_VarType_Volt;
				var layout = new ParameterLayoutInfo { Offset = uint.Parse(point.addr), Name = GetName(point.varId) };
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
						layout.Factor = tenths ? 0.1f : layout.Factor;
						break;
					case ISAI_PointModbusTypeT.ISAI_Point_InputRegister:
						layout.Kind = DataItemKind.InputRegister;
						layout.Factor = tenths ? 0.1f : layout.Factor;
						break;
					case ISAI_PointModbusTypeT.ISAI_Point_HoldingDoublewordB:
					case ISAI_PointModbusTypeT.ISAI_Point_HoldingFloat:
						layout.Kind = DataItemKind.HoldingRegister;
						layout.Dimension = 2;
						break;
					case ISAI_PointModbusTypeT.ISAI_Point_InputDoublewordB:
					case ISAI_PointModbusTypeT.ISAI_Point_InputFloat:
						layout.Kind = DataItemKind.InputRegister;
						layout.Dimension = 2;
						break;
				}

				// Single bits and registers have no byte order of their own
				bool single = layout.Dimension == 1 && layout.Kind != 0;
				layout.Endianness = (Endianness)(point.endSpecified ? (int)point.end : single ? 0 : devEndianness);
				return layout;
			}

			var line = tmpResult.isai_mbs?.lines?.H.FirstOrDefault(item => item.id == applicaOptionalSection?.LayoutID.ToString()) as ISAI_ModbusSlaveLineFileItemT;

			var parameters = mainFileItems
				.Select(item => GetParameterInfo(item))
				.Concat(line?.dpts.H.Select(p => GetParameterItem(p)) ?? Enumerable.Empty<ParameterInfo>())
				.Concat(tmpResult.isai_log?.Items?.SelectMany(item => item.logVars.v.Select(v => GetLogVarItem(v))) ?? Enumerable.Empty<ParameterInfo>())
				.ToArray();

			var logs = tmpResult.isai_log?.Items?.Select(item => new CommissioningLayoutInfo
			{
				Type = CommissioningLayoutType.Record,
				Parameters = item.logVars.v.Select(v => GetLogVarLayoutItem(v)).ToArray(),
				Id = int.TryParse(item.id, out var logId) ? logId : 0,
				Name = item.name
			});

			var layouts = new List<CommissioningLayoutInfo>();
			if (line != null)
				layouts.Add(new CommissioningLayoutInfo
				{
					Parameters = line.dpts.H.Select(p => GetParameterLayoutItem(p, (int)line.dev.First().end)).ToArray()
				});
			if (logs != null)
				layouts.AddRange(logs);
			
			var alarms = tmpResult.isai_alm?.Items?.Select(item => 
			(
				item.id,
				Name: tmpResult.isai_ext?.e?.FirstOrDefault(i => i.varId == item.actId)?.n
			)) ?? Enumerable.Empty<(string id, string Name)>();

			CommissioningLayout layout = new CommissioningLayout
			{
				Devices = new CommissioningDeviceInfo[] { new CommissioningDeviceInfo() { Parameters = parameters } },
				Layout = layouts
			};

			ObvaVex.Commissioning.Services.DiagnosticUnitsConverter duConverter = new ObvaVex.Commissioning.Services.DiagnosticUnitsConverter(layout, null, alarms.Select(item => item.id), alarms.Select(item => item.Name));
			try
			{
				await LoadDesignerAsync(layout, duConverter).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
#if DEBUG
				Console.WriteLine("Load designer error: " + ex, " Stack trace: " + ex.StackTrace);
#endif
				throw;
			}
		}
	}
}
