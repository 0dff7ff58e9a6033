namespace ObvaVex.InternalErrors
{
    /// <summary>
    /// Result of an internal operation: <see cref="OK"/> or an error message
    /// </summary>
    public sealed class Errs
    {
        /// <summary>
        /// Success
        /// </summary>
        public static Errs OK { get; } = new Errs(null);

        public Errs(string message)
        {
            this.Message = message;
        }

        /// <summary>
        /// Error message, null on success
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// Indicates whether the operation failed
        /// </summary>
        public bool NotOk()
        {
            return this.Message != null;
        }
    }
}
