/*
 * Client of the web API of a c.pCO controller (mDNS InterfaceType=11). The controller is reached at
 * http://{ip}/, ip being the address it announces (a host, or host:port). The callers name no paths,
 * so these are plain ones (stubs/CpcoWeb answers them):
 *   GET api/parameters            -> {"name": {"address": "P1", "index": 1, "dataKind": "REAL", "readOnly": false, "min": "10", ...}, ...}
 *                                    (ParameterInfo fields; address 'P' parameter or 'A' alarm, then its number)
 *   GET api/languages             -> {"EN": {"name": "text", ...}, ...}
 *   GET api/values?names=a,b      -> {"a": value, "b": value} of the names the controller knows
 *   PUT api/values/{name}         -> writes the JSON value of the body; 200 when written
 * A request that gets no answer gives 503 (Service Unavailable) with the error as content.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ObvaVex.Commissioning.Mobile.CpcoWeb
{
    /// <summary>
    /// Requests of the c.pCO web API
    /// </summary>
    public static class CpcoWebApi
    {
        #region Requests

        /// <summary>
        /// Gets the parameters of the controller, by name
        /// </summary>
        /// <param name="ip">Address of the controller</param>
        public static Task<HttpResponseMessage> GetParametersMetadata(string ip)
        {
            return Send(ip, HttpMethod.Get, "api/parameters", null, 2 * 60 * 1000);
        }

        /// <summary>
        /// Gets the texts of the parameters, by language
        /// </summary>
        /// <param name="ip">Address of the controller</param>
        public static Task<HttpResponseMessage> GetLanguages(string ip)
        {
            return Send(ip, HttpMethod.Get, "api/languages", null, 30 * 1000);
        }

        /// <summary>
        /// Gets the values of the parameters named
        /// </summary>
        /// <param name="ip">Address of the controller</param>
        /// <param name="names">Names of the parameters</param>
        public static Task<HttpResponseMessage> GetValues(string ip, IEnumerable<string> names)
        {
            return Send(ip, HttpMethod.Get, $"api/values?names={Uri.EscapeDataString(string.Join(",", names))}", null, 30 * 1000);
        }

        /// <summary>
        /// Writes the value of a parameter
        /// </summary>
        /// <param name="ip">Address of the controller</param>
        /// <param name="name">Name of the parameter</param>
        /// <param name="value">The value</param>
        public static Task<HttpResponseMessage> SetValue(string ip, string name, object value)
        {
            var content = new StringContent(JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json");
            return Send(ip, HttpMethod.Put, $"api/values/{Uri.EscapeDataString(name)}", content, 3000);
        }

        #endregion

        #region Private methods

        private static async Task<HttpResponseMessage> Send(string ip, HttpMethod method, string path, HttpContent content, int timeout)
        {
            using (HttpClient httpClient = new HttpClient() { Timeout = TimeSpan.FromMilliseconds(timeout) })
            {
                try
                {
                    return await httpClient.SendAsync(new HttpRequestMessage(method, new Uri($"http://{ip}/{path}")) { Content = content }, HttpCompletionOption.ResponseContentRead);
                }
                catch (Exception e)
                {
                    return new HttpResponseMessage(HttpStatusCode.ServiceUnavailable) { Content = new StringContent(e.Message) };
                }
            }
        }

        #endregion
    }
}
