using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Http;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.Mobile.CpcoWeb
{
    /// <summary>
    /// Reads the parameters and texts of a c.pCO controller, polls and writes their values through its web API (<see cref="CpcoWebApi"/>)
    /// </summary>
    public class CpcoWebManager : BaseHttpManager
    {
        #region Fields

        private readonly string ip;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the manager of the controller
        /// </summary>
        /// <param name="ip">Address of the controller (a host, or host:port)</param>
        public CpcoWebManager(string ip)
        {
            this.ip = ip;
        }

        #endregion

        #region Properties

        protected override int MaxReadCount => 50;

        protected override int MaxWriteCount => 8;

        protected override int MinPollingDelay => 1000;

        #endregion

        #region Methods

        /// <summary>
        /// Gets the parameters the controller describes, named by their keys
        /// </summary>
        public override bool GetAllParameters(out ParameterInfo[] parameters)
        {
            parameters = Get<Dictionary<string, ParameterInfo>>(CpcoWebApi.GetParametersMetadata(ip))?.Select(pair =>
            {
                pair.Value.Name = pair.Key;
                return pair.Value;
            }).ToArray();
            bool success = parameters != null;
            parameters = parameters ?? new ParameterInfo[0];
            return success;
        }

        /// <summary>
        /// Gets the texts of the parameters by language
        /// </summary>
        public override bool GetAllLanguages(out LanguageData[] languages)
        {
            languages = Get<Dictionary<string, Dictionary<string, string>>>(CpcoWebApi.GetLanguages(ip))?.Select(pair => new LanguageData()
            {
                Name = pair.Key,
                Values = pair.Value.Select(text => new LanguageValue(text.Key, text.Value)).ToArray()
            }).ToArray();
            bool success = languages != null;
            languages = languages ?? new LanguageData[0];
            return success;
        }

        public override async Task<(bool success, string message)> ReadSection(HttpSection section)
        {
            return await ReadSections(new[] { section });
        }

        public override async Task<(bool success, string message)> ReadSections(IEnumerable<HttpSection> sections)
        {
            try
            {
                using (HttpResponseMessage response = await CpcoWebApi.GetValues(ip, sections.Select(s => s.Name)))
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        return (false, $"{(int)response.StatusCode}:{response.StatusCode}");
                    }

                    var values = JsonConvert.DeserializeObject<Dictionary<string, object>>(await response.Content.ReadAsStringAsync());
                    foreach (var section in sections)
                    {
                        section.Value = values.TryGetValue(section.Name, out object value) ? value : null;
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
            using (HttpResponseMessage response = await CpcoWebApi.SetValue(ip, section.Name, section.Value))
            {
                return response.StatusCode == HttpStatusCode.OK ? (true, null) : (false, $"{(int)response.StatusCode}:{response.StatusCode}");
            }
        }

        /// <summary>
        /// Waits for the answer and reads its JSON; null when there is no answer or it is not OK or not of the shape expected
        /// </summary>
        private static T Get<T>(Task<HttpResponseMessage> request) where T : class
        {
            using (HttpResponseMessage response = request.GetAwaiter().GetResult())
            {
                try
                {
                    return response.StatusCode == HttpStatusCode.OK ? JsonConvert.DeserializeObject<T>(response.Content.ReadAsStringAsync().GetAwaiter().GetResult()) : null;
                }
                catch (JsonException)
                {
                    return null;
                }
            }
        }

        #endregion
    }
}
