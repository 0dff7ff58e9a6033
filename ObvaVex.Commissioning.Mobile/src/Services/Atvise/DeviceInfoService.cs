using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;

namespace ObvaVex.Commissioning.Mobile.Services.Atvise
{
    /// <summary>Service <c>DeviceInfo</c>: the information of the connected device (no arguments).</summary>
    public abstract class BaseDeviceInfoService : BaseWebService
    {
        /// <inheritdoc/>
        public override Task<object> Invoke(JObject request) => Task.FromResult(GetDeviceInfo());

        /// <summary>Gets the information of the connected device.</summary>
        protected abstract object GetDeviceInfo();
    }

    /// <summary>Gives the lines of the device page of the info screen, as <c>[{name, value}]</c>.</summary>
    public class DeviceInfoService : BaseDeviceInfoService
    {
        /// <inheritdoc/>
        protected override object GetDeviceInfo()
        {
            _ = MobileWorkspace;
            return new InfoViewModel().DeviceInfos.Select(info => new { name = info.Name, value = info.Value }).ToList();
        }
    }
}
