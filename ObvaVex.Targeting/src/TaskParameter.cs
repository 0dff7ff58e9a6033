/*
 * String constants naming IEC 61131-3 task parameters, each equal to its own identifier, so one
 * spelling is shared wherever task settings are named.
 */
namespace ObvaVex.Targeting
{
    /// <summary>
    /// Definition of standard parameters of IEC 61131-3 tasks.
    /// </summary>
    public static class TaskParameter
    {
        public const string AUTOSTART = "AUTOSTART";
        public const string BACKGROUND = "BACKGROUND";
        public const string CALLBACK = "CALLBACK";
        public const string DELAY = "DELAY";
        public const string EVENT = "EVENT";
        public const string FREEWHEELING = "FREEWHEELING";
        public const string INTERVAL = "INTERVAL";
        public const string PRIORITY = "PRIORITY";
        public const string SENSITIVITY = "SENSITIVITY";
        public const string SINGLE = "SINGLE";
        public const string SYSTEM = "SYSTEM";
        public const string WATCHDOG = "WATCHDOG";
    }
}
