namespace ObvaVex.Targeting
{
    /// <summary>
    /// Commissioning layout type.
    /// </summary>
    public enum CommissioningLayoutType
    {
        /// <summary>
        /// Parameters layout type.
        /// </summary>
        Parameters = 0,

        /// <summary>
        /// Nfc layout type.
        /// </summary>
        Nfc = 1,

        /// <summary>
        /// Modbus layout type.
        /// </summary>
        Modbus = 2,

        /// <summary>
        /// Pribero layout type.
        /// </summary>
        Pribero = 3,

        /// <summary>
        /// Log layout type.
        /// </summary>
        Log = 4,

        /// <summary>
        /// AlarmLog layout type.
        /// </summary>
        AlarmLog = 5,

        /// <summary>
        /// Modbus parameters layout type.
        /// </summary>
        ParameterModbus = 6,

        /// <summary>
        /// Record (external data) layout type.
        /// </summary>
        Record = 7,

        /// <summary>
        /// Variables geometry layout type (register addresses and sizes of the variables).
        /// </summary>
        VariableGeometry = 8,

        /// <summary>
        /// Name used by the workspace for <see cref="Parameters"/>.
        /// </summary>
        Parameter = Parameters
    }
}
