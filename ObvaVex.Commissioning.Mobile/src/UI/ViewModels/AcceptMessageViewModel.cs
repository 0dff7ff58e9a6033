/*
 * Backs a dialog that lists several messages, each needing its own check, under an optional title.
 * The constructor wraps each message function in an element whose OnCheck callback raises a change
 * notification for the parent's IsChecked, so anything bound to IsChecked re-reads it whenever an
 * element toggles. The ManualResetEvent is only stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Components.Entities;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class AcceptMessageViewModel : NotificableEntity
    {
        public ManualResetEvent ManualResetEvent { get; set; }

        public string Title { get; }

        public bool IsTitleVisible => !string.IsNullOrWhiteSpace(Title);

        public List<AcceptDialodElement> Elements { get; }

        /// <summary>
        /// True when every element is checked; an empty list also yields true.
        /// </summary>
        public bool IsChecked => Elements.All(e => e.IsChecked);

        public string PositiveButtonText { get; set; } = ApplicaStrings.Ok;

        public AcceptMessageViewModel(string title, List<Func<string>> elements, ManualResetEvent manualResetEvent)
        {
            Title = title ?? string.Empty;
            // OnCheck runs only when the element's SetProperty call reports a change, so setting
            // the same value twice raises no extra notification.
            Elements = elements.Select(e => new AcceptDialodElement
            {
                MessageFunc = e,
                OnCheck = () => OnPropertyChanged(nameof(IsChecked))
            }).ToList();
            ManualResetEvent = manualResetEvent;
        }

        public class AcceptDialodElement : NotificableEntity
        {
            private bool isChecked;

            public bool IsChecked
            {
                get => isChecked;
                set
                {
                    if (SetProperty(ref isChecked, value))
                    {
                        OnCheck?.Invoke();
                    }
                }
            }

            /// <summary>
            /// Invokes MessageFunc on each read instead of caching the text, and gives null when no
            /// function is set.
            /// </summary>
            public string Message => MessageFunc?.Invoke();

            public Func<string> MessageFunc { get; set; }

            public Action OnCheck { get; set; }
        }
    }

}
