/*
 * Drives a popup that stands for one pending NFC operation: setting NfcRequest asks the shared
 * NFCManager to authenticate, read or write, and the popup closes itself and raises
 * OperationCompleted when the manager reports a finished read, write, header write or
 * authentication. The constructor subscribes to five manager events and OnDispose removes the same
 * five, so a disposed popup stops reacting to them. Cancelling runs the caller's CancelAction and
 * drops the manager's pending request. A project change reported by the manager closes the popup
 * and shows a message; on OK the workspace is closed.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Services;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using ObvaVex.Mobile.NFC.File2CF;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.NFC.Events;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class NfcPopupViewModel : CustomPopupViewModel
    {
        #region Fields
        private NfcRequest nfcRequest;
        #endregion

        #region Properties
        public NfcRequest NfcRequest
        {
            get => nfcRequest;
            set
            {
                // one instance for the run (App.InitIoC): a request is made each time it is set, not only when it changes
                if (SetProperty(ref nfcRequest, value) || value != NfcRequest.None)
                {
                    // Reached when the value changed or is not None, so setting None again does
                    // nothing; None and any value without a case leave through default without
                    // sending a request.
                    switch (nfcRequest)
                    {
                        default:
                            return;
                        case NfcRequest.Auth:
                            NFCManager.AuthenticateRequest();
                            break;
                        case NfcRequest.Read:
                            NFCManager.ReadRequest();
                            break;
                        case NfcRequest.Write:
                            NFCManager.WriteRequest();
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Set by whoever opens the popup; it is cleared on completion and after running on cancel,
        /// so an action from a finished request does not run on a later cancel.
        /// </summary>
        public Action CancelAction { get; set; } = null;
        #endregion

        #region Events
        public event EventHandler OperationCompleted;
        #endregion

        #region Construction
        #region Constructors
        public NfcPopupViewModel()
        {
            CancelText = ApplicaStrings.Cancel;
            NFCManager.NfcReadDataCompleted += NfcService_NfcReadDataCompleted;
            NFCManager.NfcWriteCompleted += NfcService_NfcOperationCompleted;

            NFCManager.NfcAuthCompleted += NfcService_NfcOperationCompleted;
            NFCManager.NfcWriteHeaderCompleted += NfcService_NfcOperationCompleted;
            NFCManager.ProjectChanged += NFCManager_ProjectChanged;
        }
        #endregion
        #endregion

        #region Overrides
        protected override void OnDispose()
        {
            NFCManager.NfcReadDataCompleted -= NfcService_NfcReadDataCompleted;
            NFCManager.NfcWriteCompleted -= NfcService_NfcOperationCompleted;
            NFCManager.NfcAuthCompleted -= NfcService_NfcOperationCompleted;
            NFCManager.NfcWriteHeaderCompleted -= NfcService_NfcOperationCompleted;
            NFCManager.ProjectChanged -= NFCManager_ProjectChanged;
            base.OnDispose();
        }
        protected override void ExecuteOnCancel()
        {
            // Runs the caller's callback at most once for this request, then clears the manager's
            // pending request before the base cancel handling.
            CancelAction?.Invoke();
            CancelAction = null;
            NFCManager.ClearPendingRequest();
            base.ExecuteOnCancel();
        }
        #endregion

        #region Event Handlers
        private void NfcService_NfcReadDataCompleted(object sender, byte[] e)
        {
            // The read bytes are ignored here; the popup only needs to know the read finished, so
            // it takes the same path as the other completions.
            NfcService_NfcOperationCompleted(sender, EventArgs.Empty);
        }
        private void NfcService_NfcOperationCompleted(object sender, EventArgs e)
        {
            // the cancel action belongs to the request that set it
            CancelAction = null;
            Disappear();
            OperationCompleted?.Invoke(this, EventArgs.Empty);
        }
        private void NFCManager_ProjectChanged(object sender, NFCHeaderEventArg e)
        {
            // Unsubscribes while the message is open so a further project change raised meanwhile
            // does not run this handler again; it subscribes again only when the message closes
            // with a result other than OK.
            NFCManager.ProjectChanged -= NFCManager_ProjectChanged;
            NfcService_NfcOperationCompleted(sender, null);
            if (DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.ProjectChanged, null, DialogMessageType.Question, DialogButton.OK))
                == DialogResult.OK)
            {
                // Closes the workspace without waiting for it; in this branch the handler stays
                // unsubscribed.
                MobileWorkspace.Close(true).ConfigureAwait(false);
            }
            else
            {
                NFCManager.ProjectChanged += NFCManager_ProjectChanged;
            }

        }
        #endregion
    }

}
