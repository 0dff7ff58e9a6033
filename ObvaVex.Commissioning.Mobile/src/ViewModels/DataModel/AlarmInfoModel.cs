using System;
using System.Collections.Generic;
using ObvaVex.Commissioning.BusinessModels;

namespace ObvaVex.Commissioning.Mobile.ViewModels.DataModel
{
    /// <summary>An alarm as the alarm list and the alarm dialog show it: active, or from the history with its times.</summary>
    public class AlarmInfoModel
    {
        /// <summary>Gets or sets the code of the alarm.</summary>
        public string AlarmCode { get; set; }

        /// <summary>Gets or sets the name of the alarm.</summary>
        public string AlarmName { get; set; }

        /// <summary>Gets or sets the occurrences of the alarm in the device history.</summary>
        public System.Collections.IList AlarmsList { get; set; }

        /// <summary>Gets or sets the time the alarm ended (null while it is active).</summary>
        public DateTime? DateTimeEnd { get; set; }

        /// <summary>Gets the time the alarm ended, as text.</summary>
        public string DateTimeEndText => DateTimeEnd?.ToString("g");

        /// <summary>Gets or sets the time the alarm started.</summary>
        public DateTime? DateTimeStart { get; set; }

        /// <summary>Gets the time the alarm started, as text.</summary>
        public string DateTimeStartText => DateTimeStart?.ToString("g");

        /// <summary>Gets or sets the description of the alarm.</summary>
        public string Description { get; set; }

        /// <summary>Gets or sets whether the alarm is active.</summary>
        public bool IsActive { get; set; }
    }
}
