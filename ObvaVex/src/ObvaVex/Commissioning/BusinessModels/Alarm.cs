namespace ObvaVex.Commissioning.BusinessModels
{
    /// <summary>
    /// Entry of the alarm log of a device: the parameters holding its code, time stamp and status
    /// </summary>
    public class Alarm
    {
        public int Id { get; set; }

        public Parameter Code { get; set; }

        public Parameter TimeStamp { get; set; }

        /// <summary>
        /// Status of the alarm: zero while active
        /// </summary>
        public Parameter Status { get; set; }
    }

    /// <summary>
    /// Document of the product
    /// </summary>
    public class Manual
    {
        public enum ManualType
        {
            PDF,
            HTML
        }

        public string Name { get; set; }

        /// <summary>
        /// File of a PDF manual, folder of an HTML one
        /// </summary>
        public string Path { get; set; }

        public ManualType Type { get; set; }
    }
}
