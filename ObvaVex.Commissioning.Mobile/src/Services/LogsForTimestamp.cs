/*
 * Groups log items that share one timestamp together with its display text; the list starts empty
 * rather than null.
 */
using System;
using System.Collections.Generic;

namespace ObvaVex.Commissioning.Mobile.Services
{
    public class LogsForTimestamp
    {
        public DateTime Timestamp { get; set; }

        public string TimestampString { get; set; }

        public List<LogItem> AssociatedLogs { get; set; } = new List<LogItem>();
    }
}
