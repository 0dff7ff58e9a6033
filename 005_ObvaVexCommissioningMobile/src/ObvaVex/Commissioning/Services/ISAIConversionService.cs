using ObvaVex.Targeting;
using Pribero.Compiler.DataModel;

namespace ObvaVex.Commissioning.Services
{
    /// <summary>
    /// Converts the values of the ISAI variables (c.pCO devices) to the unit system chosen by the user.
    /// </summary>
    /// <remarks>
    /// The ISAI units and their conversions come with the ISAI file of the device: until they are loaded, the
    /// values are shown in the unit the device gives them.
    /// </remarks>
    public static class ISAIConversionService
    {
        #region Methods

        /// <summary>
        /// Gets the symbol of the unit a value of the ISAI unit indicated is shown in.
        /// </summary>
        /// <param name="uom">ISAI unit of measure of the device value.</param>
        /// <returns>The symbol, empty for a dimensionless value.</returns>
        public static string GetConvertedSymbol(ISAI_VarUoMT? uom)
        {
            return uom is null || uom == ISAI_VarUoMT.ISAI_VarUoM_adim ? string.Empty : uom.ToString();
        }

        /// <summary>
        /// Converts a device value of the ISAI unit indicated to the unit shown.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <param name="dataKind">Data kind of the value.</param>
        /// <param name="uom">ISAI unit of measure of the value.</param>
        /// <returns>The value in the unit shown.</returns>
        public static ValueUnion ConvertValueFrom(ValueUnion value, DataKind dataKind, ISAI_VarUoMT? uom)
        {
            return value;
        }

        #endregion
    }
}
