/*
 * Builds a POSIX TZ string for a time zone. It picks the first adjustment rule that covers today
 * and has a daylight delta, derives the standard and daylight offsets, names each by its offset in
 * angle brackets, and appends the two transitions. With no such rule, only the standard part is
 * returned.
 */
using System;
using System.Linq;

namespace ObvaVex.Services
{
    /// <summary>
    /// Describes time zones with POSIX TZ strings whose names are the offsets (e.g. "&lt;+01&gt;-1&lt;+02&gt;,M3.5.0,M10.5.0/3"),
    /// from the rule of the time zone in force today.
    /// </summary>
    public class DefaultPosixZoneService : IPosixZoneService
    {
        /// <inheritdoc/>
        public string GetPosixString(TimeZoneInfo timeZone)
        {
            DateTime today = DateTime.Today;
            var rule = timeZone.GetAdjustmentRules().FirstOrDefault(r => r.DateStart <= today && r.DateEnd >= today && r.DaylightDelta != TimeSpan.Zero);
            // For Central Europe, a base of +01:00 with no delta gives "<+01>-1".
            TimeSpan standard = timeZone.BaseUtcOffset + (rule?.BaseUtcOffsetDelta ?? TimeSpan.Zero);
            string posix = Name(standard) + Offset(standard);
            if (rule == null)
                return posix;

            TimeSpan daylight = standard + rule.DaylightDelta;
            posix += Name(daylight);
            // POSIX takes daylight as one hour ahead of standard when no offset is written.
            if (rule.DaylightDelta != TimeSpan.FromHours(1))
                posix += Offset(daylight);
            return $"{posix},{Transition(rule.DaylightTransitionStart)},{Transition(rule.DaylightTransitionEnd)}";
        }

        /// <summary>
        /// An offset of -05:30 gives "&lt;-0530&gt;".
        /// </summary>
        private static string Name(TimeSpan offset) => $"<{(offset < TimeSpan.Zero ? "-" : "+")}{offset.Duration():hh}{(offset.Minutes != 0 ? offset.Duration().ToString("mm") : string.Empty)}>";

        // POSIX counts the offset west of Greenwich: UTC+1 is "-1"
        private static string Offset(TimeSpan offset) => $"{(offset > TimeSpan.Zero ? "-" : string.Empty)}{(int)offset.Duration().TotalHours}{(offset.Minutes != 0 ? offset.Duration().ToString("\\:mm") : string.Empty)}";

        private static string Transition(TimeZoneInfo.TransitionTime transition)
        {
            // 2001 is not a leap year, so fixed dates count as Jn does, without February 29; 1
            // March gives J60.
            string date = transition.IsFixedDateRule
                ? $"J{new DateTime(2001, transition.Month, transition.Day).DayOfYear}"
                : $"M{transition.Month}.{transition.Week}.{(int)transition.DayOfWeek}";
            TimeSpan time = transition.TimeOfDay.TimeOfDay;
            // 02:00 is the POSIX default time, so it is left out; 03:00 gives "/3".
            return time == TimeSpan.FromHours(2) ? date : $"{date}/{(int)time.TotalHours}{(time.Minutes != 0 ? time.ToString("\\:mm") : string.Empty)}";
        }
    }
}
