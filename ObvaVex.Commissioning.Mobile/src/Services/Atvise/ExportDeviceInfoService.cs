using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace ObvaVex.Commissioning.Mobile.Services.Atvise
{
    /// <summary>Service <c>ExportDeviceInfo</c>: the information of the connected device written as a PDF (no arguments).</summary>
    public abstract class BaseExportDeviceInfoService : BaseWebService
    {
        /// <inheritdoc/>
        public override Task<object> Invoke(JObject request) => ExportDeviceInfo();

        /// <summary>Exports the information of the connected device.</summary>
        protected abstract Task<object> ExportDeviceInfo();
    }

    /// <summary>Writes the PDF as the info screen does and answers <c>{path}</c>.</summary>
    public class ExportDeviceInfoService : BaseExportDeviceInfoService
    {
        /// <inheritdoc/>
        protected override async Task<object> ExportDeviceInfo() => new { path = await MobileWorkspace.ExportDeviceInfo() };
    }
}
