/*
 * Exercises DefaultConversions.TryConvert in both directions between Celsius and Fahrenheit. It
 * also checks an unconvertible unit pair, and the overflow raised when a value exceeds a UINT
 * parameter's range.
 */
using System;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Targeting;
using Xunit;

namespace ObvaVex.Tests.Workspace
{
    public class SavedValuesTests
    {
        [Fact]
        public void SavedValues_ConvertThroughAZoneConverterEitherWayAndRefuseABitMaskTooWideForTheKind()
        {
            UnitOfMeasure celsius = UnitOfMeasure.Parse("DEGREE_CELSIUS"), fahrenheit = UnitOfMeasure.Parse("DEGREE_FAHRENHEIT");
            var mask = new Parameter(new ParameterData("Mask") { DataKind = DataKind.UINT });

            // TryConvert returns the unit it actually converted to; 100 °C gives 212 °F.
            Assert.Equal(fahrenheit, DefaultConversions.TryConvert(celsius, 100, fahrenheit, out float converted));
            Assert.Equal(212, converted);
            Assert.Equal(celsius, DefaultConversions.TryConvert(fahrenheit, 212, celsius, out converted));
            Assert.Equal(100, converted);
            // With no conversion between Celsius and volts, it returns null and leaves the input
            // value 5 in the output.
            Assert.Null(DefaultConversions.TryConvert(celsius, 5, UnitOfMeasure.Parse("VOLT"), out converted));
            Assert.Equal(5, converted);
            // 65536 is one past the UINT maximum of 65535.
            Assert.Throws<OverflowException>(() => mask.DataValue.SetValue("65536"));
        }
    }
}
