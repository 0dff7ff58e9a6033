namespace ObvaVex.Targeting.Models.Outputs
{
    /// <summary>
    /// State of an alarm of the device.
    /// </summary>
    public enum AlarmStatus
    {
        Inactive,
        Active,
    }
}
