namespace ObvaVex.Targeting
{
    /// <summary>
    /// Translations of the units of measure of the devices.
    /// </summary>
    public static class TargetingEnumsTranslations
    {
        /// <summary>
        /// Gets the unit a device of a category gives a value of a unit in: the unit the conversion zone of the category converts it to, or the unit itself.
        /// </summary>
        /// <param name="unit">Unit of the value.</param>
        /// <param name="category">Category of the device (value of its conversion zone).</param>
        public static UnitOfMeasure GetUnitTranslation(UnitOfMeasure unit, int category)
        {
            return unit == null ? null : UnitScale.GetZone(category)?.GetConverterFrom(unit)?.ToUnit ?? unit;
        }
    }
}
