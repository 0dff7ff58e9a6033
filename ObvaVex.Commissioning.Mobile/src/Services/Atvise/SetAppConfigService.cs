using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ObvaVex.Components.Services;

namespace ObvaVex.Commissioning.Mobile.Services.Atvise
{
    /// <summary>Service <c>SetAppConfig</c>: <c>{key, value}</c>, a setting of the app.</summary>
    public abstract class BaseSetAppConfigService : BaseWebService
    {
        /// <inheritdoc/>
        public override Task<object> Invoke(JObject request) => Task.FromResult(SetAppConfig((string)request["key"], (string)request["value"]));

        /// <summary>Sets a setting of the app.</summary>
        protected abstract object SetAppConfig(string key, string value);
    }

    /// <summary>Keeps the setting in the app's settings and answers <c>{key, saved}</c>.</summary>
    public class SetAppConfigService : BaseSetAppConfigService
    {
        /// <inheritdoc/>
        protected override object SetAppConfig(string key, string value) => new { key, saved = IoC.Instance.Resolve<IRegistryService>().TrySetValue(key, value) };
    }
}
