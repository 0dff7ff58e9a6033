namespace ObvaVex.Targeting
{
    /// <summary>
    /// Modbus tables a parameter can stand in (<see cref="ParameterLayoutInfo.Kind"/>), numbered as the function code that reads them.
    /// </summary>
    public static class DataItemKind
    {
        /// <summary>Single bits, read and written.</summary>
        public const int Coil = 1;

        /// <summary>Single bits, read only.</summary>
        public const int DiscreteInput = 2;

        /// <summary>16 bit registers, read and written.</summary>
        public const int HoldingRegister = 3;

        /// <summary>16 bit registers, read only.</summary>
        public const int InputRegister = 4;
    }
}
