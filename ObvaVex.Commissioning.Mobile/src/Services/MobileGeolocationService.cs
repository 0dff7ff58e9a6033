/*
 * Gets the device position by starting five location requests at once, one for each accuracy
 * level, and using the most accurate one that succeeds. Failures and cancellations of single
 * requests are tolerated. GeolocationPosition.Unknown comes back only when no request succeeds or
 * setup throws.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ObvaVex.Services;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace ObvaVex.Commissioning.Mobile.Services
{
    public class MobileGeolocationService : DefaultGeolocationService
    {
        public override async Task<GeolocationPosition> TryGetPositionAsync(CancellationToken? token)
        {
            try
            {
                GeolocationRequest request = new GeolocationRequest(GeolocationAccuracy.Best);
                // All five requests share the caller's token, or none if it is null. They run
                // concurrently rather than one after another, so the total wait is bounded by the
                // slowest request, not the sum.
                Task<Location> task1 = Geolocation.GetLocationAsync(request, token ?? CancellationToken.None);

                request = new GeolocationRequest(GeolocationAccuracy.High);
                Task<Location> task2 = Geolocation.GetLocationAsync(request, token ?? CancellationToken.None);

                request = new GeolocationRequest(GeolocationAccuracy.Medium);
                Task<Location> task3 = Geolocation.GetLocationAsync(request, token ?? CancellationToken.None);

                request = new GeolocationRequest(GeolocationAccuracy.Low);
                Task<Location> task4 = Geolocation.GetLocationAsync(request, token ?? CancellationToken.None);

                request = new GeolocationRequest(GeolocationAccuracy.Lowest);
                Task<Location> task5 = Geolocation.GetLocationAsync(request, token ?? CancellationToken.None);

                // Wait for all the tasks
                try
                {
                    // WhenAll throws if any request faults or is cancelled, and the catch lets the
                    // successful ones still be used.
                    await Task.WhenAll(task1, task2, task3, task4, task5);
                }
                catch
                {
                    // Individual task outcomes are checked below
                }

                // Extract the location
                Location location1 = task1.Status == TaskStatus.RanToCompletion ? task1.Result : null;
                Location location2 = task2.Status == TaskStatus.RanToCompletion ? task2.Result : null;
                Location location3 = task3.Status == TaskStatus.RanToCompletion ? task3.Result : null;
                Location location4 = task4.Status == TaskStatus.RanToCompletion ? task4.Result : null;
                Location location5 = task5.Status == TaskStatus.RanToCompletion ? task5.Result : null;

                // The Best result wins. Otherwise the first non-null result in falling accuracy
                // order is used: with only Medium and Lowest done, Medium is taken.
                if (location1 == null)
                    location1 = location2 ?? location3 ?? location4 ?? location5;

                // Return the location
                return location1 is null ? GeolocationPosition.Unknown : new GeolocationPosition(location1.Latitude, location1.Longitude);
            }
            catch
            {
                // Any exception while creating the requests ends the same way as no fix at all.
                return GeolocationPosition.Unknown;
            }
        }

        #region Internal Classes

        private class ReverseGeocodingResponse
        {
            public double Latitude { get; }

            public double Longitude { get; }

            public string DisplayName { get; }

            public Address Address { get; }

            /// <summary>
            /// Parameter names match the JSON keys lat, lon, display_name and address. The
            /// coordinates are also copied into the nested address, which requires address to be
            /// present in the response.
            /// </summary>
            [JsonConstructor]
            public ReverseGeocodingResponse(double lat, double lon, string display_name, Address address)
            {
                Latitude = lat;
                Longitude = lon;
                DisplayName = display_name;
                Address = address;

                Address.Latitude = lat;
                Address.Longitude = lon;
            }
        }

        private class GeocodingResponse
        {
            public double Latitude { get; }

            public double Longitude { get; }

            [JsonConstructor]
            public GeocodingResponse(double lat, double lon)
            {
                Latitude = lat;
                Longitude = lon;
            }
        }
        #endregion
    }
}
