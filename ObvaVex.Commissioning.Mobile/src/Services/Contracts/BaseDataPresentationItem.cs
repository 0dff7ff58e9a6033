/*
 * Wraps one timestamped value with its data kind and units and exposes it in display form. The
 * converted value and the unit symbol follow the same rule: an ISAI unit, when set, takes
 * precedence over the plain unit of measure. GetConvertedDoubleValue first converts the raw union
 * through the chosen conversion service, and GetDoubleValue then reads the field that matches the
 * data kind as a double.
 */
using System;
using Pribero.Compiler.DataModel;
using ObvaVex.Commissioning.Services;
using ObvaVex.Targeting;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
	/// <summary>
	/// Base class for data visual presentation.
	/// </summary>
	public abstract class BaseDataPresentationItem
	{
		/// <summary>
		/// The conversion service.
		/// </summary>
		public static ConversionService ConversionService => _conversionService ?? (_conversionService = IoC.Instance.Resolve<ConversionService>());

		/// <summary>
		/// Stays null until ConversionService is first read, then holds the instance resolved from
		/// the container for all later reads.
		/// </summary>
		private static ConversionService _conversionService;

		/// <summary>
		/// Gets the value converted to the display unit of measure.
		/// </summary>
		/// <value>The converted value.</value>
		public double? ConvertedDoubleValue => GetConvertedDoubleValue(Value, DataKind, UoM, ISAI_UoM);

		/// <summary>
		/// Gets or sets the date of the data presentation.
		/// </summary>
		/// <value>The date.</value>
		public virtual DateTime Date { get; set; }

		/// <summary>
		/// Gets or sets the ISAI Unit of Measure.
		/// </summary>
		public virtual ISAI_VarUoMT? ISAI_UoM { get; set; }

		/// <summary>
		/// Gets or sets the unit of measure.
		/// </summary>
		public virtual UnitOfMeasure UoM { get; set; }

		/// <summary>
		/// Gets or sets the kind of data.
		/// </summary>
		public virtual DataKind DataKind { get; set; }

		/// <summary>
		/// Gets the local date of the data presentation.
		/// </summary>
		public DateTime LocalDate => Date.ToLocalTime();

		/// <summary>
		/// Gets the value of the Data Point.
		/// </summary>
		/// <value>The value.</value>
		public virtual ValueUnion? Value { get; }

		/// <summary>
		/// Gets value indicating if the data is of Boolean type.
		/// </summary>
		/// <value><c>true</c> if this instance is boolean; otherwise, <c>false</c>.</value>
		public bool IsBoolean => DataKind == DataKind.BOOL;

		/// <summary>
		/// Gets value indicating if the data is of Integer type.
		/// </summary>
		/// <value><c>true</c> if this instance is int; otherwise, <c>false</c>.</value>
		public bool IsInteger => DataKind.MatchWith(DataKind.ALL_INT);

		/// <summary>
		/// Gets the unit of measure symbol.
		/// </summary>
		public string UomSymbol =>  ISAI_UoM is null ? 
			ConversionService.GetSymbol(UoM) : 
			ISAIConversionService.GetConvertedSymbol(ISAI_UoM);

		/// <summary>
		/// Initializes a new instance of the <see cref="BaseDataPresentationItem"/> class.
		/// </summary>
		/// <param name="date">Date.</param>
		/// <param name="value">Value.</param>
		/// <param name="dataKind">Kind of data.</param>
		public BaseDataPresentationItem(DateTime date, ValueUnion? value, DataKind dataKind, UnitOfMeasure uom, ISAI_VarUoMT? isai_uom)
		{
			Date = date;
			DataKind = dataKind;
			// Value has no setter, so this constructor is the only place where the base value is
			// assigned.
			Value = value;
			UoM = uom;
			ISAI_UoM = isai_uom;
		}

		/// <summary>
		/// Gets the converted value.
		/// </summary>
		/// <param name="value">Value.</param>
		/// <param name="uom">Unit of measure.</param>
		/// <returns>The value.</returns>
		public static double? GetConvertedDoubleValue(ValueUnion? value, DataKind dataKind, UnitOfMeasure uom, ISAI_VarUoMT? isai_uom)
		{
			// A missing value returns null before any conversion runs, so the shared conversion
			// service is not resolved for it.
			if (!value.HasValue)
				return default;

			// A non-null ISAI unit chooses the ISAI conversion and ignores uom, the same choice
			// UomSymbol makes, so the number and the symbol shown always agree.
			return GetDoubleValue(isai_uom is null ? 
				ConversionService.ConvertValueFrom(value.Value, dataKind, uom) :
				ISAIConversionService.ConvertValueFrom(value.Value, dataKind, isai_uom), dataKind);
		}

		/// <summary>
		/// Gets the value as a double.
		/// </summary>
		private static double? GetDoubleValue(ValueUnion? value, DataKind dataKind)
		{
			// The union field is read by kind: BOOL true gives 1 and false gives 0, signed kinds
			// read LINT, unsigned kinds read ULINT, and REAL and LREAL read their own fields. Any
			// other kind, or a null union, gives null.
			if (dataKind == DataKind.BOOL)
				return value.HasValue ? value.Value.BOOL ? 1d : 0d : default;
			else if (dataKind.MatchWith(DataKind.ALL_SINT))
				return value?.LINT;
			else if (dataKind.MatchWith(DataKind.ALL_UINT))
				return value?.ULINT;
			else if (dataKind.MatchWith(DataKind.REAL))
				return value?.REAL;
			else if (dataKind.MatchWith(DataKind.LREAL))
				return value?.LREAL;
			else
				// unknown data kind, return null
				return default;
		} 
	}
}
