using System;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Targeting.BusinessModels;

namespace ObvaVex.Targeting.Messages
{
    /// <summary>
    /// Message about an operation on a target
    /// </summary>
    public class TargetMessage
    {
        public TargetMessage(TargetOperation operation, RuntimeTarget target)
        {
            this.Operation = operation;
            this.Target = target;
        }

        public TargetOperation Operation { get; }

        public RuntimeTarget Target { get; }
    }

    /// <summary>
    /// Delivers the messages about the targets to the listeners of the application
    /// </summary>
    public class Messenger
    {
        #region Properties

        public static Messenger Instance { get; } = new Messenger();

        #endregion

        #region Events

        /// <summary>
        /// Raised for each message sent
        /// </summary>
        public event EventHandler<TargetMessage> MessageReceived;

        #endregion

        #region Methods

        public void Send(TargetMessage message)
        {
            this.MessageReceived?.Invoke(this, message);
        }

        #endregion
    }
}
