/*
 * Turns one log entry of an INI filter section into an IniDataAssociation. ValidateLogCFG derives
 * the log key from the entry name, then reads the variable, label, color, bound and band lists.
 * These come from keys prefixed with that log key or shared by the whole section, and each
 * variable is keyed by log name. On the live page, variables and bands are then narrowed by
 * IsLiveVar and IsLiveAreaRef.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using ObvaVex.Commissioning.Mobile.ViewModels;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Services;
using ObvaVex.Targeting;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Components.Services;
using ObvaVex.Components;
using GalaSoft.MvvmLight.Command;
using ObvaVex.Commissioning.Mobile.Services;
using Xamarin.Forms;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Targeting.BusinessModels;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    #region "Classes"
    public partial class IniDataFilter
    {

        #region Validate Methods

        private IniDataAssociation ValidateLogCFG(Tuple<string, string> logElem, string section, VisualizationType type)
        {
            // The key is the lower-cased entry name before ".log"; for example, "Pump.log" gives
            // "pump".
            var key = logElem.Item1.ToLower().Split(new[] { ".log" }, StringSplitOptions.None)?.FirstOrDefault();
            var logName = logElem.Item2;

            var desc = GetIniValue($"{section}.{key}") ?? logName;

            // Collects every section entry named key.k or just k, in file order, and splits their
            // comma lists into one list; for example, pump.vars = a,b and vars = c give a, b, c.
            // It returns null when no entry matches, which callers use to tell a missing list from
            // an empty one.
            List<string> GetListField(string k)
            {
                List<string> list = null;
                if (this.dataIniFile[section]?.Any(elem => elem.Item1.ToLower().Equals($"{key}.{k}") || elem.Item1.ToLower().Equals(k)) ?? false)
                    list = string.Join(",", this.dataIniFile[section]
                        .Where(elem => elem.Item1.ToLower().Equals($"{key}.{k}") || elem.Item1.ToLower().Equals(k))
                        .Select(elem => elem.Item2)
                        .ToList()).Split(',').ToList();
                return list;
            }

            var varNames = GetListField("vars");
            // Off the live page, a log without a vars entry takes its variable names,
            // de-duplicated, from the log layouts whose trimmed name equals the log name.
            if (varNames == null && type != VisualizationType.LIVE)
                varNames = MobileWorkspace?.CurrentCommissioningInfo?.Layouts?
                    .Where(l => l.Type == CommissioningLayoutType.Log && l.Name.Trim() == logName.Trim())
                    .SelectMany(l => l.Parameters)
                    .Select(p => p.Name)
                    .Distinct()
                    .ToList();

            // Each variable is keyed as logName.variable; a repeated variable name makes
            // ToDictionary throw.
            var vars = (varNames ?? new List<string>()).ToDictionary(var => $"{logName}.{var}");

            // Labels come from the first of the two keys that GetIniValue resolves, else the list
            // is empty.
            var labels = GetIniValue($"{section}.{key}.vars")?.Split(',').ToList()
                ?? GetIniValue($"{section}.vars")?.Split(',').ToList()
                ?? new List<string>();
            var colors = GetListField("colors") ?? new List<string>();
            var maxs = GetListField("maxs") ?? new List<string>();
            var mins = GetListField("mins") ?? new List<string>();

            // Band references are keyed the same way as variables, so the band color and bound
            // dictionaries built from them share those keys.
            var area_refs = (GetListField("rangevar") ?? new List<string>()).ToDictionary(var => $"{logName}.{var}");

            var refsColors = GetListField("rangecolor") ?? new List<string>();
            var refsMax = GetListField("rangemax") ?? new List<string>();
            var refsMins = GetListField("rangemin") ?? new List<string>();

            var iniAssociation = new IniDataAssociation
            {
                LogName = logName,
                Description = desc,
                Vars = vars,
                Labels = AssociateValues(vars, labels),
                Colors = AssociateValues(vars, colors),
                Maxs = AssociateValues(vars, maxs),
                Mins = AssociateValues(vars, mins),
                AreasRefs = area_refs,
                AreasColors = AssociateValues(area_refs, refsColors),
                AreasMaxs = AssociateValues(area_refs, refsMax),
                AreasMins = AssociateValues(area_refs, refsMins),
            };

            // On the live page, only the variables and band references accepted by IsLiveVar and
            // IsLiveAreaRef are kept.
            if (type == VisualizationType.LIVE)
            {
                iniAssociation.Vars = iniAssociation.Vars.Where(IsLiveVar).ToDictionary(v => v.Key, v => v.Value);
                iniAssociation.AreasRefs = iniAssociation.AreasRefs.Where(IsLiveAreaRef).ToDictionary(v => v.Key, v => v.Value);
            }

            return iniAssociation;
        }

        #endregion
    }
    #endregion
}
