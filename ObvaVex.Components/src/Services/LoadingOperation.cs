using System;
using System.Collections.Generic;
using System.Threading;
using ObvaVex.Components.Entities;

namespace ObvaVex.Components.Services
{
    /// <summary>Operation shown to the user while it is running (title, message and progress).</summary>
    public class LoadingOperation : NotificableEntity
    {
        #region Fields
        private readonly Stack<State> states = new Stack<State>();
        private string title;
        private string message;
        private double progress;
        private double total;
        private bool indeterminate;
        private bool cancelable;
        private bool isCanceled;
        private bool isCompleted;
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        #endregion

        #region Constructors
        /// <summary>Initializes a new instance of the <see cref="LoadingOperation"/> class.</summary>
        /// <param name="message">Message shown during the operation.</param>
        /// <param name="title">Title of the operation.</param>
        /// <param name="total">Total of the progress, used once the progress is updated.</param>
        /// <param name="delay">Milliseconds to wait before the operation is shown; zero or less shows it at once.</param>
        public LoadingOperation(string message = null, string title = null, int total = 0, int delay = 0)
        {
            this.message = message;
            this.title = title;
            this.total = total;
            this.indeterminate = true;
            Delay = delay;
        }
        #endregion

        #region Properties
        /// <summary>Gets or sets if the user can cancel the operation.</summary>
        public bool Cancelable { get => cancelable; set => SetProperty(ref cancelable, value); }

        /// <summary>Gets the token cancelled when the operation is cancelled.</summary>
        public CancellationToken CancellationToken => cancellationTokenSource.Token;

        /// <summary>Gets the milliseconds to wait before the operation is shown.</summary>
        public int Delay { get; }

        /// <summary>Gets the progress as text ("progress/total"), or empty when the size is unknown.</summary>
        public string FormattedProgress => Indeterminate || Total <= 0 ? string.Empty : $"{Progress:0}/{Total:0}";

        /// <summary>Gets or sets if the size of the operation is unknown.</summary>
        public bool Indeterminate { get => indeterminate; set => SetProperty(ref indeterminate, value); }

        /// <summary>Gets or sets if the operation has been cancelled; cancelling it cancels its token.</summary>
        public bool IsCanceled
        {
            get => isCanceled;
            set
            {
                if (SetProperty(ref isCanceled, value) && value)
                    cancellationTokenSource.Cancel();
            }
        }

        /// <summary>Gets or sets if the operation has been completed.</summary>
        public bool IsCompleted { get => isCompleted; set => SetProperty(ref isCompleted, value); }

        /// <summary>Gets or sets the message shown during the operation.</summary>
        public string Message { get => message; set => SetProperty(ref message, value); }

        /// <summary>Gets the current progress.</summary>
        public double Progress { get => progress; private set => SetProperty(ref progress, value); }

        /// <summary>Gets or sets the time the operation was started.</summary>
        public DateTime? StartTime { get; set; }

        /// <summary>Gets or sets the title of the operation.</summary>
        public string Title { get => title; set => SetProperty(ref title, value); }

        /// <summary>Gets the total of the progress.</summary>
        public double Total { get => total; private set => SetProperty(ref total, value); }
        #endregion

        #region Methods
        /// <summary>Updates the progress of the operation, that becomes of known size.</summary>
        /// <param name="progress">Current progress.</param>
        /// <param name="total">Total of the progress.</param>
        public void UpdateProgress(double progress, double total)
        {
            Total = total;
            Progress = Math.Min(progress, total);
            Indeterminate = false;
        }

        /// <summary>Saves the current state of the operation and starts a sub-operation.</summary>
        /// <param name="message">Message of the sub-operation; null keeps the current one.</param>
        /// <param name="progressTotal">Total of the sub-operation; null for an operation of unknown size.</param>
        /// <param name="progressValue">Initial progress of the sub-operation.</param>
        /// <param name="incremental">True if the sub-operation keeps the current progress as its start.</param>
        /// <param name="cancellationToken">Source cancelled when the operation is cancelled.</param>
        public void PushState(string message = null, int? progressTotal = null, int? progressValue = null, bool incremental = false, CancellationTokenSource cancellationToken = null)
        {
            states.Push(new State(Message, Progress, Total, Indeterminate, cancellationTokenSource));

            if (cancellationToken != null)
            {
                if (IsCanceled)
                    cancellationToken.Cancel();
                cancellationTokenSource = cancellationToken;
            }

            if (message != null)
                Message = message;

            if (progressTotal.HasValue)
                UpdateProgress((incremental ? Progress : 0) + (progressValue ?? 0), progressTotal.Value);
            else if (!incremental)
                Indeterminate = true;
        }

        /// <summary>Restores the state saved by the last <see cref="PushState"/>.</summary>
        public void PopState()
        {
            if (states.Count == 0)
                return;

            var state = states.Pop();
            cancellationTokenSource = state.CancellationTokenSource;
            Message = state.Message;
            Total = state.Total;
            Progress = state.Progress;
            Indeterminate = state.Indeterminate;
        }
        #endregion

        /// <summary>Saved state of the operation.</summary>
        private class State
        {
            public State(string message, double progress, double total, bool indeterminate, CancellationTokenSource cancellationTokenSource)
            {
                Message = message;
                Progress = progress;
                Total = total;
                Indeterminate = indeterminate;
                CancellationTokenSource = cancellationTokenSource;
            }

            public string Message { get; }
            public double Progress { get; }
            public double Total { get; }
            public bool Indeterminate { get; }
            public CancellationTokenSource CancellationTokenSource { get; }
        }
    }
}
