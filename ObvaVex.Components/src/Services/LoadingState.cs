namespace ObvaVex.Components.Services
{
    /// <summary>Represents the state of the loading progress.</summary>
    public enum LoadingState
    {
        /// <summary>No progress should be shown.</summary>
        None = 0,
        /// <summary>Indeterminate sized operation.</summary>
        Indeterminate = 1,
        /// <summary>Normal operation with the specified size.</summary>
        Normal = 2,
        /// <summary>The last operation sent an error and so the progress should also inform the error.</summary>
        Error = 3,
        /// <summary>The operation is paused but not terminated.</summary>
        Paused = 4
    }
}
