/*
 * Builds the shaded band series drawn between an upper and a lower curve for the graph and live
 * pages. GetAreaSeries reads the band definitions (reference, color, upper and lower series names)
 * from the selected filter's associations. It finds the bounding curves among the normal series
 * already built, or falls back to GenerateSerie. It then merges their points by date into one list
 * of (date, upper, lower) triples per band. The list passed in is reused and refilled in place
 * unless the band count changed or hasChanges is set.
 */
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using System.Collections.Generic;
using System;
using System.Linq;
using Xamarin.Forms;
using ObvaVex.Commissioning.Mobile.Services;
using Newtonsoft.Json;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using System.Linq.Dynamic.Core;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public partial class LogManagementViewModel : BaseMobileNavigableViewModel
    {
        /// <summary>
        /// Method to Get Area Source
        /// </summary>
        private List<SerieViewModel> GetAreaSeries(List<SerieViewModel> areaSource, List<SerieViewModel> normalSource)
        {
            List<SerieViewModel> result = areaSource ?? new List<SerieViewModel>();
            // Merges the band references of every association into one dictionary; ToDictionary
            // throws if two associations share a key.
            var refs = SelectedDataFilter?.DataAssociation?.SelectMany(y => y.AreasRefs)?.ToDictionary(item => item.Key, item => item.Value);
            // Colors, maxs and mins stay null for a custom filter, and also when no filter is
            // selected, because IsCustom ?? true is then true; each band then falls back to
            // DefaultColors and to empty-named bounding series.
            var colors = SelectedDataFilter?.IsCustom ?? true ? null : SelectedDataFilter?.DataAssociation?.SelectMany(y => y.AreasColors)?.ToDictionary(item => item.Key, item => item.Value);
            var maxs = SelectedDataFilter?.IsCustom ?? true ? null : SelectedDataFilter?.DataAssociation?.SelectMany(y => y.AreasMaxs)?.ToDictionary(item => item.Key, item => item.Value);
            var mins = SelectedDataFilter?.IsCustom ?? true ? null : SelectedDataFilter?.DataAssociation?.SelectMany(y => y.AreasMins)?.ToDictionary(item => item.Key, item => item.Value);
            // With no band defined, one placeholder band with an empty key and name is used, so
            // result keeps exactly one entry.
            if(refs == null || refs.Count == 0)
            {
                //Default
                refs = new Dictionary<string, string>() { { string.Empty, string.Empty } };
                colors = new Dictionary<string, string>() { { string.Empty, "#00000000" } };
            }

            // At most seven bands are built, which keeps DefaultColors[i] below in range.
            int keyMin = Math.Min(refs?.Count() ?? 0, 7);
            // The list is rebuilt only when the band count differs or hasChanges was raised;
            // otherwise the existing SerieViewModel objects are updated in place.
            if (keyMin != result.Count || hasChanges)
            {
                hasChanges = false;
                result.Clear();
                for (int i = 0; i < keyMin; i++)
                {
                    result.Add(new SerieViewModel());
                }
            }
            for (int i = 0; i < result.Count; i++)
            {
                // This is the series that carries the band's own name; its Max and Min are copied
                // at the end.
                SerieViewModel area = (normalSource?.FirstOrDefault(p => p?.Name != null && p.Name.Equals(refs?.ElementAt(i).Value)));
                result[i].Name = refs?.ElementAt(i).Value;
                result[i].Label = result[i].Name;
                // The upper curve is the normal series named by the maxs entry for this band key;
                // without such an entry the name compared is the empty string, and the lower curve
                // below works the same way with mins.
                List<BaseDataPresentationItem> source0Areas = normalSource?.FirstOrDefault(p => p?.Name != null && p.Name.Equals(maxs?.ContainsKey(refs?.ElementAt(i).Key) == true ? maxs[refs?.ElementAt(i).Key] : string.Empty))?.Source;
                List<BaseDataPresentationItem> source1Areas = normalSource?.FirstOrDefault(p => p?.Name != null && p.Name.Equals(mins?.ContainsKey(refs?.ElementAt(i).Key) == true ? mins[refs?.ElementAt(i).Key] : string.Empty))?.Source;
                // A band whose bounds are not among the normal series gets a series generated for
                // its own name with an empty log name.
                result[i].Source0 = source0Areas ?? GenerateSerie(result[i].Name,"");
                result[i].Source1 = source1Areas ?? GenerateSerie(result[i].Name, "");
                result[i].AreaSource = new List<(DateTime, BaseDataPresentationItem, BaseDataPresentationItem)>();
                int iMax = -1;
                int iMin = -1;
                // Two-cursor merge of the date-ordered upper and lower lists: each step advances
                // the cursor with the earlier next date, or both cursors when the dates match (r++
                // counts the extra step). It adds a triple that pairs the new point with the other
                // side's current one. No triple is added until both sides have a point, and after
                // one side runs out its last point is reused. Example: upper dates 1,3 and lower
                // dates 2,3 give triples at 2 and at 3.
                for (int r = 0; r < result[i].Source0.Count + result[i].Source1.Count-1; r++)
                {
                    if ((iMax + 1) >= result[i].Source0.Count)
                    {
                        iMin++;
                        result[i].AreaSource.Add((result[i].Source1[iMin].Date,result[i].Source0.Last(),result[i].Source1[iMin]));
                    }
                    else if ((iMin + 1) >= result[i].Source1.Count)
                    {
                        iMax++;
                        result[i].AreaSource.Add((result[i].Source0[iMax].Date, result[i].Source0[iMax], result[i].Source1.Last()));
                    }
                    else if (result[i].Source0[iMax + 1].Date == result[i].Source1[iMin + 1].Date)
                    {
                        iMax++;
                        iMin++;
                        result[i].AreaSource.Add((result[i].Source0[iMax].Date, result[i].Source0[iMax], result[i].Source1[iMin]));
                        r++;
                    }
                    else if (result[i].Source0[iMax + 1].Date < result[i].Source1[iMin + 1].Date)
                    {
                        iMax++;
                        if (iMin >= 0)
                        {
                            result[i].AreaSource.Add((result[i].Source0[iMax].Date, result[i].Source0[iMax], result[i].Source1[iMin]));
                        }
                    }
                    else
                    {
                        iMin++;
                        if (iMax >= 0)
                        {
                            result[i].AreaSource.Add((result[i].Source1[iMin].Date, result[i].Source0[iMax], result[i].Source1[iMin]));
                        }
                    }
                }
                // A color configured for the band key wins; otherwise the band takes the default
                // color at its position.
                result[i].Color = colors != null && colors.ContainsKey(refs?.ElementAt(i).Key) ? colors[refs?.ElementAt(i).Key] : DefaultColors[i];
                result[i].Uom = string.Empty;
                // StepAfter holds each value until the next point.
                result[i].Curve = "StepAfter";
                result[i].Max = area?.Max;
                result[i].Min = area?.Min;
            }
            return result;
        }
    }
}
