/*
 * Turns a LoadingOperation into display properties for a progress dialog and merges bursts of
 * updates. Update raises all change notifications on a background task. While one such task runs,
 * further calls only remember the newest operation, and when the task ends that remembered
 * operation is applied. Intermediate operations can be skipped, but the most recent one is
 * eventually shown.
 */
using System;
using System.Threading.Tasks;
using ObvaVex.Components.Entities;
using ObvaVex.Components.Services;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class ProgressDialogViewModel : NotificableEntity
    {
        private LoadingOperation operation;
        private double progress;

        public LoadingOperation Operation { get => operation; set => SetProperty(ref operation, value); }

        /// <summary>
        /// The title is shown only when a message exists; otherwise Description falls back to the
        /// title, so the title text never appears twice.
        /// </summary>
        public string Title => !string.IsNullOrWhiteSpace(operation?.Message) ? Operation?.Title ?? string.Empty : string.Empty;
        public bool HasTitle => !string.IsNullOrWhiteSpace(Title);

        public string Description => Operation?.Message ?? Operation?.Title ?? string.Empty;
        public bool HasDescription => !string.IsNullOrWhiteSpace(Description);

        public string ProgressText => Operation?.FormattedProgress ?? string.Empty;
        public bool HasProgressText => !string.IsNullOrWhiteSpace(Operation?.FormattedProgress);

        public double Progress
        {
            get
            {
                // A null operation counts as indeterminate and returns the stored value; only a
                // determinate operation yields the Progress/Total ratio, and the stored value is
                // then ignored.
                if (!(Operation?.Indeterminate ?? true))
                    return (Operation?.Progress ?? 0) / (Operation?.Total ?? 1);

                return progress;
            }
            set => SetProperty(ref progress, value);
        }

        /// <summary>
        /// Computed even for an indeterminate operation, but HasPercentageText hides it then; the
        /// int cast truncates toward zero.
        /// </summary>
        public string PercentageText => $"{(int)(((Operation?.Progress ?? 0) / (Operation?.Total ?? 1)) * 100)}%";

        public bool HasPercentageText => !Indeterminate;

        public bool Indeterminate => Operation?.Indeterminate ?? true;

        public bool Cancelable => Operation?.Cancelable ?? false;

        private bool needRefresh;
        LoadingOperation lastOperation;

        public ProgressDialogViewModel(LoadingOperation operaion)
        {
            Operation = operaion;
        }

        /// <summary>
        /// canUpdate is false while a notification task runs; updateLock guards it together with
        /// needRefresh and lastOperation.
        /// </summary>
        private bool canUpdate = true;
        private readonly object updateLock = new object();
        public void Update(LoadingOperation operation)
        {
            lock (updateLock)
            {
                // A call arriving during a run replaces any earlier pending operation, so only the
                // newest one waits.
                if (!canUpdate)
                {
                    lastOperation = operation;
                    needRefresh = true;
                    return;
                }
                else
                    canUpdate = false;
            }

            // Change events are raised on a thread-pool thread, not on the thread that called
            // Update.
            Task.Run(() =>
            {
                try
                {
                    Operation = operation;
                    OnPropertyChanged(nameof(Title));
                    OnPropertyChanged(nameof(HasTitle));
                    OnPropertyChanged(nameof(Description));
                    OnPropertyChanged(nameof(HasDescription));
                    OnPropertyChanged(nameof(ProgressText));
                    OnPropertyChanged(nameof(HasProgressText));
                    OnPropertyChanged(nameof(Progress));
                    OnPropertyChanged(nameof(PercentageText));
                    OnPropertyChanged(nameof(HasPercentageText));
                    OnPropertyChanged(nameof(Indeterminate));
                    OnPropertyChanged(nameof(Cancelable));
                }
                finally
                {
                    // The finally block reopens updates even if a handler throws, then replays the
                    // pending operation. The nested Update takes this same lock again, which
                    // Monitor allows on the owning thread, and then starts a new task.
                    lock (updateLock)
                    {
                        canUpdate = true;
                        if (needRefresh)
                        {
                            needRefresh = false;
                            Update(lastOperation);
                        }
                    }
                }
            });
        }
    }
}
