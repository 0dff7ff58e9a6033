/*
 * NFC adapter that turns pending NFC work into an operation on the shared loading service. When
 * the base class asks it to process pending requests, the tag is connected and the manager isn't
 * paused, it runs the manager's pending request. If there is none, or it has already been
 * performed, and the default action is enabled, it reads from the tag instead. The executing flag
 * stops a second run from starting while one is in progress.
 */
using ObvaVex.Commissioning.Mobile.Droid.Services;
using ObvaVex.Commissioning.Mobile.NFC;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Components.Services;
using static ObvaVex.IoC;
using ObvaVex.Mobile.NFC;
using System;
using static ObvaVex.Commissioning.Mobile.NFC.BaseNFCManager;

namespace ObvaVex.Commissioning.Mobile.Droid.NFC
{
    public class SToneNFC : BaseNFCAdapter
    {
        #region [Fields]

        private readonly DroidNFCManager nfcManager;

        private ILoadingService loadingService;
        private bool executing = false;
        #endregion

        #region [Properties]

        /// <summary>
        /// Resolved from the IoC container on first use and kept afterwards.
        /// </summary>
        public ILoadingService LoadingService => loadingService ?? (loadingService = Instance.Resolve<ILoadingService>());

        #endregion

        #region [Construtor]

        public SToneNFC(BaseNFCManager nfcManager)
        {
            if (nfcManager == null)
            {
                throw new ArgumentNullException(nameof(nfcManager));
            }

            // The manager must be a DroidNFCManager; any other BaseNFCManager throws
            // InvalidCastException here.
            this.nfcManager = (DroidNFCManager)nfcManager;
        }
        #endregion

        #region [ProcessNfcPendigRequests]

        protected override void ProcessNfcPendigRequests()
        {
            if (IsConnected && !this.nfcManager.IsPaused)
            {
                // The same operation object is passed to ManageRequest, so the request can report
                // through it.
                var operation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading, 100, -1);
                
                LoadingService.ExecuteOperationAsync(operation, () =>
                {
                    // A run that starts while another is still inside the try returns at once and
                    // does nothing.
                    if (executing)
                    {
                        return;
                    }
                    
                executing = true;
                    try
                    {
                        if (nfcManager.PendingRequest != null && !nfcManager.PendigRequestAlreadyPerformed())
                        {
                            nfcManager.ManageRequest(operation);
                        }
                        else if (nfcManager.UseDefaultAction)
                        {
                            nfcManager.ReadRequest();
                        }
                    }
                    finally
                    {
                        // Cleared in a finally block, so a throwing request doesn't block later
                        // runs.
                        executing = false;
                    }
                });
            }
        }
        #endregion
    }
}
