using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.Mobile.Services.Atvise
{
    /// <summary>
    /// Service the pages of the dynamic web UI call on the local server: a POST to <c>/services/{Name}</c> (the class
    /// <c>Base{Name}Service</c>) with a JSON object as body, answered with the JSON of the result
    /// </summary>
    public abstract class BaseWebService
    {
        #region Properties
        /// <summary>Gets the workspace of the connected device, or throws when no device is connected.</summary>
        protected MobileWorkspace MobileWorkspace =>
            IoC.Instance.Resolve<WorkspaceDesignerViewModel>() is MobileWorkspace workspace && workspace.Workspace?.IsOpen == true
                ? workspace
                : throw new InvalidOperationException("No device connected");
        #endregion

        #region Methods
        /// <summary>Answers a call.</summary>
        /// <param name="request">Arguments of the call.</param>
        /// <returns>The result, written as JSON.</returns>
        public abstract Task<object> Invoke(JObject request);

        /// <summary>Writes the value given as invariant text to the parameter of the connected device, within its limits, and reads it back.</summary>
        /// <param name="name">Name of the parameter.</param>
        /// <param name="value">Value to write.</param>
        /// <returns>The name and the value read back.</returns>
        protected object WriteParameter(string name, string value)
        {
            Parameter parameter = MobileWorkspace.Workspace.GetParameter(name) ?? throw new ArgumentException($"Unknown parameter {name}");
            if (parameter.ReadOnly)
                throw new InvalidOperationException($"{name} is read only");
            string error = parameter.ParseAndConvertValue(value, true, out ValueUnion written);
            if (error != null)
                throw new ArgumentException(error);
            if (!parameter.Watch.Write(written) || !parameter.Watch.Read(out ValueUnion read))
                throw new InvalidOperationException($"{name} not written");
            return new { name, value = read.ToText(parameter.DataKind) };
        }
        #endregion
    }
}
