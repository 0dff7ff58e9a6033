namespace ObvaVex.Commissioning.Services
{
    /// <summary>
    /// The last thing done with the device (a tag read, a write, a configuration loaded), for the status line.
    /// </summary>
    public class CommunicationStatusService
    {
        /// <summary>
        /// The text of the status
        /// </summary>
        public string Status { get; private set; }

        /// <summary>
        /// Sets the text of the status.
        /// </summary>
        public void UpdateStatus(string status)
        {
            Status = status;
        }
    }
}
