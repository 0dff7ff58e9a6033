using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObvaVex.Targeting
	{
	/// <summary>
	/// A composite unit of measure.
	/// </summary>
	public sealed class CompositeUnitOfMeasure : UnitOfMeasure
		{
		
		#region Fields
		#endregion
		
		#region Properties
		
		public override bool IsComposite {get {return true;}}
		
		public IEnumerable<BasicUnitOfMeasure> Units {get {return units;}}
		
		/// <summary>
		/// Inner collection of units. A composite unit is composed
		/// by an arbitrary number of basic units that share a common unit of measure time.
		/// </summary>
		private IList<BasicUnitOfMeasure> units;

		#endregion
		
		#region Constructors and destructors
		public CompositeUnitOfMeasure(params BasicUnitOfMeasure[] units)
			{this.units = units;}

		public CompositeUnitOfMeasure(IList<BasicUnitOfMeasure> units)
			{this.units = units;}
		
		#endregion
		
		#region Access methods
		
		public override UnitOfMeasure Clone(int degree)
			{
			List<BasicUnitOfMeasure> list = new List<BasicUnitOfMeasure>();
			foreach (BasicUnitOfMeasure it in this.Units)
				list.Add((BasicUnitOfMeasure) it.Clone(it.Degree * degree));
			return new CompositeUnitOfMeasure(list);
			}

		public override bool Equals(UnitOfMeasure other)
			{return Match(other);}
		
		public override bool Match(UnitOfMeasure other)
			{
			CompositeUnitOfMeasure o = other as CompositeUnitOfMeasure;
			if (o == null || o.units.Count != this.units.Count)
				return false;
			
			if (o == this)
				return true;
						
			foreach (BasicUnitOfMeasure unit in o.units)
				{
				// Matches a unit with the same base unit.
				if (this.units.FirstOrDefault(item => item.MatchBase(unit)) == null)
					return false;
				}
			
			return true;
			}
		
		public override bool MatchBase(UnitOfMeasure other)
			{return Match(other);}

		protected override string ToText()
			{
			StringBuilder text = new StringBuilder();
			List<BasicUnitOfMeasure> numerator = Units.Where(item => item.Degree >0).ToList();
			List<BasicUnitOfMeasure> denominator = Units.Where(item => item.Degree <0).ToList();

			if (numerator.Count >0)
				text.Append(string.Join("_", numerator.Select(item => item.Id)));
			else
				text.Append("ONE");

			if (denominator.Count >0)
				{
				text.Append(PerSeparator);
				text.Append(string.Join("_", denominator.Select(item => item.Id)));
				}
			
			return text.ToString();
			}
		
		/// <summary>
		/// Subtract all sub-units with the units indicated.
		/// </summary>
		/// <returns>A single unit or a new object with a subset list of the original sub-units.</returns>
		public UnitOfMeasure SubtractUnits(IEnumerable<BasicUnitOfMeasure> toUnits)
			{
			List<BasicUnitOfMeasure> unitList = new List<BasicUnitOfMeasure>();
			bool bMatched = false;
			
			foreach (BasicUnitOfMeasure unit in this.Units)
				{
				BasicUnitOfMeasure matched = toUnits.FirstOrDefault(item => item.Match(unit));
				if (matched != null)
					{
					bMatched = true;
					int iExponent = Math.Min(matched.Degree, unit.Degree);
					if (iExponent != matched.Degree)
						unitList.Add((BasicUnitOfMeasure) matched.Clone(iExponent));
					}
				else
					unitList.Add(unit);
				}

			if (!bMatched)
				return this;

			// Returns a single unit.			
			if (unitList.Count >1)
				return new CompositeUnitOfMeasure(unitList);
			
			return unitList.FirstOrDefault();
			}
		
		#endregion
		
		#region Helper methods		
		#endregion
		}

	}
