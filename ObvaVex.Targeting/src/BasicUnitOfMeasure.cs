/*
 * Represents one unit, optionally scaled by a power-of-ten prefix and raised to a degree. Its text
 * is built by ToText and cached through the base Id property. Instances cannot change after
 * construction, so Clone is how a different degree is obtained. The comparisons loosen in steps:
 * Equals checks unit, multiplier power and degree; Match drops the degree; MatchBase keeps only
 * the unit.
 */
using System;
using System.Xml.Serialization;

namespace ObvaVex.Targeting
	{
	/// <summary>
	/// A basic unit of measure for IEC conversion.
	/// </summary>
	public sealed class BasicUnitOfMeasure : UnitOfMeasure
		{
		#region Properties

		/// <summary>
		/// Exponent of the unit; a negative value marks a denominator term, and 0 renders as NONE.
		/// </summary>
		public int Degree {get; private set;}
		public int MultiplierPower {get; private set;}
		
		public string MultiplierPrefix {get; private set;}
		
		public string Unit {get; private set;}
		public string UnitRef {get; private set;}
		
		#endregion
		
		#region Constructors		
		/// <param name="unit">Unit.</param>
		/// <param name="refUnit">Referenced unit.</param>
		/// <param name="multiplierPrefix">Multiplier prefix.</param>
		/// <param name="multiplierPower">Power of ten of the multiplier text prefix. For example thousand = 3, micro = -6</param>
		/// <param name="degree">Exponent. For example, 2 for square (2 degrees).</param>
		public BasicUnitOfMeasure(string unit, string refUnit, string multiplierPrefix = "", int multiplierPower = 0, int degree = 1)
			{
			Unit = unit;
			UnitRef = refUnit;
			MultiplierPrefix = multiplierPrefix;
			MultiplierPower = multiplierPower;
			Degree = degree;
			}
		#endregion
		
		#region Access methods

		public override UnitOfMeasure Clone(int degree)
			{
			return new BasicUnitOfMeasure(Unit, UnitRef, MultiplierPrefix, MultiplierPower, degree);
			}
		
		public override bool Equals(UnitOfMeasure other)
			{
			BasicUnitOfMeasure o = other as BasicUnitOfMeasure;
			if (o == null || o.Degree != this.Degree)
				return false;
			return Match(other);
			}
		
		public override bool Match(UnitOfMeasure other) 
			{
			BasicUnitOfMeasure o = other as BasicUnitOfMeasure;
			if (o == null)
				return false;
			// UnitRef and the prefix text are not compared, so two units with the same power but
			// different prefix strings still match.
			if (o.Unit != this.Unit || o.MultiplierPower != this.MultiplierPower)
				return false;

			return true;
			}
		
		public override bool MatchBase(UnitOfMeasure other) 
			{
			BasicUnitOfMeasure o = other as BasicUnitOfMeasure;
			if (o == null)
				return false;
			if (o.Unit != this.Unit)
				return false;
			return true;
			}
		
		public override string ToString()
			{
			if (Degree >= 1)
				return base.ToString();
			
			// A negative degree renders as a reciprocal, e.g. degree -2 over METRE gives
			// ONE_PER_SQUARE_METRE.
			return "ONE" + PerSeparator + base.ToString();
			}

		#endregion

		#region Helper methods
		
		protected override string ToText()
			{
			if (Degree == 0)
				return "NONE";
			
			string unit = Unit;
			
			// Multiplier.
			if (MultiplierPower != 0)
				unit = MultiplierPrefix + unit;
			
			// Degree.
			int exponent = Math.Abs(Degree);
			// The sign is dropped here: degree 2 gives SQUARE_, 3 gives CUBIC_, and 4 or more
			// falls back to a suffix, e.g. METRE_POW_4.
			if (exponent != 1 )
				{
				if (exponent < DegreePrefix.Length)
					unit = DegreePrefix[exponent] + unit;
				else
					unit = unit + "_POW_" + exponent;
				}
			
			return unit;
			}

		#endregion
		}

	}
