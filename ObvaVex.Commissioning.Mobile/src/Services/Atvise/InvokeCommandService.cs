using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json.Linq;

namespace ObvaVex.Commissioning.Mobile.Services.Atvise
{
    /// <summary>Service <c>InvokeCommand</c>: <c>{command, parameter}</c>, a command of the workspace (e.g. "CmdParameterChanged" with a parameter name).</summary>
    public abstract class BaseInvokeCommandService : BaseWebService
    {
        /// <inheritdoc/>
        public override Task<object> Invoke(JObject request) => Task.FromResult(InvokeCommand((string)request["command"], (string)request["parameter"]));

        /// <summary>Runs a command of the connected workspace.</summary>
        protected abstract object InvokeCommand(string command, string parameter);
    }

    /// <summary>Runs the command when it can run and answers <c>{command, executed}</c>.</summary>
    public class InvokeCommandService : BaseInvokeCommandService
    {
        /// <inheritdoc/>
        protected override object InvokeCommand(string command, string parameter)
        {
            MobileWorkspace workspace = MobileWorkspace;
            if (!(workspace.GetType().GetProperty(command ?? string.Empty)?.GetValue(workspace) is ICommand toRun))
                throw new ArgumentException($"Unknown command {command}");
            bool executed = toRun.CanExecute(parameter);
            if (executed)
                toRun.Execute(parameter);
            return new { command, executed };
        }
    }
}
