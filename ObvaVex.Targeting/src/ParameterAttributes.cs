using System;

namespace ObvaVex.Targeting
{
    /// <summary>
    /// Attributes of the AST parameters.
    /// </summary>
    [Flags]
    public enum ParameterAttributes : uint
    {
        /// <summary>
        /// No attribute defined.
        /// </summary>
        None = 0b00000000,

        // Date parameter attributes

        /// <summary>
        /// Set if parameter is a date command trigger.
        /// </summary>
        DateTrigger = 0b00000001,

        /// <summary>
        /// Set if parameter accepts the date commands.
        /// </summary>
        DateSet = 0b00000010,

        /// <summary>
        /// Set if parameter expresses the time zone.
        /// </summary>
        DateTimeZone = 0b00000100,

        // Common parameter attributes

        /// <summary>
        /// It is a standard function, value is set at startup and cannot be changed.
        /// </summary>
        System = 0b00001000,

        /// <summary>
        /// It is password for change parameter, value is not retained.
        /// </summary>
        Password = 0b00010000,

        // Alarm parameter attributes

        /// <summary>
        /// Set if parameter is an alarm management command
        /// </summary>
        AlarmMasterReset = 0b00100000,

        /// <summary>
        /// Parameter expresses the latest reset alarm code.
        /// </summary>
        AlarmCode = 0b01000000,

        /// <summary>
        /// Parameter expresses the latest reset alarm status.
        /// </summary>
        AlarmStatus = 0b10000000,

        /// <summary>
        /// Parameter expresses the timestamp of the latest reset alarm.
        /// </summary>
        AlarmTimestamp = 0b100000000,

        // Profile parameter attributes

        /// <summary>
        /// Current value of this parameter must be retained (in the SOC_RETAIN memory segment).
        /// Only one amoung those with RETAIN attribute can exist.
        /// </summary>
        Retain = 0b1000000000,

        /// <summary>
        /// Parameter cannot be changed while the execution of the controller.
        /// It must be changed in all profiles.
        /// Only value picker must be used to change it.
        /// </summary>
        Configurable = 0b10000000000,

        // Language parameter attributes

        /// <summary>
        /// Set if parameter is to be cloned in all profiles.
        /// </summary>
        Cloneable = 0b100000000000,

        /// <summary>
        /// Set if parameter must be visible outside.
        /// </summary>
        Visibility = 0b1000000000000,

        //Problematically the attrbute DATE GET must be used in the profile settings
        DateGet = 0b10000000000000,

        /// <summary>
        /// Parameters expresses if at least one alarm is active.
        /// </summary>
        AlarmActive = 0b100000000000000,

        /// <summary>
        /// Parameters expresses the Alarm active code.
        /// </summary>
        AlarmActiveCode = 0b1000000000000000,

        /// <summary>
        /// Resets the log representing alarms
        /// </summary>
        LogAlarmReset = 0b10000000000000000,
    
        /// <summary>
        /// Parameter with the hour of the real time clock.
        /// </summary>
        RTC_HOUR = 1u << 17,
        /// <summary>
        /// Parameter that sets the security level of the device.
        /// </summary>
        SECURITY_LEVEL = 1u << 18,

        /// <summary>
        /// Parameter that can be written while the device runs (online).
        /// </summary>
        WriteOnline = 1u << 19,

        /// <summary>
        /// Parameter kept in step with the business systems of the device (set on the online writable parameters of the manufacturer profile).
        /// </summary>
        BusinessSynchronized = 1u << 20,

        /// <summary>
        /// Parameter read only for the user level.
        /// </summary>
        UserLevelReadOnly = 1u << 21,

        /// <summary>
        /// Parameter read only for the user level that the profile lets edit.
        /// </summary>
        UserLevelEditableReadOnly = 1u << 22,
        ReadOnly = 1u << 23,
        AlarmEvent = 1u << 24,
        AlarmEventArchive = 1u << 25,
        AlarmEventHistory = 1u << 26,
        Command = 1u << 27,
        Hmi = 1u << 28,
        NcForcePassword = 1u << 29,
        Report = 1u << 30,
        Watch = 1u << 31,

        // Names used by the workspace for the attributes above
        CLONEABLE = Cloneable,
        CONFIGURATION = Configurable,
        LOG_ALARM = AlarmCode,
        LOG_ALARM_STATUS = AlarmStatus,
        LOG_ALARM_TIMESTAMP = AlarmTimestamp,
        LOG_ERASE = LogAlarmReset,
        RESET_ALARMS = AlarmMasterReset,
        RTC_COMMAND = DateTrigger,
        RTC_DATE = DateSet,
        Alarm = AlarmActive,
        AlarmParam = AlarmActive,
        AlarmName = AlarmActive,
        ResetAlarms = AlarmMasterReset,
        ResetLogs = LogAlarmReset,
    }
}
