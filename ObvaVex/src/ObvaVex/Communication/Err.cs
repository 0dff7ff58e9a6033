namespace ObvaVex.Communication
{
    /// <summary>
    /// Result codes of the communication channels
    /// </summary>
    public enum Err
    {
        /// <summary>
        /// The operation was carried out successfully
        /// </summary>
        OK = 0,

        /// <summary>
        /// Alias of <see cref="OK"/>
        /// </summary>
        ErrOk = OK,

        /// <summary>
        /// The device could not be reached
        /// </summary>
        CON_FAILED,

        /// <summary>
        /// The device refused the authentication
        /// </summary>
        CON_AUTH_FAILED
    }
}
