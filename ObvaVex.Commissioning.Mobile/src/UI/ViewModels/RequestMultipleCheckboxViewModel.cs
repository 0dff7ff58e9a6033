/*
 * Holds a dialog with one checkbox row per entry of a label-to-state dictionary, plus a title, a
 * message and a ManualResetEvent for a waiting caller. Rows notify on change, so the view can bind
 * to them. Result is a separate dictionary slot that this class never fills.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Components.Entities;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class RequestMultipleCheckboxViewModel : NotificableEntity
    {
        private List<ElementRow> values;

        public ManualResetEvent ManualResetEvent { get; set; }
        public CancellationToken? Token { get; set; }
        public string Title { get; set; }
        public bool IsTitleVisible => !string.IsNullOrWhiteSpace(Title);

        public string Message { get; set; }
        public bool IsMessageVisible => !string.IsNullOrWhiteSpace(Message);

        /// <summary>
        /// When nothing is stored, each read returns a new empty list that is not kept, so items
        /// added to it are lost.
        /// </summary>
        public List<ElementRow> Values { get => values ?? new List<ElementRow>(); set => SetProperty(ref values, value); }

        public Dictionary<string, bool> Result { get; set; }

        public bool IsPositiveButtonVisible => !string.IsNullOrWhiteSpace(PositiveButtonText);
        public bool IsNegativeButtonVisible => !string.IsNullOrWhiteSpace(NegativeButtonText);

        public string PositiveButtonText { get; set; } = ApplicaStrings.Ok;
        public string NegativeButtonText { get; set; } = ApplicaStrings.Cancel;

        public RequestMultipleCheckboxViewModel(string message, string title, Dictionary<string, bool> checkboxDatas, ManualResetEvent manualResetEvent)
        {
            Title = title;
            Message = message;
            // Each dictionary entry becomes one row, with its key as the label and its value as
            // the initial state; a null dictionary throws here.
            Values = checkboxDatas.Select(x => new ElementRow
            {
                Text = x.Key,
                IsChecked = x.Value
            }).ToList();
            ManualResetEvent = manualResetEvent;
        }

        public class ElementRow : NotificableEntity
        {
            private string text;
            private bool isChecked;

            public string Text { get => text; set => SetProperty(ref text, value); }
            public bool IsChecked { get => isChecked; set => SetProperty(ref isChecked, value); }
        }
    }
}
