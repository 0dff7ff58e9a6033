// Stands in for Xamarin.Essentials.Geolocation (the served package throws off-platform): the text
// phone has no positioning, so no location is known and GetLocationAsync gives null, as the real
// one does when no fix is found.
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>Accuracy asked of a location request.</summary>
    public enum GeolocationAccuracy
    {
        /// <summary>Default accuracy.</summary>
        Default = 0,

        /// <summary>Lowest accuracy.</summary>
        Lowest = 1,

        /// <summary>Low accuracy.</summary>
        Low = 2,

        /// <summary>Medium accuracy.</summary>
        Medium = 3,

        /// <summary>High accuracy.</summary>
        High = 4,

        /// <summary>Best accuracy.</summary>
        Best = 5
    }

    /// <summary>A location request.</summary>
    public class GeolocationRequest
    {
        /// <summary>Creates a request of the accuracy given.</summary>
        /// <param name="accuracy">Accuracy asked.</param>
        public GeolocationRequest(GeolocationAccuracy accuracy) => DesiredAccuracy = accuracy;

        /// <summary>Gets the accuracy asked.</summary>
        public GeolocationAccuracy DesiredAccuracy { get; }
    }

    /// <summary>A geographic location.</summary>
    public class Location
    {
        /// <summary>Gets the latitude in degrees.</summary>
        public double Latitude { get; set; }

        /// <summary>Gets the longitude in degrees.</summary>
        public double Longitude { get; set; }
    }

    /// <summary>Gives the location of the phone.</summary>
    public static class Geolocation
    {
        /// <summary>Gets the current location; here none is known.</summary>
        /// <param name="request">The request.</param>
        /// <param name="cancelToken">Cancels the request.</param>
        /// <returns>Null: the text phone has no positioning.</returns>
        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            return Task.FromResult<Location>(null);
        }
    }
}
