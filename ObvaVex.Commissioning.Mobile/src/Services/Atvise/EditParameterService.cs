using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace ObvaVex.Commissioning.Mobile.Services.Atvise
{
    /// <summary>Service <c>EditParameter</c>: <c>{name, value}</c>, the value as invariant text ("1"/"0" for a bit).</summary>
    public abstract class BaseEditParameterService : BaseWebService
    {
        /// <inheritdoc/>
        public override Task<object> Invoke(JObject request) => Task.FromResult(EditParameter((string)request["name"], (string)request["value"]));

        /// <summary>Writes a parameter of the connected device.</summary>
        protected abstract object EditParameter(string name, string value);
    }

    /// <summary>Writes the parameter and answers <c>{name, value}</c> with the value read back.</summary>
    public class EditParameterService : BaseEditParameterService
    {
        /// <inheritdoc/>
        protected override object EditParameter(string name, string value) => WriteParameter(name, value);
    }
}
