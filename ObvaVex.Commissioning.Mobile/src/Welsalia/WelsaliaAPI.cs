using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using ObvaVex.Commissioning.Mobile.Utils;
using Newtonsoft.Json;

namespace ObvaVex.Commissioning.Mobile.Welsalia
{
    /// <summary>
    /// Client of the Welsalia identity service, whose address is the application setting [WELSALIA] BaseURL
    /// (<see cref="ApplicationSettings.WelsaliaBaseURL"/>): POST token (body: tenant, username, password) signs in
    /// and answers a <see cref="TokenResponse"/>, GET users/{user} answers the <see cref="UserResponse"/> of the user.
    /// The Tera portal of the remote plants, at the application setting [TERA] BaseURL (<see cref="ApplicationSettings.TeraBaseURL"/>),
    /// signs in the same way, lists plants, devices, models and metrics (answers { resources: [...] }) and names devices.
    /// Tenant and token go in the "X-Tenant" and "Authorization: Bearer" headers.
    /// </summary>
    public static class WelsaliaAPI
    {
        private static readonly HttpClient client = new HttpClient();

        #region Identity
        /// <summary>
        /// Signs in to the content manager
        /// </summary>
        public static Task<HttpResponseMessage> PostWelsaliaToken(string tenant, string user, string password)
        {
            return Send(ApplicationSettings.WelsaliaBaseURL, HttpMethod.Post, "token", new { tenant, username = user, password }, tenant, null);
        }

        /// <summary>
        /// Signs in to the Tera portal of the remote plants
        /// </summary>
        public static Task<HttpResponseMessage> PostTeraToken(string tenant, string user, string password)
        {
            return Send(ApplicationSettings.TeraBaseURL, HttpMethod.Post, "token", new { tenant, username = user, password }, tenant, null);
        }

        /// <summary>
        /// Gets the profiles of the user
        /// </summary>
        public static Task<HttpResponseMessage> GetUser(string token, string tenant, string user)
        {
            return Send(ApplicationSettings.WelsaliaBaseURL, HttpMethod.Get, "users/" + Uri.EscapeDataString(user ?? string.Empty), null, tenant, token);
        }
        #endregion

        #region Remote plants
        /// <summary>
        /// Gets the plants of the tenant: answers a <see cref="ObvaVex.ViewModels.CustomResponse{T}"/> of <see cref="ObvaVex.ViewModels.Plant"/>
        /// </summary>
        public static Task<HttpResponseMessage> GetTeraPlants(string token, string tenant)
        {
            return Send(ApplicationSettings.TeraBaseURL, HttpMethod.Get, "plants", null, tenant, token);
        }

        /// <summary>
        /// Gets the devices of a plant: answers a <see cref="ObvaVex.ViewModels.CustomResponse{T}"/> of <see cref="ObvaVex.ViewModels.Device"/>
        /// </summary>
        public static Task<HttpResponseMessage> GetDevices(string token, string tenant, string plant)
        {
            return Send(ApplicationSettings.TeraBaseURL, HttpMethod.Get, "plants/" + Uri.EscapeDataString(plant ?? string.Empty) + "/devices", null, tenant, token);
        }

        /// <summary>
        /// Gets the models of a device of a plant: answers a <see cref="ObvaVex.ViewModels.CustomResponse{T}"/> of <see cref="ObvaVex.ViewModels.Model"/>
        /// </summary>
        public static Task<HttpResponseMessage> GetModels(string token, string tenant, string plant, string device)
        {
            return Send(ApplicationSettings.TeraBaseURL, HttpMethod.Get, DevicePath(plant, device) + "/models", null, tenant, token);
        }

        /// <summary>
        /// Gets the metrics of a device of a plant: answers a <see cref="ObvaVex.ViewModels.CustomResponse{T}"/> of <see cref="ObvaVex.ViewModels.Metric"/>
        /// </summary>
        public static Task<HttpResponseMessage> GetMetrics(string token, string tenant, string plant, string device)
        {
            return Send(ApplicationSettings.TeraBaseURL, HttpMethod.Get, MetricsPath(plant, device), null, tenant, token);
        }

        /// <summary>
        /// Sets the name of a device known by its UUID (body: { name }), in the public tenant
        /// </summary>
        public static Task<HttpResponseMessage> PatchDevice(ulong deviceUuid, string name)
        {
            return Send(ApplicationSettings.TeraBaseURL, new HttpMethod("PATCH"), "devices/" + deviceUuid.ToString("X"), new { name }, ApplicationSettings.WelsaliaPublicTenant, null);
        }
        #endregion

        #region Remote plant values
        /// <summary>
        /// Gets the values of the metrics of a device of a remote plant: answers { metrics: [ { code, value } ] }
        /// </summary>
        public static Task<HttpResponseMessage> GetValues(string token, string tenant, string plant, string device, string[] codes)
        {
            return Send(ApplicationSettings.TeraBaseURL, HttpMethod.Get, MetricsPath(plant, device) + "?codes=" + Uri.EscapeDataString(string.Join(",", codes)), null, tenant, token);
        }

        /// <summary>
        /// Gets the value of a metric of a device of a remote plant: answers { value }
        /// </summary>
        public static Task<HttpResponseMessage> GetMetric(string token, string tenant, string plant, string device, string code)
        {
            return Send(ApplicationSettings.TeraBaseURL, HttpMethod.Get, MetricsPath(plant, device) + "/" + Uri.EscapeDataString(code), null, tenant, token);
        }

        /// <summary>
        /// Sets the value of a metric of a device of a remote plant (body: { value })
        /// </summary>
        public static Task<HttpResponseMessage> PatchMetric(string token, string tenant, string plant, string device, string code, object value)
        {
            return Send(ApplicationSettings.TeraBaseURL, new HttpMethod("PATCH"), MetricsPath(plant, device) + "/" + Uri.EscapeDataString(code), new { value }, tenant, token);
        }

        private static string MetricsPath(string plant, string device)
        {
            return DevicePath(plant, device) + "/metrics";
        }

        private static string DevicePath(string plant, string device)
        {
            return "plants/" + Uri.EscapeDataString(plant ?? string.Empty) + "/devices/" + Uri.EscapeDataString(device ?? string.Empty);
        }
        #endregion

        private static Task<HttpResponseMessage> Send(string baseUrl, HttpMethod method, string path, object body, string tenant, string token)
        {
            var request = new HttpRequestMessage(method, new Uri(new Uri(baseUrl.TrimEnd('/') + "/"), path));
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }

            if (tenant != null)
            {
                request.Headers.Add("X-Tenant", tenant);
            }

            if (token != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }

            return client.SendAsync(request);
        }
    }
}
