/*
 * Persists one logged variable reading as a SQLite row by mapping the base presentation item's
 * typed members onto storable columns. The date is kept as whole seconds since
 * DateAndTime.MinValue in EpochSec plus leftover ticks in Ticks, and these two and Date rewrite
 * each other when set. Value is re-parsed from TextValue, the unit goes into one string holding
 * either an ISAI code or a UnitOfMeasure id, and DataKind is stored as DK. Members marked Ignore
 * are left out of the table and rebuilt from these columns.
 */
using System;
using Pribero.Compiler.DataModel;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Services;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Targeting;
using SQLite;

namespace ObvaVex.Commissioning.Mobile.Services
{
    public class LogItem : BaseDataPresentationItem
    {
        MultistateService multistateService;
        /// <summary>
        /// Hides the base member and resolves the service from the container on first access.
        /// </summary>
        public new MultistateService MultistateService
        {
            get
            {
                if(multistateService is null) 
                    multistateService = IoC.Instance.Resolve<MultistateService>(); 

                return multistateService;                
            }
        }

        /// <summary>
        /// Zero until SQLite assigns a key on insert; LogsDatabase.SaveItemAsync relies on that to
        /// choose between insert and update.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int LogType { get; set; }

        uint epochSec;
        public uint EpochSec
        {
            get => epochSec;
            set
            {
                epochSec = value;
                // Rebuilt from both parts, so the full date comes out whichever column is loaded
                // last.
                date = DateAndTime.MinValue.AddSeconds(epochSec).AddTicks(ticks);
            }
        }

        long ticks;
        public long? Ticks
        {
            get => ticks;
            set
            {
                // A null ticks column means no sub-second part.
                ticks = value ?? 0;
                date = DateAndTime.MinValue.AddSeconds(epochSec).AddTicks(ticks);
            }
        }

		#region Strings

        private DateTime date = DateAndTime.MinValue;
		[Ignore]
		public override DateTime Date
 		{
 			get => date;
            set
            {
                date = value;

                epochSec = (uint)DateAndTime.ToSeconds(date);
                // Keeps the part under one second in ticks; a date 0.25 s past a whole second
                // stores 2,500,000.
                ticks = date.Ticks % TimeSpan.TicksPerSecond;
            }
		}

        public string TimeStampString => LocalDate.ToString(DateUtils.DateTimeFormat);

        public string VarName { get; set; }

        [Ignore]
        public string Label { get; set; }

        /// <summary>
        /// Multistate variables show an enumeration label, so no unit is shown for them.
        /// </summary>
        public bool ShowUoMString => !MultistateService.HasMultistate(VarName);

        public string TextValue { get; set; }

        [Ignore]
        public override ValueUnion? Value
        {
            get
            {
                // A non-blank string from TryParseValue is taken as a parse failure and gives
                // null.
                if (!string.IsNullOrWhiteSpace(DataTypeConverter.TryParseValue(TextValue, DataKind, out ValueUnion parsedValue)))
                    return null;

                return parsedValue;
            }
        }

        public string UoMString
        {
            // The ISAI code takes precedence and is written as its number.
            get => ISAI_UoM != null ? ((ulong)ISAI_UoM).ToString() : UoM?.Id;
            set
            {
                // A numeric string such as "42" becomes ISAI code 42 and clears UoM; anything else
                // is parsed as a UnitOfMeasure and clears the code, so only one is ever set.
                if (ulong.TryParse(value, out ulong uomJson))
                {
                    ISAI_UoM = (ISAI_VarUoMT)uomJson;
                    UoM = null;
                }
                else
                {
                    UoM = UnitOfMeasure.Parse(value);
                    ISAI_UoM = null;
                }
            }
        }

        [Ignore]
        public override UnitOfMeasure UoM { get => base.UoM; set => base.UoM = value; }

        [Ignore]
        public override ISAI_VarUoMT? ISAI_UoM { get => base.ISAI_UoM; set => base.ISAI_UoM = value; }

        public uint DK
        {
            get => (uint)DataKind;
            set => DataKind = (DataKind)value;
        }

        [Ignore]
		public override DataKind DataKind { get => base.DataKind; set => base.DataKind = value; }

        public string ConvertedTextValue
        {
            get
            {
                // Multistate values map their integer reading to an enum label; floating kinds
                // show one decimal (2.46 becomes "2.5"), other kinds none.
                if (MultistateService.HasMultistate(VarName))
                    return MultistateService.GetEnumFromValue(VarName, Value?.LINT.ToString() ?? string.Empty, this.DataKind);
                else if (DataKind == DataKind.DK_SINGLE || DataKind == DataKind.DK_DOUBLE)
                    return string.Format("{0:F1}", ConvertedDoubleValue);
                else
                    return string.Format("{0:F0}", ConvertedDoubleValue);                
            }
        }

        public string DeviceUUID { get; set; }

        public string LogId { get; set; }

        public string LogName { get; set; }

		#endregion Strings

        #region Constructors

        /// <summary>
        /// The parameterless constructor lets SQLite create instances when reading rows.
        /// </summary>
        public LogItem() : base(default(DateTime), null, default(DataKind), null, null)
        {
        }

        public LogItem(DateTime date, ValueUnion? value, DataKind dataKind, UnitOfMeasure uom, ISAI_VarUoMT? isai_uom) : base(date, value, dataKind, uom, isai_uom)
        {
            // Keeps the value as text, the form stored in the table.
            TextValue = value?.ToText(DataKind);
        }
        #endregion
    }
}
