namespace ObvaVex.Commissioning.BusinessModels
{
    /// <summary>
    /// Features of the device application a workspace is opened for
    /// </summary>
    public class WorkspaceTargetInformation
    {
        /// <summary>
        /// Indicates whether the device logs parameters in slots and categories (advanced logger)
        /// </summary>
        public bool AdvLoggerSupport { get; set; }
    }
}
