/*
 * Produces the point lists that feed the charts and the live export. GenerateSerie returns one
 * variable's points: watched parameter values from the last hour on the live page, or stored logs
 * from the last month otherwise. It pads them with null-valued points at the edges and in gaps.
 * GetParametersHistory turns the watch history of the filter's parameters into log items aligned
 * on a shared set of timestamps. The remaining methods switch pages through SetSelectedPage,
 * passing an optional loading operation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Components.Services;
using ObvaVex.Targeting;
using ObvaVex.Targeting.BusinessModels;
using Pribero.Compiler.DataModel;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public partial class LogManagementViewModel : BaseMobileNavigableViewModel
    {
        private List<BaseDataPresentationItem> GenerateSerie(string name, string logName)
        {
            try
            {
                // The live series holds the values watched in the last hour. It is framed by a
                // point at one hour ago carrying the last value at or before that time, the
                // current value at now, and a null point 30 seconds ahead.
                if (IsLiveTrendSelected)
                {
                    var param = this.MobileWorkspace?.ActiveProfile?.Parameters?.FirstOrDefault(p => p?.Name?.Equals(name) ?? false);
                    
                    var list = param?.Watch?.Values?
                        .Where(item => item.Time > DateTime.Now.AddHours(-1))
                        .Select(item => new WatchValuePresentationItem(item.Time, item.Value, param?.DataKind ?? default, UnitOfMeasure.Parse(param?.UoMSymbol), (ISAI_VarUoMT?)param?.ISAI_UoM) as BaseDataPresentationItem)?.ToList()
                        ?? new List<BaseDataPresentationItem>();
                    
                    list?.Insert(0, new WatchValuePresentationItem(DateTime.Now.AddHours(-1), param?.Watch?.Values?.Where(item => item.Time <= DateTime.Now.AddHours(-1)).LastOrDefault()?.Value, param?.DataKind ?? default, UnitOfMeasure.Parse(param?.UoMSymbol), (ISAI_VarUoMT?)param?.ISAI_UoM));
                    
                    list?.Add(new WatchValuePresentationItem(DateTime.Now, param?.ValueUnion, param?.DataKind ?? default, UnitOfMeasure.Parse(param?.UoMSymbol), (ISAI_VarUoMT?)param?.ISAI_UoM));
                    list?.Add(new WatchValuePresentationItem(DateTime.Now.AddSeconds(30), null, param?.DataKind ?? default, UnitOfMeasure.Parse(param?.UoMSymbol), (ISAI_VarUoMT?)param?.ISAI_UoM));
                    return list;
                }

                // Stored samples for this log and variable from the last month, in date order.
                var res = LogsForCurrentDevice?.Where(item => item.LogName == logName && item.VarName == name && item.Date > DateTime.Now.AddMonths(-1)).Select(item => item as BaseDataPresentationItem).OrderBy(item => item.Date).ToList() ?? new List<BaseDataPresentationItem>();

                // Looks at all stored items regardless of age to learn whether the variable is
                // logged at all.
                var log = LogsForCurrentDevice?.FirstOrDefault(item => item.LogName == logName && item.VarName == name);

                if (log != null)
                {
                    // For MinDeltaRead logs, walks back from the second-to-last point and adds a
                    // null point wherever the gap before a point and the gap after it differ. The
                    // point goes at the point's date plus the shorter earlier gap, or minus the
                    // shorter later gap. Example: dates 0, 10 and 40 s give gaps of 10 then 30, so
                    // a null point goes in at 20 s. Equal gaps add nothing, and the two tests
                    // exclude each other, so each step inserts at most one point.
                    if (log.LogType == LogType.MinDeltaRead && res.Count > 2)
                    {
                        for (int i = res.Count - 2; i > 0; i--)
                        {
                            var dh = res[i].Date - res[i - 1].Date;
                            var dh2 = res[i + 1].Date - res[i].Date;
                            if ((long)dh.TotalSeconds < (long)dh2.TotalSeconds)
                            {
                                res.Insert(i + 1, new LogItem(res[i].Date + dh, null, res[i].DataKind, res[i].UoM, res[i].ISAI_UoM));
                            }
                            if ((long)dh.TotalSeconds > (long)dh2.TotalSeconds)
                            {
                                res.Insert(i, new LogItem(res[i].Date - dh2, null, res[i].DataKind, res[i].UoM, res[i].ISAI_UoM));
                            }

                        }
                    }
                    // A null point one second before the first sample opens the series.
                    if (res.Count > 0)
                        res.Insert(0, new LogItem(res[0].Date.AddSeconds(-1), null, res[0].DataKind, res[0].UoM, res[0].ISAI_UoM));
                }
                else
                {
                    // An unlogged variable has no samples, so its series is just two null points
                    // spanning the chosen window, which is one hour when none is chosen.
                    if (SelectedTimeWindows == ApplicaStrings.Hour || string.IsNullOrWhiteSpace(SelectedTimeWindows))
                        res.Add(new LogItem(DateTime.Now.AddHours(-1), null, DataKind.UNKNOWN, null, null));
                    if (SelectedTimeWindows == ApplicaStrings.Day)
                        res.Add(new LogItem(DateTime.Now.AddDays(-1), null, DataKind.UNKNOWN, null, null));
                    if (SelectedTimeWindows == ApplicaStrings.Week)
                        res.Add(new LogItem(DateTime.Now.AddDays(-7), null, DataKind.UNKNOWN, null, null));
                    if (SelectedTimeWindows == ApplicaStrings.Month)
                        res.Add(new LogItem(DateTime.Now.AddMonths(-1), null, DataKind.UNKNOWN, null, null));
                    res.Add(new LogItem(DateTime.Now, null, DataKind.UNKNOWN, null, null));
                }

                return res;
            }
            catch (System.Exception e)
            {
                // Any exception makes the result null.
                return null;
            }
            
        }

        private List<LogItem> GetParametersHistory()
        {
            // Takes up to seven parameters named in the filter's variables that have watch values,
            // keeps the last value within each second, and builds log items sorted by date.
            var samples = this.MobileWorkspace.ActiveProfile?.Parameters?.Where(p => this.SelectedDataFilter.DataAssociation.SelectMany(a => a.Vars).Any(item => item.Value == p.Name) && p.Watch != null && p.Watch.Values != null && p.Watch.Values.Count() > 0).Take(7)
                .SelectMany(p => p.Watch.Values
                    .GroupBy(val => DateAndTime.ToSeconds(val.Time))
                    .Select(item => item.Last())
                    .Select(v => new LogItem(v.Time, v.Value, p.DataKind, UnitOfMeasure.Parse(p.UoMSymbol),
                        (ISAI_VarUoMT?)p.ISAI_UoM) {LogName = CommissioningStrings.Parameters, VarName = p.Name})).OrderBy(l => l.Date).ToList();

            // Fills gaps so every variable has an item at every timestamp seen across all of them,
            // carrying its last value at or before that time, or null before its first sample.
            // Example: A at t1 and t3, B at t2: A gets t2 with its t1 value, and B gets t1 as null
            // and t3 with its t2 value. The added items come after the sorted ones.
            var newList = samples.ToList();
            var vars = samples.Select(log => log.VarName).Distinct();
            var dates = samples.Select(log => log.Date).Distinct().OrderBy(d => d);
            vars.ForEach(name =>
            {
                var samplesForVar = samples.Where(log => log.VarName == name).DistinctBy(log => log.Date);
                dates.ForEach(date =>
                {
                    var value = samplesForVar.LastOrDefault(log => log.Date <= date)?.Value;
                    if (!newList.Any(log => log.Date == date && log.VarName == name))
                    {
                        newList.Add(new LogItem(date, value, samplesForVar.First().DataKind, samplesForVar.First().UoM,
                            samplesForVar.First().ISAI_UoM) {LogName = CommissioningStrings.Parameters, VarName = name});
                    }
                });
            });
            
            return newList;
        }

        /// <summary>
        /// Page commands: the parameterless forms pass no loading operation.
        /// </summary>
        private void ExecuteShowEventsPage()
        {
            ExecuteShowEventsPage(null);
        }

        private void ExecuteShowEventsPage(LoadingOperation operation)
        {
            SetSelectedPage(VisualizationType.EVENT, operation);
        }

        private void ExecuteShowPeriodicalPage()
        {
            ExecuteShowPeriodicalPage(null);
        }

        private void ExecuteShowPeriodicalPage(LoadingOperation operation)
        {
            SetSelectedPage(VisualizationType.GRAPH, operation);
        }

        private void ExecuteShowLiveTrendPage()
        {
            ExecuteShowLiveTrendPage(null);
        }

        private void ExecuteShowLiveTrendPage(LoadingOperation operation)
        {
            SetSelectedPage(VisualizationType.LIVE, operation);
        }
    }
}
