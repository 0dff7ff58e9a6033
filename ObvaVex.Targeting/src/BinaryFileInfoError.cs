namespace ObvaVex.Targeting
{
    /// <summary>
    /// Error enumerations for binary checkings.
    /// </summary>
    public enum BinaryFileInfoError
    {
        /// <summary>
        /// Binary is valid.
        /// </summary>
        Ok = 0,

        /// <summary>
        /// Binary not selected.
        /// </summary>
        NotSelected = 1,

        /// <summary>
        /// Binary file doe not exist.
        /// </summary>
        FileDoesNotExist = 2,

        /// <summary>
        /// Binary is invalid (not valid format?).
        /// </summary>
        Invalid = 3,

        /// <summary>
        /// Binary file CRC does not match with the report CRC.
        /// </summary>
        CrcMismatch = 4,

        /// <summary>
        /// Binary header is not valid (invalid RIF header).
        /// </summary>
        HeaderInvalid = 5,

        /// <summary>
        /// Binary size does not match with the reported one.
        /// </summary>
        SizeMismatch = 6
    };
}
