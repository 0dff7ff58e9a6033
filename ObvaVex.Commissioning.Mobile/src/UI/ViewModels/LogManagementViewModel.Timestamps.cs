/*
 * Builds the timestamp groups for the selected filter from logs of the last month. Logs are
 * grouped by date and association description, and each log gets a label. Only the 100 newest
 * groups are kept.
 */
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public partial class LogManagementViewModel : BaseMobileNavigableViewModel
    {
        private void RefreshTimestamps()
        {
            // Without a filter, an empty list is assigned instead of null.
            if (SelectedDataFilter == null)
            {
                Timestamps = new List<TimestampGroupViewModel>();
                return;
            }

            // Each log is paired with the first association that has the same log name and lists
            // its variable. Logs dated a month or more before now (UTC) are skipped. Logs with no
            // association group under a null description. Take(100) limits groups, not logs.
            Timestamps = LogsForCurrentFilter
                .Select(log => new { log, Date = log.Date, Association = SelectedDataFilter.DataAssociation.FirstOrDefault(assoc => assoc.LogName == log.LogName && assoc.Vars.Values.Contains(log.VarName)) })
                .Where(item => item.Date > DateTime.UtcNow.AddMonths(-1))
                .GroupBy(item => new { Date = item.Date, Description = item.Association?.Description })
                .Select( g => new TimestampGroupViewModel(new TimestampGroup()
                    {
                        LogDescription = g.Key.Description,
                        Timestamp = g.Key.Date,
                        AssociatedLogs = g.Select( group => {
                            var log = group.log;

                            if (log != null)
                            {
                                // The label comes from the association's "Log.Var" key and falls
                                // back to the variable name.
                                log.Label = group.Association?.Labels?.ContainsKey(log.LogName + "." + log.VarName) == true
                                    ? group.Association?.Labels[log.LogName + "." + log.VarName]
                                    : log.VarName;
                            }
                            

                            return log;
                        }).ToList()
                    }))
                .OrderByDescending(g => g.TimeStamp)
                .Take(100)
                .ToList();
        }
    }
}
