using System;

namespace ObvaVex.Commissioning.Mobile.ViewModels.DataModel
{
    /// <summary>What the export dialog asks the user: the file name and, for logs, the period to export.</summary>
    public class ExportRequest
    {
        /// <summary>Gets or sets whether the user is asked for the name of the file.</summary>
        public bool AskForName { get; set; }

        /// <summary>Gets or sets the name initially proposed for the file.</summary>
        public string DefaultFileName { get; set; }

        /// <summary>Gets or sets the start initially proposed for the period (the start of the limit when null).</summary>
        public DateTime? DefaultStart { get; set; }

        /// <summary>Gets or sets the limits of the period that can be chosen (no period is asked when null).</summary>
        public (DateTime PeriodStart, DateTime PeriodEnd)? PeriodLimit { get; set; }
    }
}
