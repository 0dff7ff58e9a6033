using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ObvaVex.Commissioning.ViewModels;

namespace ObvaVex.Commissioning.Mobile.Services.Atvise
{
    /// <summary>Service <c>GetConnectionChannel</c>: how the device is reached (no arguments).</summary>
    public abstract class BaseGetConnectionChannelService : BaseWebService
    {
        /// <inheritdoc/>
        public override Task<object> Invoke(JObject request) => Task.FromResult(GetConnectionChannel());

        /// <summary>Gets the channel of the connection.</summary>
        protected abstract object GetConnectionChannel();
    }

    /// <summary>Answers <c>{connected, channel}</c>, the channel being the connection type of the workspace (Nfc, Ble, Wifi, ...).</summary>
    public class GetConnectionChannelService : BaseGetConnectionChannelService
    {
        /// <inheritdoc/>
        protected override object GetConnectionChannel()
        {
            var workspace = IoC.Instance.Resolve<WorkspaceDesignerViewModel>() as MobileWorkspace;
            bool connected = workspace?.Workspace?.IsOpen == true;
            return new { connected, channel = connected ? workspace.ConnectionType.ToString() : null };
        }
    }
}
