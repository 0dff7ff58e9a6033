/*
 * Position service with no positioning of its own: the platform service derives from it and
 * overrides TryGetPositionAsync(CancellationToken?); the timed overload cancels that call when the
 * time is up.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ObvaVex.Services
{
    /// <summary>Position service that knows no position; platforms override <see cref="TryGetPositionAsync(CancellationToken?)"/>.</summary>
    public class DefaultGeolocationService : IGeolocationService
    {
        #region Methods

        /// <summary>Gets the position, canceled after the time given.</summary>
        /// <param name="timeoutMilliseconds">Longest wait in milliseconds.</param>
        public async Task<GeolocationPosition> TryGetPositionAsync(int timeoutMilliseconds)
        {
            using (var cts = new CancellationTokenSource(timeoutMilliseconds))
            {
                return await TryGetPositionAsync(cts.Token) ?? GeolocationPosition.Unknown;
            }
        }

        /// <summary>Gets the position.</summary>
        /// <param name="token">Cancels the search.</param>
        /// <returns><see cref="GeolocationPosition.Unknown"/>: no positioning here.</returns>
        public virtual Task<GeolocationPosition> TryGetPositionAsync(CancellationToken? token)
        {
            return Task.FromResult(GeolocationPosition.Unknown);
        }

        #endregion
    }
}
