/*
 * Holds one zone's converters and finds one by unit, building a lookup dictionary for each
 * direction on first use. GetConverterFrom keys the stored converters by source unit id, while
 * GetConverterTo keys reversed copies by their new target, so a stored A-to-B converter answers a
 * request to convert into A. Both lookups try the full unit id first, then the Unit of a basic
 * unit or of each part of a composite, and return null if nothing matches.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ObvaVex.Targeting
{
    /// <summary>
    /// Represents a conversion zone.
    /// </summary>
    public sealed class ConversionZone
    {
        #region Fields

        /// <summary>
        /// Caches keyed by unit id, null until the first lookup in each direction; once built they
        /// are not rebuilt if Converters is replaced.
        /// </summary>
        private Dictionary<string, ConversionConverter> convertersFromTable;
        private Dictionary<string, ConversionConverter> convertersToTable;

        #endregion

        #region XML Accessors

        /// <summary>
        /// Zone name.
        /// </summary>
        [XmlAttribute]
        public string Id { get; set; }

        /// <summary>
        /// Zone value.
        /// </summary>
        [XmlAttribute]
        public int Value { get; set; }

        /// <summary>
        /// Converters.
        /// </summary>
        [XmlArrayItem("Converter", IsNullable = false)]
        public ConversionConverter[] Converters { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Gets a converter that converts from a specific source unit.
        /// </summary>
        /// <param name="fromUnit">The source unit.</param>
        public ConversionConverter GetConverterFrom(UnitOfMeasure fromUnit)
        {
            ConversionConverter converter;
            // Dictionary.Add throws ArgumentException if two converters share a source id, and a
            // null Converters array throws when iterated.
            if (convertersFromTable == null)
            {
                var dict = new Dictionary<string, ConversionConverter>();

                foreach (var item in Converters)
                {
                    dict.Add(item.FromUnitId, item);
                }

                convertersFromTable = dict;
            }

            // An exact match on the full id wins over any fallback.
            if (convertersFromTable.TryGetValue(fromUnit.Id, out converter))
            {
                return converter;
            }
            else if (fromUnit.IsComposite)
            {
                var compositeUnit = (CompositeUnitOfMeasure)fromUnit;

                // The first part in Units order with a matching converter is returned.
                foreach (var u in compositeUnit.Units)
                {
                    if (convertersFromTable.TryGetValue(u.Unit, out converter))
                    {
                        return converter;
                    }
                }
            }
            else
            {
                var basicUnit = (BasicUnitOfMeasure)fromUnit;
                if (convertersFromTable.TryGetValue(basicUnit.Unit, out converter))
                {
                    return converter;
                }
            }

            // Returns null when neither the full id nor any fallback key matches.
            return null;
        }

        /// <summary>
        /// Gets a converter that converts to a specific target unit.
        /// </summary>
        /// <param name="toUnit">The target unit.</param>
        public ConversionConverter GetConverterTo(UnitOfMeasure toUnit)
        {
            ConversionConverter converter;
            if (convertersToTable == null)
            {
                var dict = new Dictionary<string, ConversionConverter>();

                // Reverse swaps the units, so each key here is the original source id; a Factor of
                // 2 with Offset 10 becomes Factor 0.5 with Offset -5.
                foreach (var item in Converters.Select(item => item.Reverse()))
                {
                    // Duplicate target ids throw, as in the source table.
                    dict.Add(item.ToUnitId, item);
                }

                convertersToTable = dict;
            }

            if (convertersToTable.TryGetValue(toUnit.Id, out converter))
            {
                return converter;
            }
            else if (toUnit.IsComposite)
            {
                var compositeUnit = (CompositeUnitOfMeasure)toUnit;

                foreach (var u in compositeUnit.Units)
                {
                    if (convertersToTable.TryGetValue(u.Unit, out converter))
                    {
                        return converter;
                    }
                }
            }
            else
            {
                var basicUnit = (BasicUnitOfMeasure)toUnit;
                if (convertersToTable.TryGetValue(basicUnit.Unit, out converter))
                {
                    return converter;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the string representation of the conversion zone.
        /// </summary>
        public override string ToString()
        {
            // Returns Id, the zone name.
            return Id;
        }

        #endregion
    }
}
