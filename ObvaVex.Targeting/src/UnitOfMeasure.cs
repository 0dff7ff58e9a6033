/*
 * Defines the shared base for units of measure and turns identifier text such as SQUARE_KILOMETRE
 * or KILOMETRE_PER_HOUR into basic or composite units. Parse strips a degree prefix, then a
 * multiplier prefix, and looks up the rest in ConversionInfo.Default.Units. A _PER_ splits the
 * text into a numerator and a denominator whose degree is negated. Subclasses supply ToText and
 * the comparisons, and the text is cached in Id on first read. Simplify cancels sub-units that two
 * composite units have in common.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvaVex.Targeting
	{
	/// <summary>
	/// This class defines a unit of measure.
	/// </summary>
	public abstract class UnitOfMeasure : IEquatable<UnitOfMeasure>
		{

		#region Fields
		protected const string PerSeparator = "_PER_";
		
		/// <summary>
		/// Filled on the first read of Id and never reset afterwards.
		/// </summary>
		private string id = null;
		
		#endregion

		#region Properties
		/// <summary>
		/// Maps each multiplier prefix to its power of ten, built on first access.
		/// </summary>
		protected static Dictionary<string, int> PrefixMultipliers
			{
			get
				{
				if (prefixMultipliers == null)
					{
					prefixMultipliers = new Dictionary<string, int>();
					prefixMultipliers.Add("PICO", -12);
					prefixMultipliers.Add("NANO", -9);
					prefixMultipliers.Add("MICRO", -6);
					prefixMultipliers.Add("MILLI", -3);
					prefixMultipliers.Add("CENTI", -2);
					prefixMultipliers.Add("DECI", -1);
					prefixMultipliers.Add("DECA", 1);
					prefixMultipliers.Add("HECTO", 2);
					prefixMultipliers.Add("KILO", 3);
					prefixMultipliers.Add("MEGA", 6);
					prefixMultipliers.Add("GIGA", 9);
					prefixMultipliers.Add("TERA", 12);
					prefixMultipliers.Add("THOUSANDTHS_", -3);
					prefixMultipliers.Add("CENTS_", -2);
					prefixMultipliers.Add("TENTHS_", -1);
					prefixMultipliers.Add("DOZENS_", 1);
					prefixMultipliers.Add("HUNDREDTHS_", 2);
					prefixMultipliers.Add("THOUSANDS_", 3);
					}
				return prefixMultipliers;
				}
			}
		
		/// <summary>
		/// Reference identifier of the unit of measure.
		/// For example: ampere, kilovolt.
		/// </summary>
		public string Id
			{
			get 
				{
				return id ?? (id = ToText());
				}
			}
		
		public virtual bool IsComposite
			{
			get {return false;}
			}
		
		/// <summary>
		/// Indexed by exponent, so entries 0 and 1 are empty and Parse never matches them.
		/// </summary>
		protected static readonly string[] DegreePrefix = new string[4] { "", "", "SQUARE_", "CUBIC_" };

		private static Dictionary<string, int> prefixMultipliers = null;

		#endregion
		
		#region Constructors and destructors
		public UnitOfMeasure()
			{}
		#endregion
		
		#region Access methods
				
		public static UnitOfMeasure Parse(string text)
			{
			if (text == null)
				text = string.Empty;
			
			UnitOfMeasure unit = null;
			
			// Find the '_PER_' nomenclature.
			int iIndex = text.IndexOf(PerSeparator);
			if (iIndex >=0)
				{
				// Composite unit.
				BasicUnitOfMeasure unitTo = (BasicUnitOfMeasure) Parse(text.Substring(0, iIndex));
				int iStartFrom = iIndex + PerSeparator.Length;
				BasicUnitOfMeasure unitFrom = (BasicUnitOfMeasure) Parse(text.Substring(iStartFrom, text.Length - iStartFrom));
				// An unknown unit on either side yields null. The denominator is cloned with its
				// degree negated, so KILOMETRE_PER_HOUR gives KILOMETRE at degree 1 and HOUR at
				// degree -1.
				if (unitTo!=null && unitFrom!=null)
					unit = new CompositeUnitOfMeasure(unitTo, (BasicUnitOfMeasure) unitFrom.Clone(-unitFrom.Degree));
				}
			else
				{
				// Basic unit.
				
				// Exponent.
				int exponent = 1;
				for (int i=0; i<DegreePrefix.Length; i++)
					{
					if (!string.IsNullOrEmpty(DegreePrefix[i]) && text.StartsWith(DegreePrefix[i]))
						{
						text = text.Substring(DegreePrefix[i].Length);
						exponent = i;
						break;
						}
					}
				
				// Multiplier prefix.	
				int power = 0;
				string prefix = "";
				foreach (KeyValuePair<string, int> it in PrefixMultipliers)
					{
					// The first key that the text starts with wins, and what follows it must be a
					// known unit id; e.g. KILOMETRE leaves METRE with power 3.
					if (!string.IsNullOrEmpty(it.Key) && text.StartsWith(it.Key))
						{
						text = text.Substring(it.Key.Length);
						power = it.Value;
						prefix = it.Key;
						break;
						}
					}
				
				// Unit.
				ConversionUnit convUnit = ConversionInfo.Default.Units.FirstOrDefault(u => u.Id == text);
				// Returns null when the remaining text is not a known unit id.
				if (convUnit!=null)
					unit = new BasicUnitOfMeasure(convUnit.Id, convUnit.RefId, prefix, power, exponent);
				}
			
			return unit;
			}

		/// <summary>
		/// Compares two units of measure removing common sub-units.
		/// </summary>
		public static void Simplify(ref UnitOfMeasure from, ref UnitOfMeasure to)
			{
			if (from.IsComposite && to.IsComposite)
				{
				CompositeUnitOfMeasure cFrom = from as CompositeUnitOfMeasure;
				CompositeUnitOfMeasure cTo = to as CompositeUnitOfMeasure;
				
				// Both calls use the captured originals, so the second subtraction still sees the
				// full from units. Each result may become a single basic unit, or null when
				// nothing remains.
				from = cFrom.SubtractUnits(cTo.Units);
				to = cTo.SubtractUnits(cFrom.Units);
				}
			}
		
		/// <summary>
		/// Converts the unit of measure to its literal representation.
		/// </summary>
		/// <returns>The literal representation.</returns>
		public override string ToString() 
			{
			return Id;
			}

		#endregion
		
		#region Abstract methods
		
		public abstract bool Equals(UnitOfMeasure other);
		public abstract bool Match(UnitOfMeasure other);
		public abstract bool MatchBase(UnitOfMeasure other);
		
		public abstract UnitOfMeasure Clone(int degree);
		
		protected abstract string ToText();
		
		#endregion		
		
		}

	
	}
