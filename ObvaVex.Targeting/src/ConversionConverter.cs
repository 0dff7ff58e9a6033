using System;
using System.Xml.Serialization;

namespace ObvaVex.Targeting
{
    /// <summary>
    /// Represents a converter between two units.
    /// </summary>
    public sealed class ConversionConverter : IEquatable<ConversionConverter>
    {
        #region Fields

        private string fromUnitId;
        private UnitOfMeasure fromUnit;
        private string toUnitId;
        private UnitOfMeasure toUnit;

        #endregion

        #region Accessors

        /// <summary>
        /// Gets converter's identifier.
        /// </summary>
        [XmlIgnore]
        public string Id => GetConverterId(FromUnitId, ToUnitId);

        /// <summary>
        /// The identifier of the unit from which to convert.
        /// </summary>
        [XmlElement("FromUnit")]
        public string FromUnitId {
            get => FromUnit.Id;
            set => fromUnitId = value;
        }

        /// <summary>
        /// The unit from which to convert.
        /// </summary>
        [XmlIgnore]
        public UnitOfMeasure FromUnit {
            get {
                if (fromUnit == null)
                {
                    fromUnit = UnitOfMeasure.Parse(fromUnitId);
                }

                return fromUnit;
            }
            private set => fromUnit = value;
        }

        /// <summary>
        /// The identifier of the unit to which to convert.
        /// </summary>
        [XmlElement("ToUnit")]
        public string ToUnitId {
            get => ToUnit.Id;
            set => toUnitId = value;
        }

        /// <summary>
        /// The unit to which to convert.
        /// </summary>
        [XmlIgnore]
        public UnitOfMeasure ToUnit {
            get {
                if (toUnit == null)
                {
                    toUnit = UnitOfMeasure.Parse(toUnitId);
                }

                return toUnit;
            }
            private set => toUnit = value;
        }

        /// <summary>
        /// Whether the <see cref="Factor"/> field is specified.
        /// </summary>
        public bool FactorSpecified {
            get => Factor != 0;
            set => Factor = value ? Factor : 0;
        }

        /// <summary>
        /// The factor applied when converting.
        /// </summary>
        public double Factor { get; set; }

        /// <summary>
        /// The offset applied when converting.
        /// </summary>
        public double Offset { get; set; }

        #endregion

        /// <summary>
        /// Creates a new <see cref="ConversionConverter"/> instance.
        /// </summary>
        public ConversionConverter()
        {
        }

        /// <summary>
        /// Creates a new <see cref="ConversionConverter"/> instance.
        /// </summary>
        /// <param name="fromUnit">The unit from which to convert.</param>
        /// <param name="toUnit">The unit to which to convert.</param>
        public ConversionConverter(UnitOfMeasure fromUnit, UnitOfMeasure toUnit)
        {
            FromUnit = fromUnit;
            ToUnit = toUnit;
        }

        /// <summary>
        /// Gets a converter identifier based on the specified ids.
        /// </summary>
        /// <param name="fromUnitId">The source unit's id.</param>
        /// <param name="toUnitId">The target unit's id.</param>
        public static string GetConverterId(string fromUnitId, string toUnitId)
        {
            return fromUnitId + "_TO_" + toUnitId;
        }

        /// <summary>
        /// Gets a converter identifier based on the specified units.
        /// </summary>
        /// <param name="fromUnit">The source unit.</param>
        /// <param name="toUnit">The target unit.</param>
        public static string GetConverterId(UnitOfMeasure fromUnit, UnitOfMeasure toUnit)
        {
            string fromUnitId = fromUnit.Id;

            if (!fromUnit.IsComposite)
            {
                var fromBasicUnit = (BasicUnitOfMeasure)fromUnit;

                if (!String.IsNullOrEmpty(fromBasicUnit.UnitRef))
                {
                    fromUnitId = fromBasicUnit.UnitRef;
                }                
            }
            else
            {
                var fromCompositeUnit = (CompositeUnitOfMeasure)fromUnit;

                foreach (var u in fromCompositeUnit.Units)
                {
                    if (!String.IsNullOrEmpty(u.UnitRef))
                    {
                        fromUnitId = fromUnitId.Replace(u.Id, u.UnitRef);
                    }
                }
            }

            string toUnitId = toUnit.Id;

            if (!toUnit.IsComposite)
            {
                var toBasicUnit = (BasicUnitOfMeasure)toUnit;

                if (!String.IsNullOrEmpty(toBasicUnit.UnitRef))
                {
                    toUnitId = toBasicUnit.UnitRef;
                }
            }
            else
            {
                var toCompositeUnit = (CompositeUnitOfMeasure)toUnit;

                foreach (var u in toCompositeUnit.Units)
                {
                    if (!String.IsNullOrEmpty(u.UnitRef))
                    {
                        toUnitId = toUnitId.Replace(u.Id, u.UnitRef);
                    }
                }
            }

            return fromUnitId + "_TO_" + toUnitId;
        }

        #region Methods

        public bool Equals(ConversionConverter other)
        {
            return other != null &&
                   other.FromUnit.Equals(FromUnit) &&
                   other.ToUnit.Equals(ToUnit) &&
                   other.Factor == Factor &&
                   other.Offset == Offset;
        }

        /// <summary>
        /// Gets the string representation of the conversion converter.
        /// </summary>
        public override string ToString()
        {
            return Id;
        }

        /// <summary>
        /// Reverses the converter.
        /// </summary>
        public ConversionConverter Reverse()
        {
            var reversed = new ConversionConverter(ToUnit, FromUnit);

            if (FactorSpecified)
            {
                reversed.Factor = 1 / Factor;
                reversed.Offset = -Offset / Factor;
            }
            else
            {
                reversed.Offset = -Offset;
            }

            return reversed;
        }

        #endregion
    }
}
