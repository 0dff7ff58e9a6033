namespace ObvaVex.Commissioning.WebServices.Atvise.DataModels.Request
{
    /// <summary>
    /// Request of a page of the dynamic web UI to open another display
    /// </summary>
    public class OpenDisplayRequest
    {
        /// <summary>Gets or sets the name of the display to open.</summary>
        public string displayName { get; set; }

        /// <summary>Gets or sets the title shown in the navigation bar of the display.</summary>
        public string navBarTitle { get; set; }
    }
}
