/*
 * Adapts the PgdxApi calls to the BaseHttpManager section interface for one device address and
 * session token, both fixed at construction. Reads fetch the whole default group in one request
 * and copy each requested section's value out of the JSON by tag name. Writes send one tag per
 * call. Failures come back as (false, message) instead of exceptions, and non-200 responses are
 * reported as code and name, such as "409:Conflict".
 */
using ObvaVex.Commissioning.Mobile.Http;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace ObvaVex.Commissioning.Mobile.Pgdx
{
    /// <summary>
    /// Pgdx 连接服务
    /// </summary>
    public class PgdxManager : BaseHttpManager
    {
        readonly string ip;

        /// <summary>
        /// The Cookie token.
        /// </summary>
        readonly string token;

        protected override int MaxReadCount => int.MaxValue;

        protected override int MaxWriteCount => int.MaxValue;

        protected override int MinPollingDelay => 1000;

        public PgdxManager(string token, string ip)
        {
            this.token = token;
            this.ip = ip;
        }

        public override async Task<(bool success, string message)> ReadSection(HttpSection section)
        {
            return await ReadSections(new[] { section });
        }

        public async override Task<(bool success, string message)> ReadSections(IEnumerable<HttpSection> sections)
        {
            try
            {
                // One request serves every section, so reading ten sections costs the same as
                // reading one.
                using (HttpResponseMessage responseMessage = await PgdxApi.GetParametersValue(ip, token))
                {
                    if (responseMessage.StatusCode != HttpStatusCode.OK)
                    {
                        return (false, $"{(int)responseMessage.StatusCode}:{responseMessage.StatusCode}");
                    }
                    string responseContent = await responseMessage.Content.ReadAsStringAsync();
                    // The JSON is deserialized into an array gs whose items hold an array tgs of
                    // name/value records, matching the nested classes below.
                    var response = JsonConvert.DeserializeObject<GetParametersValueResponse>(responseContent);

                    foreach (var section in sections)
                    {
                        // Only the first group is searched, which is the single group
                        // GetParametersValue asks for. A null response or missing tgs throws and
                        // is caught below as a failure.
                        var g = response.gs.FirstOrDefault();
                        var tg = g?.tgs.FirstOrDefault(t => t.name == section.Name);
                        object value = tg?.value;
                        // A missing tag, a null value or blank text all become null. For example,
                        // "" or "  " gives null while 12 stays 12.
                        section.Value = string.IsNullOrWhiteSpace(value?.ToString()) ? null : value;
                    }
                    return (true, null);
                }
            }
            catch (Exception exp)
            {
                return (false, exp.Message);
            }
        }

        public override async Task<(bool success, string message)> WriteSection(HttpSection section)
        {
            try
            {
                // Only the status code is checked; the response body is not read.
                using (HttpResponseMessage responseMessage = await PgdxApi.SetParameterValue(ip, token, section.Name, section.Value))
                {
                    if (responseMessage.StatusCode != HttpStatusCode.OK)
                    {
                        return (false, $"{(int)responseMessage.StatusCode}:{responseMessage.StatusCode}");
                    }
                    return (true, null);
                }
            }
            catch (Exception exp)
            {
                return (false, exp.Message);
            }
        }

        #region Request

        public class GetParametersValueResponse
        {
            public G[] gs { get; set; }
        }

        public class G
        {
            public Tg[] tgs { get; set; }
        }

        public class Tg
        {
            public string name { get; set; }

            public string code { get; set; }

            public object value { get; set; }

            public int type { get; set; }

            public int quality { get; set; }

            public DateTime ts { get; set; }
        }

        #endregion
    }
}
