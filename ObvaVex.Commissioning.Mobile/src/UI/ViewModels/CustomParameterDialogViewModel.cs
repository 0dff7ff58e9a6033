/*
 * Drives an edit dialog for one Parameter. It picks an input mode from the parameter's data kind,
 * read-only flag and multistate status, seeds the editors from the current value, and writes the
 * edited value back. The constructor builds ValueList for multistate parameters, sets Value, calls
 * SelectContentType to set the mode flags, then parses Value into duration parts, unquoted text or
 * date and time fields. SetVariableFromView reverses this, formatting the editor fields into a
 * string and passing it to the workspace. TapCommand, shared by every list item, runs ExecuteTap
 * to move the selection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Services;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Entities;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class CustomParameterDialogViewModel : NotificableEntity
    {
        private MultistateService multistateService;

        /// <summary>
        /// Resolved from the IoC container on first use and cached in the field.
        /// </summary>
        public MultistateService MultistateService => multistateService ?? (multistateService = IoC.Instance.Resolve<MultistateService>());

        /// <summary>
        /// SelectContentType keeps this and IsNotReadOnly as opposites; both stay false when the
        /// parameter is null.
        /// </summary>
        public bool IsReadOnly { get; set; }

        public bool IsNotReadOnly { get; set; }

        public string Title => Parameter.Name ?? string.Empty;

        public string Description => Parameter.Description ?? string.Empty;

        private string value;
        public string Value
        {
            // Readers never see null; an unset value reads as an empty string.
            get => value ?? string.Empty;
            set => SetProperty(ref this.value, value);
        }

        public OptionAdapter Options { get; set; }

        public Parameter Parameter { get; set; }

        public ManualResetEvent ManualResetEvent { get; }

        public bool IsMinMax { get; set; }

        public string MinMax
        {
            get
            {
                // No limits gives an empty string. Otherwise the converted Min and Max are joined
                // with two dots, so limits of 0 and 100 that convert unchanged show as 0..100.
                if (string.IsNullOrWhiteSpace(Parameter?.Limits))
                {
                    return string.Empty;
                }

                return Parameter.ConvertValue(Parameter.Min?.Value, false) + ".." + Parameter.ConvertValue(Parameter.Max?.Value, false);
            }
        }

        public bool IsNumeric { get; set; }

        public bool IsKeyboardAvailable { get; set; }

        public string UoM => Parameter.ConvertedUoMSymbol ?? string.Empty;

        private bool errorExists;
        public bool ErrorExists
        {
            get => errorExists;
            set
            {
                if (SetProperty(ref errorExists, value))
                {
                    OnPropertyChanged(nameof(ErrorExists));
                }
            }
        }

        private string error;
        public string Error
        {
            get => error ?? string.Empty;
            set => SetProperty(ref error, value);
        }


        public bool IsSelect { get; set; }

        public string MultistateValue => Parameter.MultistateValue ?? string.Empty;

        private List<CustomItem> valueList;
        public List<CustomItem> ValueList
        {
            // When nothing was assigned, each read returns a new empty list, so FindIndex on it
            // gives -1 and ForEach changes nothing lasting.
            get => valueList ?? new List<CustomItem>();
            set => SetProperty(ref valueList, value);
        }

        private int valuePosition;
        public int ValuePosition
        {
            get => valuePosition;
            set
            {
                if (SetProperty(ref valuePosition, value))
                {
                    OnPropertyChanged(nameof(ValuePosition));
                }
            }
        }

        private string okButtonText = ApplicaStrings.Ok;
        public string OkButtonText
        {
            get => okButtonText;
            set
            {
                if (SetProperty(ref okButtonText, value))
                {
                    OnPropertyChanged(nameof(OkButtonText));
                }
            }
        }

        private string cancelButtonText = ApplicaStrings.Cancel;
        public string CancelButtonText
        {
            get => cancelButtonText;
            set
            {
                if (SetProperty(ref cancelButtonText, value))
                {
                    OnPropertyChanged(nameof(CancelButtonText));
                }
            }
        }

        public bool IsBool { get; set; }

        public bool IsText { get; set; }

        public string PlaceholderTextLabel => ApplicaStrings.InsertText;

        public bool IsDuration { get; set; }

        private string day;
        public string Day
        {
            // Unset duration parts read as zeros; the constructor fills them padded, for example
            // Day 001 and Hour 01.
            get => day ?? "0";
            set => SetProperty(ref day, value);
        }

        private string hour;
        public string Hour
        {
            get => hour ?? "00";
            set => SetProperty(ref hour, value);
        }

        private string minute;
        public string Minute
        {
            get => minute ?? "00";
            set => SetProperty(ref minute, value);
        }

        private string second;
        public string Second
        {
            get => second ?? "00";
            set => SetProperty(ref second, value);
        }

        private string millisecond;
        public string Millisecond
        {
            get => millisecond ?? "000";
            set => SetProperty(ref millisecond, value);
        }

        private bool isDate;
        public bool IsDate
        {
            get => isDate;
            set
            {
                if (SetProperty(ref isDate, value))
                {
                    OnPropertyChanged(nameof(IsDate));
                }
            }
        }

        private bool isTime;
        public bool IsTime
        {
            get => isTime;
            set
            {
                if (SetProperty(ref isTime, value))
                {
                    OnPropertyChanged(nameof(IsTime));
                }
            }
        }

        public bool IsDateTime { get; set; }

        /// <summary>
        /// Starts at the time of construction and stays there when the parameter's value cannot be
        /// parsed as a date; ValueTime likewise stays at zero.
        /// </summary>
        private DateTime valueDate = DateTime.Now;
        public DateTime ValueDate
        {
            get => valueDate;
            set
            {
                if (SetProperty(ref valueDate, value))
                {
                    OnPropertyChanged(nameof(ValueDate));
                }
            }
        }

        private TimeSpan valueTime;
        public TimeSpan ValueTime
        {
            get => valueTime;
            set
            {
                if(SetProperty(ref valueTime, value))
                {
                    OnPropertyChanged(nameof(ValueTime));
                }
            }
        }

        /// <summary>
        /// Resolved while the field initializer runs, before the constructor body. The cast throws
        /// InvalidCastException if the resolved workspace is not a MobileWorkspace.
        /// </summary>
        private MobileWorkspace mobileWorkspace = (MobileWorkspace)IoC.Instance.Resolve<WorkspaceDesignerViewModel>();
        private DelegateCommand<CustomItem> tapCommand;
        /// <summary>
        /// Created once and handed to every CustomItem in ValueList, so each row's tap runs
        /// ExecuteTap on this dialog.
        /// </summary>
        public ICommand TapCommand => tapCommand ?? (tapCommand = new DelegateCommand<CustomItem>(ExecuteTap));

        public CustomParameterDialogViewModel(Parameter parameter, ManualResetEvent manualResetEvent)
        {
            Parameter = parameter;

            ManualResetEvent = manualResetEvent;

            // With a null parameter every mode flag stays false and the fields keep their
            // defaults.
            if (Parameter != null)
            {
                if (!string.IsNullOrWhiteSpace(Parameter.MultistateValue))
                {
                    // The list must exist before SelectContentType runs, because that method looks
                    // up ValuePosition in it. The item whose text equals MultistateValue starts
                    // selected.
                    ValueList = new List<string>(MultistateService.GetEnumValues(Parameter)).Select(text => new CustomItem()
                    {
                        Text = text,
                        TapCommand = TapCommand,
                        IsSelected = Parameter.MultistateValue == text,
                    }).ToList();
                    Value = Parameter.MultistateValue ?? Parameter.Data.Value ?? string.Empty;
                }
                else
                {
                    // Falls back from Parameter.Value to MultistateValue, then to Data.Value, then
                    // to an empty string.
                    Value = Parameter.Value ?? Parameter.MultistateValue ?? Parameter.Data.Value ?? string.Empty;
                }

                // Sets the mode flags that every branch below tests, so it must come after Value
                // is set and before those branches.
                SelectContentType();
                
                if (IsDuration)
                {
                    // Splits the stored duration into padded parts. For example, 90061001 ms is
                    // one day, one hour, one minute, one second and one millisecond, giving Day
                    // 001, Hour 01, Minute 01, Second 01 and Millisecond 001. Days above 999 print
                    // with more digits.
                    var time = TimeSpan.FromMilliseconds(Parameter.ValueUnion.Value.TIME.TotalMilliseconds);
                    Day = $"{time.Days:D3}";
                    Hour = $"{time.Hours:D2}";
                    Minute = $"{time.Minutes:D2}";
                    Second = $"{time.Seconds:D2}";
                    Millisecond = $"{time.Milliseconds:D3}";
                }

                if (IsText)
                {
                    // Single quotes at both ends are stripped for editing, so 'abc' edits as abc;
                    // SetVariableFromView adds them back.
                    Value = Value.Trim('\'');
                }
                // Date-time kinds also set IsDate, so this branch keeps the date-only parse below
                // from running. It accepts DateUtils.DateTimeFormat or the dash-joined form
                // yyyy-MM-dd-HH:mm:ss, and on success splits the date and the time of day into
                // separate fields.
                if (IsDateTime)
                {
                    if (DateTime.TryParseExact(
                        Value, new[] { DateUtils.DateTimeFormat, "yyyy-MM-dd-HH:mm:ss" },
                        CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result))
                    {
                        ValueDate = result.Date;
                        ValueTime = result.TimeOfDay;
                    }
                }
                else
                {
                    if (IsTime)
                    {
                        // Parses with the current culture; a failure leaves ValueTime at zero.
                        if (TimeSpan.TryParse(Value, out TimeSpan result))
                        {
                            ValueTime = result;
                        }
                    }
                    if (IsDate)
                    {
                        if (DateTime.TryParseExact(
                        Value, new[] { DateUtils.DateTimeFormat, "yyyy-MM-dd" },
                        CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result))
                        {
                            ValueDate = result;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Requires a non-null Parameter. Returns without writing anything when the parameter
        /// reports an error on Value, when a multistate list has no selection, or when a duration
        /// part is not a valid short. Otherwise the string built by the last matching mode wins.
        /// </summary>
        public void SetVariableFromView()
        {
            if(!string.IsNullOrWhiteSpace(Parameter.GetPropertyError(nameof(Parameter.Value))))
            {
                return;
            }

            // Value is never null through its getter, so the converted Value is always the
            // starting point and is kept when no later mode applies.
            var newValue = string.Empty;
            if (Value != null)
            {
                newValue = Parameter.ConvertValue(Value, true);
            }

            if (IsText)
            {
                // Wraps the raw, unconverted text in single quotes, so abc is sent as 'abc'.
                newValue = $"'{Value}'";
            }

            if (IsDate)
            {
                DateTime selectedDate = ValueDate;
                newValue = selectedDate.ToString("yyyy-MM-dd");
            }
            // Adds ValueTime to today's midnight and keeps only the clock part, so a span of 25
            // hours would print as 01:00:00.
            if (IsTime)
            {
                DateTime selectedTime = DateTime.Today;
                selectedTime = selectedTime.Add(ValueTime);
                newValue = selectedTime.ToString("HH:mm:ss");
            }
            // Runs after the IsDate block, which is also true for date-time kinds, and overwrites
            // its date-only string; a time of 14:05:09 makes the result end in -14:05:09.
            if (IsDateTime)
            {
                DateTime selectedDate = ValueDate;
                selectedDate = selectedDate.Add(ValueTime);
                newValue = selectedDate.ToString("yyyy-MM-dd-HH:mm:ss");
            }
            // Passes the parameter name and the selected item's text to GetValueFromEnum for the
            // value to write; with no item selected nothing is written.
            if (IsSelect)
            {
                var selectedItem = ValueList.FirstOrDefault(i => i.IsSelected);
                if (selectedItem == null)
                {
                    return;
                }
                newValue = MultistateService.GetValueFromEnum(Parameter.Name, selectedItem.Text);
            }
            if (IsDuration
                && Day != null && Hour != null && Minute != null
                && Second != null && Millisecond != null)
            {
                // Each part must parse as a short, else nothing is written. The TimeSpan
                // constructor carries overflow between units: Day 1, Hour 2, Minute 3, Second 4
                // and Millisecond 5 give 1d2h3m4s5ms, while Minute 75 with the rest zero gives
                // 0d1h15m0s0ms.
                if (!short.TryParse(Day, out short days) || !short.TryParse(Hour, out short hours)
                    || !short.TryParse(Minute, out short minutes) || !short.TryParse(Second, out short seconds)
                    || !short.TryParse(Millisecond, out short milliseconds))
                {
                    return;
                }
                var newDuration = new TimeSpan(
                    days, hours, minutes,
                    seconds, milliseconds);
                newValue = $"{newDuration.Days}d{newDuration.Hours}h{newDuration.Minutes}m{newDuration.Seconds}s{newDuration.Milliseconds}ms";
            }

            mobileWorkspace.SetParameterValue(Parameter, newValue);
        }

        /// <summary>
        /// Editable parameters get the first matching kind in the order numeric, time, date-time,
        /// date, duration, bool, with text as the fallback. Limits add the min-max hint
        /// independently, and date-time kinds relabel the OK button as Next.
        /// </summary>
        private void SelectContentType()
        {
            if (!Parameter.ReadOnly)
            {
                IsNotReadOnly = true;
                IsReadOnly = false;
                if (!string.IsNullOrWhiteSpace(Parameter.Limits))
                {
                    IsMinMax = true;
                }
                if (Parameter.DataKind.MatchWith(DataKind.Float | DataKind.UInt | DataKind.SInt | DataKind.Octet))
                {
                    IsNumeric = true;
                    IsKeyboardAvailable = true;
                }
                else
                if (Parameter.DataKind.MatchWith(DataKind.LocalTime) || Parameter.DataKind.MatchWith(DataKind.TimeOfDay))
                {
                    IsTime = true;
                }
                else
                if (Parameter.DataKind.MatchWith(DataKind.LocalTimeAndDate) || Parameter.DataKind.MatchWith(DataKind.TimeAndDate))
                {
                    IsDate = true;
                    IsDateTime = true;
                    OkButtonText = ApplicaStrings.Next;
                }
                else
                if (Parameter.DataKind.MatchWith(DataKind.Date))
                {
                    IsDate = true;
                }
                else
                if (Parameter.DataKind.MatchWith(DataKind.Duration))
                {
                    IsDuration = true;
                }
                else
                if (Parameter.DataKind.MatchWith(DataKind.Bool))
                {
                    IsBool = true;
                }
                else
                {
                    IsText = true;
                }
                // Multistate parameters switch to the selection list, clearing the text, numeric,
                // keyboard and bool flags but leaving any time, date or duration flag set.
                // ValuePosition becomes the index of MultistateValue in ValueList, or -1 if no
                // item matches.
                if (MultistateService.HasMultistate(Parameter.Name))
                {
                    IsSelect = true;
                    IsText = false;
                    IsNumeric = false;
                    IsKeyboardAvailable = false;
                    IsBool = false;

                    ValuePosition = ValueList.FindIndex(item => item.Text.Equals(MultistateValue));
                }
            }
            else
            {
                // Read-only parameters show as text unless they are plain bool kinds without
                // multistate, which show as bool; IsSelect is never set on this path.
                IsNotReadOnly = false;
                IsReadOnly = true;
                if (MultistateService.HasMultistate(Parameter.Name) || !Parameter.DataKind.MatchWith(DataKind.Bool))
                {
                    IsNumeric = false;
                    IsKeyboardAvailable = false;
                    IsText = true;
                    IsBool = false;
                }
                else
                {
                    IsNumeric = false;
                    IsKeyboardAvailable = false;
                    IsText = false;
                    IsBool = true;
                }
            }
        }

        private void ExecuteTap(CustomItem item)
        {
            // Selects the tapped item and clears every other, so at most one stays selected; an
            // item not in the list clears them all.
            ValueList.ForEach(i => i.IsSelected = (i == item));
        }

        /// <summary>
        /// One option of the multistate list; the constructor gives every item the dialog's shared
        /// TapCommand.
        /// </summary>
        public class CustomItem : NotificableEntity
        {
            public string Text { get; set; }

            private bool isSelected;
            public bool IsSelected
            {
                get => isSelected;
                set => SetProperty(ref isSelected, value);
            }

            public ICommand TapCommand { get; set; }
        }

    }
}
