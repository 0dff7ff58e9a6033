namespace ObvaVex.Services
{
    /// <summary>Postal address found for a geographic position.</summary>
    public class Address
    {
        /// <summary>Gets or sets the latitude in degrees.</summary>
        public double Latitude { get; set; }

        /// <summary>Gets or sets the longitude in degrees.</summary>
        public double Longitude { get; set; }
    }
}
