using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ObvaVex.Commissioning.Services;

namespace ObvaVex.Commissioning.Mobile.Services.Atvise
{
    /// <summary>Service <c>EditMultistateParameter</c>: <c>{name, text}</c>, the text one of the states of the parameter.</summary>
    public abstract class BaseEditMultistateParameterService : BaseWebService
    {
        /// <inheritdoc/>
        public override Task<object> Invoke(JObject request) => Task.FromResult(EditMultistateParameter((string)request["name"], (string)request["text"]));

        /// <summary>Writes the value of a state to a parameter of the connected device.</summary>
        protected abstract object EditMultistateParameter(string name, string text);
    }

    /// <summary>Writes the value of the state (from the multistate files of the package) and answers <c>{name, value}</c>.</summary>
    public class EditMultistateParameterService : BaseEditMultistateParameterService
    {
        /// <inheritdoc/>
        protected override object EditMultistateParameter(string name, string text)
        {
            string value = IoC.Instance.Resolve<MultistateService>().GetValueFromEnum(name, text) ?? throw new ArgumentException($"{text} is not a state of {name}");
            return WriteParameter(name, value);
        }
    }
}
