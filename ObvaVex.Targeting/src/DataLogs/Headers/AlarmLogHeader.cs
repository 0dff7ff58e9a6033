/*
 * Alarm log header that adds no fields to the ones shared by all log headers.
 */
namespace ObvaVex.Targeting.DataLogs.Headers
{
    public class AlarmLogHeader : BaseLogHeader
    {
        public AlarmLogHeader()
        {
        }
    }
}
