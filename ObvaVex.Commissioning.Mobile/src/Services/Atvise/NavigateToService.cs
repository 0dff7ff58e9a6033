using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ObvaVex.Commissioning.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.WebServices.Atvise.Services;

namespace ObvaVex.Commissioning.Mobile.Services.Atvise
{
    /// <summary>Service <c>NavigateTo</c>: <c>{displayName, navBarTitle}</c>, the display of the web UI to open on a new page.</summary>
    public abstract class BaseNavigateToService : BaseWebService
    {
        /// <inheritdoc/>
        public override Task<object> Invoke(JObject request) => Task.FromResult(NavigateTo(request.ToObject<OpenDisplayRequest>()));

        /// <summary>Opens a display of the web UI.</summary>
        protected abstract object NavigateTo(OpenDisplayRequest request);
    }

    /// <summary>Asks the navigation to open the display (<see cref="AtviseManager.OpenDisplayRequested"/>) and answers <c>{url}</c>, its address.</summary>
    public class NavigateToService : BaseNavigateToService
    {
        /// <inheritdoc/>
        protected override object NavigateTo(OpenDisplayRequest request)
        {
            var atviseManager = IoC.Instance.Resolve<AtviseManager>();
            atviseManager.OpenDisplay(request);
            return new { url = atviseManager.GetWebContentUrl(request.displayName) };
        }
    }
}
