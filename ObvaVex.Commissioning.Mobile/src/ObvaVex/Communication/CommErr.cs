namespace ObvaVex.Communication
{
    /// <summary>
    /// Descriptions of the result codes of the communication channels
    /// </summary>
    public static class CommErr
    {
        /// <summary>
        /// Gets the description of a result code
        /// </summary>
        /// <param name="err">The result code</param>
        public static string GetErrDescr(Err err) => err switch
        {
            Err.OK => "The operation was carried out successfully",
            Err.CON_FAILED => "The device could not be reached",
            Err.CON_AUTH_FAILED => "The device refused the authentication",
            _ => $"Error {(int)err}"
        };
    }
}
