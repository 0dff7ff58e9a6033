/*
 * Reads and writes device metrics over HTTP through WelsaliaAPI, using a token, tenant, plant and
 * device fixed at construction. ReadSections fetches several names in one request and copies each
 * returned metric into the section with the same name. ReadSection and WriteSection handle a
 * single section through GetMetric and PatchMetric. Each method returns a (success, message) pair
 * instead of throwing: any status other than 200 OK, or any exception, gives false and a text, and
 * success gives true and null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ObvaVex.Commissioning.Mobile.Welsalia
{
    public enum DType
    {
        INT,
        REAL,
        BOOL,
        STRING
    }

    public class WelsaliaManager : Http.BaseHttpManager
    {
        /// <summary>
        /// These identify the caller and the target, and are passed unchanged into every
        /// WelsaliaAPI call.
        /// </summary>
        private readonly string token;
        private readonly string tenant;
        private readonly string plant;
        private readonly string device;

        /// <summary>
        /// Fixed limits handed to BaseHttpManager: 50 for reads, 8 for writes and 500 for the
        /// polling delay.
        /// </summary>
        protected override int MaxReadCount => 50;
        protected override int MaxWriteCount => 8;
        protected override int MinPollingDelay => 500;

        public WelsaliaManager(string token, string tenant, string plant, string device)
        {
            this.token = token;
            this.tenant = tenant;
            this.plant = plant;
            this.device = device;
        }
        
        public async override Task<(bool, string)> ReadSections(IEnumerable<Http.HttpSection> sections)
        {
            try
            {
                // All section names go into one request, and the response is disposed when the
                // block ends.
                using (var response = await WelsaliaAPI.GetValues(token, tenant, plant, device,
                    sections.Select(s => s.Name).ToArray()))
                {
                    // Only 200 counts as success. The message lists every requested name, so a 503
                    // for @A and @B reads Error "503:ServiceUnavailable" followed by [@A, @B].
                    if (response.StatusCode != HttpStatusCode.OK)
                        return (false, $"Error \"{(int)response.StatusCode}:{response.StatusCode}\" while excuting the reading request for the following parameters:" +
                            $"{Environment.NewLine}{Environment.NewLine}[{string.Join(", ", sections.Select(s => s.Name))}]");

                    ValuesResponse values = JsonConvert.DeserializeObject<ValuesResponse>(await response.Content.ReadAsStringAsync());
                    // Each metric goes to the first section whose Name equals its Code, so
                    // duplicate names after the first stay unchanged and sections with no metric
                    // keep their old Value. A Code with no matching section makes First throw; the
                    // catch then returns false, yet metrics applied before it keep their new
                    // values.
                    values.Metrics.ForEach(v =>
                        sections.First(s => s.Name == v.Code).Value = v.Value);
                    return (true, null);
                }
            }
            catch (Exception e)
            {
                return (false, e.Message);
            }
        }

        public override async Task<(bool, string)> ReadSection(Http.HttpSection section)
        {
            try
            {
                using (var response = await WelsaliaAPI.GetMetric(token, tenant, plant, device, section.Name))
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                        return (false, $"{(int)response.StatusCode}:{response.StatusCode}");

                    // The JSON value field is stored as Newtonsoft deserializes it into object,
                    // for example as a long, double, bool or string.
                    MetricsResponse value = JsonConvert.DeserializeObject<MetricsResponse>(await response.Content.ReadAsStringAsync());
                    section.Value = value.Value;
                    return (true, null);
                }
            }
            catch (Exception e)
            {
                return (false, e.Message);
            }
        }

        public override async Task<(bool, string)> WriteSection(Http.HttpSection section)
        {
            try
            {
                // Sends the section's current Value; only the status is checked and the response
                // body is never read.
                using (var response = await WelsaliaAPI.PatchMetric(token, tenant, plant, device, section.Name, section.Value))
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                        return (false, $"{(int)response.StatusCode}:{response.StatusCode}");

                    return (true, null);
                }
            }
            catch (Exception e)
            {
                return (false, e.Message);
            }
        }

        /// <summary>
        /// These get-only DTOs rely on [JsonConstructor] so that Newtonsoft fills them through
        /// constructor parameters matched to the JSON property names.
        /// </summary>
        class MetricsResponse
        {
            public object Value { get; }

            [JsonConstructor]
            public MetricsResponse(object value) => Value = value;
        }

        class ValuesResponse
        {
            public Metric[] Metrics { get; }

            [JsonConstructor]
            public ValuesResponse(Metric[] metrics) => Metrics = metrics;
        }

        class Metric
        {
            public string Code { get; }
            public object Value { get; }

            [JsonConstructor]
            public Metric(object value, string code)
            {
                Value = value;
                Code = code;
            }
        }
    }
}
