/*
 * Holds a dialog with several entry fields, plus a title, a message and a ManualResetEvent for a
 * waiting caller. The entries are the caller's list, stored as given. ResultList copies each
 * entry's DefaultValue into Result, which the constructor starts as an empty list.
 */
using System.Collections.Generic;
using System.Threading;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Components.Entities;
using ObvaVex.Components.Services;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class RequestMultipleInputViewModel : NotificableEntity
    {
        private List<EntryInputData> values;

        public ManualResetEvent ManualResetEvent { get; set; }
        public CancellationToken? Token { get; set; }
        public string Title { get; set; }
        public bool IsTitleVisible => !string.IsNullOrWhiteSpace(Title);

        public string Message { get; set; }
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

        public RequestMultipleInputViewModel(string message, string title, List<EntryInputData> entryInputDatas, ManualResetEvent manualResetEvent)
        {
            Result = new List<string>();

            Title = title;
            Message = message;
            Values = entryInputDatas;
            ManualResetEvent = manualResetEvent;
        }

        /// <summary>
        /// Appends without clearing, so each call adds another copy of every value, in list order.
        /// </summary>
        public void ResultList()
        {
            foreach(var item in Values)
            {
                Result.Add(item.DefaultValue);
            }
        }
    }
}
