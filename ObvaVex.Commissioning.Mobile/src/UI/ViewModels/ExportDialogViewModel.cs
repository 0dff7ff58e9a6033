/*
 * Backs an export dialog that asks for a file name, an optional date range and one export type.
 * The constructor reads an ExportRequest to decide whether name editing and period picking are
 * shown. It sets the date-picker bounds to whole days and builds one selectable row for each
 * ExportType that has a label. The ManualResetEvent is held for a caller that waits on the dialog.
 * Result is a nullable tuple for the chosen name, type and period; it is left null here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Components.Entities;
using ObvaVex.Components.Services;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class ExportDialogViewModel : NotificableEntity
    {
        private string name;
        /// <summary>
        /// These backing fields are public, so writing them directly skips SetProperty and raises
        /// no change notification.
        /// </summary>
        public DateTime minDate;
        public DateTime maxDate;
        public DateTime start;
        public DateTime end;

        public string Name { get => name; set => SetProperty(ref name, value); }
        public string NameLabelText => $"{ApplicaStrings.Name}:";
        public string FromLabelText => $"{ApplicaStrings.From}:";
        public string ToLabelText => $"{ApplicaStrings.To}:";

        public DateTime MinDate { get => minDate; set => SetProperty(ref minDate, value); }
        public DateTime MaxDate { get => maxDate; set => SetProperty(ref maxDate, value); }
        public DateTime Start { get => start; set => SetProperty(ref start, value); }
        public DateTime End { get => end; set => SetProperty(ref end, value); }

        public bool ShowEditName { get; set; }
        public bool ShowPeriod { get; set; }

        public ManualResetEvent ManualResetEvent { get; set; }
        public (string FileName, ExportType Type, (DateTime Start, DateTime End) Period)? Result { get; set; }
        public List<ExportTypeViewModel> Elements { get; }

        /// <summary>
        /// A button is visible only while its text is non-blank, but the text properties raise no
        /// notification, so later text changes do not refresh these flags.
        /// </summary>
        public bool IsPositiveButtonVisible => !string.IsNullOrWhiteSpace(PositiveButtonText);
        public bool IsNegativeButtonVisible => !string.IsNullOrWhiteSpace(NegativeButtonText);

        public string PositiveButtonText { get; set; } = ApplicaStrings.Ok;
        public string NegativeButtonText { get; set; } = ApplicaStrings.Cancel;

        public ExportDialogViewModel(ExportRequest request, ManualResetEvent manualResetEvent)
        {
            // Only this line guards request with ?.; the next lines dereference it directly, so a
            // null request throws on AskForName.
            Name = request?.DefaultFileName;
            ManualResetEvent = manualResetEvent;
            Elements = new List<ExportTypeViewModel>();

            ShowEditName = request.AskForName;

            // When PeriodLimit is null, the period is hidden and all four dates keep
            // default(DateTime).
            ShowPeriod = request.PeriodLimit != null;
            if (request.PeriodLimit != null)
            {

                MinDate = request.PeriodLimit.Value.PeriodStart.Date;
                MaxDate = request.PeriodLimit.Value.PeriodEnd.Date;

                // Start falls back to the limit's start when no DefaultStart is given; End always
                // begins at the limit's end. .Date drops the time, so 14:30 on a day becomes
                // midnight of that day.
                Start = request.DefaultStart?.Date ?? request.PeriodLimit.Value.PeriodStart.Date;
                End = request.PeriodLimit.Value.PeriodEnd.Date;
            }

            // Every enum value is visited in declaration order; values with no case below keep a
            // null name and are skipped, so only SendEmail and ShareWith become rows.
            foreach (var it in ((ExportType[])Enum.GetValues(typeof(ExportType))).Cast<ExportType>())
            {
                string name = null;
                switch (it)
                {
                    case ExportType.SendEmail:
                        name = ApplicaStrings.LogExportFeatureSendEmail;
                        break;
                    case ExportType.ShareWith:
                        name = ApplicaStrings.LogExportFeatureShareWith;
                        break;
                }

                if (name == null)
                    continue;

                Elements.Add(new ExportTypeViewModel()
                {
                    Title = name,
                    Type = it
                });
            }

            // First throws InvalidOperationException if no row was added; otherwise the first row
            // starts selected and no other row is.
            Elements.First().Selected = true;
        }

        public class ExportTypeViewModel : NotificableEntity
        {
            private bool selected;

            public string Title { get; set; }
            public ExportType Type { get; set; }
            public bool Selected { get => selected; set => SetProperty(ref selected, value); }
        }
    }
}
