namespace ObvaVex.Targeting
{
    /// <summary>
    /// Represents a conversion pair. It contains the conversion zone and
    /// the converter to use.
    /// </summary>
    public sealed class ConversionPair
    {
        /// <summary>
        /// The conversion converter.
        /// </summary>
        public ConversionConverter Converter { get; private set; }

        /// <summary>
        /// The conversion zone.
        /// </summary>
        public ConversionZone Zone { get; private set; }

        /// <summary>
        /// Creates a new <see cref="ConversionPair"/> instance.
        /// </summary>
        /// <param name="zone">The conversion zone.</param>
        /// <param name="converter">The conversion converter.</param>
        public ConversionPair(ConversionZone zone, ConversionConverter converter)
        {
            Zone = zone;
            Converter = converter;
        }
    }
}
