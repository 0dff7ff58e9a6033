using System.Threading;
using ObvaVex.Components.Entities;
using ObvaVex.Components.Services;

namespace ObvaVex.Components.ViewModels
{
    /// <summary>
    /// Base of the view models shown as dialogs: the dialog ends with <see cref="Disappear"/>, leaving its <see cref="Result"/>
    /// </summary>
    public class BaseDialogViewModel : NotificableEntity, IDialog
    {
        private readonly ManualResetEventSlim closed = new ManualResetEventSlim(true);
        private DialogResult result;

        public string BindId { get; set; }

        public bool IsModal { get; set; } = true;

        /// <summary>
        /// Result of the dialog
        /// </summary>
        public DialogResult Result
        {
            get => this.result;
            set => this.SetProperty(ref this.result, value);
        }

        protected IDialogService DialogService => IoC.Instance.Resolve<IDialogService>();

        public void Appear()
        {
            this.Result = DialogResult.None;
            this.closed.Reset();
        }

        /// <summary>
        /// Ends the dialog
        /// </summary>
        public void Disappear()
        {
            this.closed.Set();
        }

        /// <summary>
        /// Shows the dialog and waits until it ends (its view calls <see cref="Disappear"/>)
        /// </summary>
        public virtual DialogResult AppearDialog()
        {
            this.Appear();
            this.closed.Wait();
            return this.Result;
        }

        public void AppearForeground()
        {
            this.Appear();
        }
    }
}
