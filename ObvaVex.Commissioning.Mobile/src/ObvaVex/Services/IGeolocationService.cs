using System.Threading.Tasks;

namespace ObvaVex.Services
{
    /// <summary>Gives the geographic position of the phone.</summary>
    public interface IGeolocationService
    {
        /// <summary>Gets the position, waiting at most the time given.</summary>
        /// <param name="timeoutMilliseconds">Longest wait in milliseconds.</param>
        /// <returns>The position, <see cref="GeolocationPosition.Unknown"/> when none was found in time.</returns>
        Task<GeolocationPosition> TryGetPositionAsync(int timeoutMilliseconds);
    }
}
