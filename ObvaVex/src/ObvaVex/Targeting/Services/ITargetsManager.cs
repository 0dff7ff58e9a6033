using System;
using System.Threading.Tasks;
using ObvaVex.Targeting.BusinessModels;

namespace ObvaVex.Targeting.Services
{
    /// <summary>
    /// Keeps the runtime targets known to the application
    /// </summary>
    public interface ITargetsManager
    {
        /// <summary>
        /// The target the workspace works on
        /// </summary>
        RuntimeTarget ActiveTarget { get; }

        /// <summary>
        /// Raised when a known target gets connected
        /// </summary>
        event EventHandler<RuntimeTarget> TargetConnected;

        /// <summary>
        /// Raised when a known target gets disconnected
        /// </summary>
        event EventHandler<RuntimeTarget> TargetDisconnected;

        /// <summary>
        /// Gets the target with the name, adding it if unknown
        /// </summary>
        /// <param name="name">Name of the target</param>
        /// <param name="activate">Makes it the active target</param>
        RuntimeTarget GetOrAddTarget(string name, bool activate);

        /// <summary>
        /// Reads the active target for the first time and signals its memory as monitored
        /// </summary>
        Task BindTargetIO();

        /// <summary>
        /// Disconnects and forgets all targets
        /// </summary>
        void ClearTargets();
    }
}
