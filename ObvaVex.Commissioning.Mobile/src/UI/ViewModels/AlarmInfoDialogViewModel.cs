/*
 * Adapts an AlarmInfoModel for a dialog, turning missing fields into display fallbacks so every
 * text property returns a non-null string even when AlarmInfo itself is null.
 */
using System.Threading;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Components.Entities;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class AlarmInfoDialogViewModel : NotificableEntity
    {
        public AlarmInfoModel AlarmInfo { get; }

        public ManualResetEvent ManualResetEvent { get; }

        public string Title
        {
            get
            {
                // Prefers the alarm name, then the code, then an empty string; for example a blank
                // name with code E12 gives E12.
                if(string.IsNullOrWhiteSpace(AlarmInfo?.AlarmName))
                {
                    if (string.IsNullOrWhiteSpace(AlarmInfo?.AlarmCode))
                    {
                        return string.Empty;
                    }

                    return AlarmInfo?.AlarmCode;
                }

                return AlarmInfo?.AlarmName;
            }
        }

        public string Description => AlarmInfo?.Description ?? string.Empty;

        public string DateTimeStartText
        {
            get
            {
                // A blank or missing start time shows as a dash placeholder; the end time below
                // follows the same rule.
                if(string.IsNullOrWhiteSpace(AlarmInfo?.DateTimeStartText))
                {
                    return "- - -";
                }
                return AlarmInfo?.DateTimeStartText;
            }
        }

        public string DateTimeEndText
        {
            get
            {
                if (string.IsNullOrWhiteSpace(AlarmInfo?.DateTimeEndText))
                {
                    return "- - -";
                }
                return AlarmInfo?.DateTimeEndText;
            }
        }

        /// <summary>
        /// True when AlarmInfo is null or its IsActive is false.
        /// </summary>
        public bool HideElement => !(AlarmInfo?.IsActive ?? false);

        /// <summary>
        /// The button stays visible unless PositiveButtonText is set to null or whitespace.
        /// </summary>
        public bool IsPositiveButtonVisible => !string.IsNullOrWhiteSpace(PositiveButtonText);

        public string PositiveButtonText { get; set; } = ApplicaStrings.Ok;

        public AlarmInfoDialogViewModel(AlarmInfoModel alarmInfo, ManualResetEvent manualResetEvent)
        {
            AlarmInfo = alarmInfo;
            ManualResetEvent = manualResetEvent;
        }
    }
}
