/*
 * Builds the chart series for the live and periodical graphs from the selected data filter's
 * variable associations. It reuses the passed-in list and rebuilds it only when the number of
 * series changes or hasChanges is set. Each series gets a name, a label, data points from
 * GenerateSerie, a colour, a unit and a curve type; on the periodical page, area series are
 * extended to a reference series' last date. Series without points are dropped, and each remaining
 * series gets a Y range. Boolean series are stacked into separate bands, and the other series
 * leave room below for those bands. RefreshLive calls this once per second with LiveSeriesList.
 */
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Targeting;
using Pribero.Compiler.DataModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    /// <summary>
    /// Implements the management of available logs.
    /// </summary>
    public partial class LogManagementViewModel: BaseMobileNavigableViewModel
    {
        /// <summary>
        /// Gets the graphic series based on the provided <paramref name="source"/>.
        /// </summary>
        /// <param name="source">Contains a list of <see cref="SerieViewModel"/></param>
        /// <returns>Returns the output list of <see cref="SerieViewModel"/>.</returns>
        private List<SerieViewModel> GetSeries(List<SerieViewModel> source)
        {
            // Get serie models.
            List<SerieViewModel> result = source ?? new List<SerieViewModel>();

            // Define a list of variables, its labels and its colors.
            Dictionary<string, string> vars = SelectedDataFilter?.DataAssociation?.SelectMany(y => y.Vars).ToDictionary(item => item.Key, item => item.Value);
            // Custom filters use only the variable map, so labels, colours, limits and areas fall
            // back to defaults. Keys take the form "Log.Var" and are merged across all
            // associations, so a key repeated in two associations makes ToDictionary throw.
            Dictionary<string, string> labels = SelectedDataFilter?.IsCustom == true ? null : SelectedDataFilter?.DataAssociation?.SelectMany(y => y.Labels).ToDictionary(item => item.Key, item => item.Value);
            Dictionary<string, string> colors = SelectedDataFilter?.IsCustom == true ? null : SelectedDataFilter?.DataAssociation?.SelectMany(y => y.Colors).ToDictionary(item => item.Key, item => item.Value);
            Dictionary<string, string> maxs = SelectedDataFilter?.IsCustom == true ? null : SelectedDataFilter?.DataAssociation?.SelectMany(y => y.Maxs).ToDictionary(item => item.Key, item => item.Value);
            Dictionary<string, string> mins = SelectedDataFilter?.IsCustom == true ? null : SelectedDataFilter?.DataAssociation?.SelectMany(y => y.Mins).ToDictionary(item => item.Key, item => item.Value);
            Dictionary<string, string> area_refs = SelectedDataFilter?.IsCustom == true ? null : SelectedDataFilter?.DataAssociation?.SelectMany(y => y.AreasRefs).ToDictionary(item => item.Key, item => item.Value);
            Dictionary<string, string> area_maxs = SelectedDataFilter?.IsCustom == true ? null : SelectedDataFilter?.DataAssociation?.SelectMany(y => y.AreasMaxs).ToDictionary(item => item.Key, item => item.Value);
            Dictionary<string, string> area_mins = SelectedDataFilter?.IsCustom == true ? null : SelectedDataFilter?.DataAssociation?.SelectMany(y => y.AreasMins).ToDictionary(item => item.Key, item => item.Value);

            // The number of series is capped at seven: for example, nine variables give seven
            // series, and only the first seven entries of vars are used.
            int count = Math.Min(vars?.Count() ?? 0, 7);
            if (vars == null || vars.Count == 0)
            {
                // With no variables, one placeholder series with an empty key is still produced so
                // the chart keeps a single entry.
                vars = new Dictionary<string, string>() { { string.Empty, string.Empty } };
                colors = new Dictionary<string, string>() { { string.Empty, "#00000000" } };
                count = 1;
            }

            // Update size.
            if (count != result.Count || hasChanges)
            {
                // The flag is cleared here so a filter change forces only one rebuild of the
                // series objects.
                hasChanges = false;

                result.Clear();
                for (int i = 0; i < count; ++i)
                    result.Add(new SerieViewModel());
            }

            // Create area references for areas.
            List<(int, string)> areaRefs = new List<(int, string)>();

            // Set the name for each serie.
            for (int i = 0; i < result.Count; ++i)
            {
                // Get the current parameter.
                var param = MobileWorkspace?.Workspace?.Parameters?.FirstOrDefault(p => p?.Name?.Equals(vars?.ElementAt(i).Value) == true);

                // Set the name.
                result[i].Name = vars?.ElementAt(i).Value;

                // Parse the label.
                result[i].Label = labels?.ContainsKey(vars?.ElementAt(i).Key) == true ? labels[vars?.ElementAt(i).Key] : result[i].Name;

                // Set the source.
                result[i].Source = GenerateSerie(result[i].Name, vars?.ElementAt(i).Key.Replace("." + vars?.ElementAt(i).Value, string.Empty));

                // Set the color.
                result[i].Color = colors?.ContainsKey(vars?.ElementAt(i).Key) == true ? colors[vars?.ElementAt(i).Key] : DefaultColors[i];

                // Set the UoM.
                result[i].Uom = param?.ConvertedUoMSymbol;

                // Set the type of curve.
                result[i].Curve = param?.ReadOnly == false || (param != null && param.DataKind.MatchWith(DataKind.Number | DataKind.Bool | DataKind.Enum | DataKind.SaticEnum)) ? "StepAfter" : "Linear";

                // Get the area references.
                if (IsPeriodicalSelected)
                {
                    // Area max and min maps have area names as keys and series names as values.
                    // The key of the entry naming this series is the area, and a max entry wins
                    // over a min entry.
                    int index = area_maxs?.IndexOf(m => m.Value == result[i].Name) ?? -1;
                    int index2 = area_mins?.IndexOf(m => m.Value == result[i].Name) ?? -1;
                    string area = index >= 0 ? area_maxs.ElementAt(index).Key : index2 >= 0 ? area_mins.ElementAt(index2).Key : null;
                    if (!string.IsNullOrWhiteSpace(area))
                        areaRefs.Add((i, area));
                }
            }

            // Parse area references.
            foreach (var index in areaRefs)
            {
                // The area's reference series is the one whose name equals the area_refs value for
                // that area.
                var ap = result.FirstOrDefault(r => r.Name == area_refs[index.Item2])?.Source;
                // When both series have points, the area series gets one extra point that repeats
                // its last value at the reference series' last date, so both end together.
                if ((ap?.Count ?? 0) == 0 || (result[index.Item1].Source?.Count ?? 0) == 0)
                    continue;

                // Add max and min values for area proccessing.
                result[index.Item1].Source.Add(new LogItem(ap.Last().Date, result[index.Item1].Source.Last().Value, result[index.Item1].Source.Last().DataKind, result[index.Item1].Source.Last().UoM, result[index.Item1].Source.Last().ISAI_UoM)
                    );
            }

            // Get only logs saved.
            List<string> keys = vars.Keys.Where((key, k) => k < result.Count && (result[k].Source?.Count ?? 0) > 0).ToList();
            // The keys just above were taken in the same order from series that have points, so
            // after this filter keys[i] still belongs to result[i].
            result = result.Where(item => (item.Source?.Count ?? 0) > 0).ToList();

            // Get the number of logs with boolean values.
            int countBoolean = result.Count(item => item.Source?.Any(data => data?.IsBoolean == true) == true);
            // Counts the boolean series placed so far; each one moves the next band down.
            int i3 = 0;
            for (int i = 0; i < result.Count; ++i)
            {
                if (result[i].Source?.Any(data => data?.IsBoolean == true) == true)
                {
                    // Each boolean axis spans 20 × 1.1 = 22 and is shifted by one band per earlier
                    // boolean series. The first gets the range -0.05 to 21.95 and the second -1.15
                    // to 20.85, so their 0..1 traces sit in separate bands at the bottom.
                    double max = 1.05;
                    double min = -0.05;
                    double diff = max - min;
                    result[i].Max = max + diff * 20 - diff * (i3 + 1);
                    result[i].Min = min - diff * i3;
                    i3++;
                }
                else
                {
                    var param = MobileWorkspace?.Workspace?.Parameters?.FirstOrDefault(p => p?.Name?.Equals(result[i].Name) == true);
                    double? value1;
                    // An empty result from TryParseValue is treated as a successful parse of the
                    // configured maximum. The value is converted with the parameter's kind and
                    // unit, or as Number when no parameter matches. Without a usable limit, the
                    // data maximum plus 1 is used.
                    if ((maxs?.Count ?? 0) > i && string.IsNullOrWhiteSpace(DataTypeConverter.TryParseValue(maxs.TryGetValue(keys[i], out string svalue1) ? svalue1 : null, param?.DataKind ?? DataKind.Number, out ValueUnion uvalue1)))
                    {
                        value1 = BaseDataPresentationItem.GetConvertedDoubleValue(uvalue1, param?.DataKind ?? DataKind.Number, UnitOfMeasure.Parse(param?.UoMSymbol), (ISAI_VarUoMT?)param?.ISAI_UoM);
                    }
                    else
                        value1 = (result[i].Source?.Max(item => item.ConvertedDoubleValue)) + 1;
                    double? value2;
                    // The minimum follows the same rule, falling back to the data minimum minus 1.
                    if ((mins?.Count ?? 0) > i && string.IsNullOrWhiteSpace(DataTypeConverter.TryParseValue(mins.TryGetValue(keys[i], out string svalue2) ? svalue2 : null, param?.DataKind ?? DataKind.Number, out ValueUnion uvalue2)))
                    {
                        value2 = BaseDataPresentationItem.GetConvertedDoubleValue(uvalue2, param?.DataKind ?? DataKind.Number, UnitOfMeasure.Parse(param?.UoMSymbol), (ISAI_VarUoMT?)param?.ISAI_UoM);
                    }
                    else
                        value2 = (result[i].Source?.Min(item => item.ConvertedDoubleValue)) - 1;
                    // If either bound is null, the range and the minimum below are null too.
                    double? diff = value1 - value2;
                    double factor = 0.05;
                    double? pdiff = diff * factor;
                    double tsf = countBoolean;
                    // The minimum is lowered by 5% of the range for each boolean series, leaving
                    // room for their bands. For example, with max 11, min 1 and two boolean
                    // series: 1 − 0.5 × 2 = 0.
                    double? min = value2 - pdiff * tsf;
                    result[i].Max = value1;
                    result[i].Min = min;
                }
            }

            return result;
        }
    }
}
