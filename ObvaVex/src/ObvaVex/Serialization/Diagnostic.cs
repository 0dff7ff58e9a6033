namespace ObvaVex.Serialization
{
    /// <summary>
    /// Issue found while a configuration was applied or imported
    /// </summary>
    public class Diagnostic
    {
        public Diagnostic(string description)
        {
            this.Description = description;
        }

        public string Description { get; }
    }
}
