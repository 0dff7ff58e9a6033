using System.Windows.Input;

namespace ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses
{
    /// <summary>
    /// Base class of the view models of the popup pages: a cancel command, with the text of its button, that makes the popup disappear.
    /// </summary>
    public class CustomPopupViewModel : BaseMobileNavigableViewModel
    {
        #region Fields
        private string cancelText;
        #endregion

        #region Properties
        /// <summary>Gets or sets the text of the cancel button.</summary>
        public string CancelText { get => cancelText; set => SetProperty(ref cancelText, value); }

        /// <summary>Gets or sets the title of the popup, its page title.</summary>
        public string Title { get => PageTitle; set => PageTitle = value; }

        /// <summary>Gets the command run by the cancel button and the back button.</summary>
        public ICommand OnCancel { get; }
        #endregion

        #region Constructors
        public CustomPopupViewModel()
        {
            OnCancel = new DelegateCommand(ExecuteOnCancel);
        }
        #endregion

        #region Methods
        /// <summary>Cancels the popup: it disappears.</summary>
        protected virtual void ExecuteOnCancel() => Disappear();
        #endregion
    }
}
