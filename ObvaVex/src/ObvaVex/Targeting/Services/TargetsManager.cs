/*
 * Keeps one RuntimeTarget per name and re-raises each target's Connected and Disconnected events
 * as its own, passing the target. It also tracks the active target. BindTargetIO runs a
 * ReportSlaveId exchange on a worker thread before marking the memory as monitored. ClearTargets
 * disconnects every target before forgetting them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ObvaVex.Modbus.Message;
using ObvaVex.Targeting.BusinessModels;

namespace ObvaVex.Targeting.Services
{
    /// <summary>
    /// Keeps the runtime targets by name
    /// </summary>
    public class TargetsManager : ITargetsManager
    {
        private readonly Dictionary<string, RuntimeTarget> targets = new Dictionary<string, RuntimeTarget>();

        /// <inheritdoc />
        public RuntimeTarget ActiveTarget { get; private set; }

        /// <inheritdoc />
        public event EventHandler<RuntimeTarget> TargetConnected;

        /// <inheritdoc />
        public event EventHandler<RuntimeTarget> TargetDisconnected;

        /// <inheritdoc />
        public RuntimeTarget GetOrAddTarget(string name, bool activate)
        {
            if (!targets.TryGetValue(name, out RuntimeTarget target))
            {
                target = new RuntimeTarget(name);
                // The handlers capture the target itself and ignore the sender.
                target.Connected += (sender, e) => TargetConnected?.Invoke(this, target);
                target.Disconnected += (sender, e) => TargetDisconnected?.Invoke(this, target);
                targets.Add(name, target);
            }
            // An existing target is activated too, and false leaves ActiveTarget as it was.
            if (activate)
            {
                ActiveTarget = target;
            }
            return target;
        }

        /// <inheritdoc />
        public Task BindTargetIO()
        {
            // The local copy keeps the task on this target even if ActiveTarget changes meanwhile.
            // A null Master means the target is not connected.
            RuntimeTarget target = ActiveTarget;
            if (target?.Master == null)
            {
                return Task.CompletedTask;
            }
            return Task.Run(() =>
            {
                // If this exchange throws, the returned task faults and the memory is not marked
                // as monitored.
                target.Master.Transact(master => master.Execute(target.Master.Node, ModbusMessage.ReportSlaveId, []));
                target.Memory.OnFirstMonitoringCompleted();
            });
        }

        /// <inheritdoc />
        public void ClearTargets()
        {
            foreach (RuntimeTarget target in targets.Values)
            {
                target.Disconnect();
            }
            // Removed targets keep their event handlers, so later events from them still reach
            // this manager.
            targets.Clear();
            ActiveTarget = null;
        }
    }
}
