using System.Globalization;

namespace ObvaVex.Services
{
    /// <summary>Geographic position of the device.</summary>
    public class GeolocationPosition
    {
        /// <summary>Initializes a new instance of the <see cref="GeolocationPosition"/> class.</summary>
        /// <param name="latitude">Latitude in degrees.</param>
        /// <param name="longitude">Longitude in degrees.</param>
        public GeolocationPosition(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        /// <summary>Gets the position used when it is not known.</summary>
        public static GeolocationPosition Unknown { get; } = new GeolocationPosition(double.NaN, double.NaN);

        /// <summary>Gets the latitude in degrees.</summary>
        public double Latitude { get; }

        /// <summary>Gets the longitude in degrees.</summary>
        public double Longitude { get; }

        /// <summary>Gets the position as "latitude,longitude", or empty when it is not known.</summary>
        public override string ToString() => double.IsNaN(Latitude) ? string.Empty : string.Format(CultureInfo.InvariantCulture, "{0},{1}", Latitude, Longitude);
    }
}
