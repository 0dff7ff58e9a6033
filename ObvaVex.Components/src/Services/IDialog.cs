using ObvaVex.Components.ViewModels;

namespace ObvaVex.Components.Services
{
    /// <summary>General interface for a dialog window.</summary>
    public interface IDialog : INavigableViewModel
    {
        /// <summary>Open a dialog that is centered on the applications, main window.</summary>
        /// <returns>Result of the dialog based on button that was pressed to close this dialog.</returns>
        DialogResult AppearDialog();

        /// <summary>Open a non-modal dialog </summary>
        void AppearForeground();

        /// <summary>Result of the dialog based on button that was pressed to close this dialog.</summary>
        DialogResult Result { get; }
    }
}
