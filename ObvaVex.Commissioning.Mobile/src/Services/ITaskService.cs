using System;

namespace ObvaVex.Commissioning.Mobile.Services
{
    /// <summary>Reports the failures of the work the app runs without waiting for it.</summary>
    public interface ITaskService
    {
        /// <summary>Occurs when work run without waiting for it fails.</summary>
        event EventHandler<TaskExceptionEventArgs> UnhandledTaskException;
    }

    /// <summary>Failure of work run without waiting for it.</summary>
    public class TaskExceptionEventArgs : EventArgs
    {
        /// <summary>Creates the event data of the failure.</summary>
        public TaskExceptionEventArgs(Exception exception) => Exception = exception;

        /// <summary>Gets the exception of the failure.</summary>
        public Exception Exception { get; }
    }
}
