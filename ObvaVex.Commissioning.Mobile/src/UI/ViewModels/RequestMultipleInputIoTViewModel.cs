/*
 * Holds a dialog with several entry fields, plus a label and an icon source. It also keeps a
 * ManualResetEvent for a waiting caller. The entries are the caller's EntryInputData list, stored
 * as given. ResultList copies each entry's DefaultValue into Result, which starts empty in the
 * constructor. Label and source are shown only when they are non-blank.
 */
using System.Collections.Generic;
using System.Threading;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Components.Entities;
using ObvaVex.Components.Services;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class RequestMultipleInputIoTViewModel : NotificableEntity
    {
        private List<EntryInputData> values;

        public ManualResetEvent ManualResetEvent { get; set; }
        public CancellationToken? Token { get; set; }
        public string Title { get; set; }
        public bool IsTitleVisible => !string.IsNullOrWhiteSpace(Title);

        public string Message { get; set; }

        public string Label { get; set; }
        public bool IsLabelVisible => !string.IsNullOrWhiteSpace(Label);

        public string Source { get; set; }
        public bool IsSourceVisible => !string.IsNullOrWhiteSpace(Source);

        public bool IsMessageVisible => !string.IsNullOrWhiteSpace(Message);

        /// <summary>
        /// With no list stored, each read returns a new empty list that is not kept.
        /// </summary>
        public List<EntryInputData> Values { get => values ?? new List<EntryInputData>(); set => SetProperty(ref values, value); }

        public List<string> Result { get; set; }

        public bool IsPositiveButtonVisible => !string.IsNullOrWhiteSpace(PositiveButtonText);
        public bool IsNegativeButtonVisible => !string.IsNullOrWhiteSpace(NegativeButtonText);

        public string PositiveButtonText { get; set; } = ApplicaStrings.Ok;
        public string NegativeButtonText { get; set; } = ApplicaStrings.Cancel;

        public RequestMultipleInputIoTViewModel(string message, string title, string label, string sourceIcon, List<EntryInputData> entryInputDatas, ManualResetEvent manualResetEvent)
        {
            // Result starts empty here so ResultList can append to it without a null check.
            Result = new List<string>();

            Title = title;
            Message = message;
            Label = label;
            Source = sourceIcon;
            Values = entryInputDatas;
            ManualResetEvent = manualResetEvent;
        }

        /// <summary>
        /// Appends in list order without clearing Result first, so each call adds another full set
        /// of values; a null list leaves Result unchanged.
        /// </summary>
        public void ResultList()
        {
            foreach (var item in Values)
            {
                Result.Add(item.DefaultValue);
            }
        }
    }
}
