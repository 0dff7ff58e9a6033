/*
 * Base view model for screens that show web content served by a local server. It resolves
 * LocalServersManager and AtviseManager from the IoC container on first use. The constructor turns
 * server management on and takes the content URL from AtviseManager. Initialize requires that URL
 * and starts listening when the server is not already active. Release stops the server only once
 * the display stack is empty. OnFinalize pops this screen's display before calling Release, so
 * that emptiness check sees the stack without it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Commissioning.WebServices;
using ObvaVex.Commissioning.WebServices.Atvise.Services;

namespace ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses
{
    public class WebContentViewModel : InteractionCommandsViewModel
    {
        private LocalServersManager localServersManager;
        /// <summary>
        /// Resolved on first access and then cached in the field, so every later use goes to the
        /// same instance.
        /// </summary>
        protected LocalServersManager LocalServersManager => localServersManager ?? (localServersManager = IoC.Instance.Resolve<LocalServersManager>());

        private AtviseManager atviseManager;
        protected AtviseManager AtviseManager => atviseManager ?? (atviseManager = IoC.Instance.Resolve<AtviseManager>());

        private string webContentUrl;
        public string WebContentUrl {
            get { return webContentUrl; }
            set { this.SetProperty(ref webContentUrl, value, nameof(WebContentUrl));
            }
        }

        private string domain;

        public string Domain
        {
            get => domain;
            set => this.SetProperty(ref domain, value, nameof(Domain));
        }

        /// <summary>
        /// When false, this view model leaves the local server and the display stack alone, in
        /// Initialize, Release and OnFinalize.
        /// </summary>
        private bool manageWebService;
        public bool ManageWebService {
            get { return manageWebService; }
            set { this.SetProperty(ref manageWebService, value, nameof(ManageWebService)); }
        }

        private bool isDebuggable;
        public bool IsDebuggable {
            get { return isDebuggable; }
            set { this.SetProperty(ref isDebuggable, value, nameof(IsDebuggable)); }
        }

        /// <summary>
        /// Unlike the other properties, the setter raises change notification on every assignment,
        /// even when the same sequence is set again.
        /// </summary>
        private IEnumerable<Cookie> cookies;
        public IEnumerable<Cookie> Cookies {
            get => this.cookies;
            set {
                this.cookies = value;
                OnPropertyChanged("Cookies");
            }
        }

        public WebContentViewModel()
        {
            this.ManageWebService = true;
            this.WebContentUrl = AtviseManager.GetWebContentUrl();
        }

        public void SetRootFolder(string rootFolder)
        {
            LocalServersManager.FilesRootPath = rootFolder;
        }

        public override void Initialize()
        {
            base.Initialize();
            // An empty URL means there is no content to show, so initialization stops here with an
            // exception.
            if (string.IsNullOrEmpty(WebContentUrl))
            {
                throw new ArgumentNullException(nameof(WebContentUrl));
            }

            // A fresh server start resets the display stack to a single root entry. That entry is
            // what OnFinalize later pops.
            if (this.ManageWebService && !LocalServersManager.IsActive)
            {
                AtviseManager.Clear();
                AtviseManager.AddDisplayToStack("_ root _");
                LocalServersManager.StartListen();
            }

            var workspaceViewModel = (WorkspaceManagerViewModel) IoC.Instance.Resolve<WorkspaceDesignerViewModel>();
            // Debugging of the web content is enabled only for developer users.
            this.IsDebuggable = workspaceViewModel.IsDeveloperUser;
        }

        public override void Release()
        {
            // Other screens may still have displays on the stack. In that case the shared server
            // keeps running.
            if (this.ManageWebService && AtviseManager.DisplaysCodesOnStack.Count() == 0)
            {
                LocalServersManager.StopListen();
            }

            base.Release();
        }

        /// <summary>
        /// Empty hooks that derived screens override to react to loading and error states.
        /// </summary>
        public virtual void ShowLoading()
        {
        }

        public virtual void HideLoading()
        {
        }

        public virtual void OnError()
        {
        }

        protected override void OnFinalize()
        {
            if (ManageWebService) AtviseManager.RemoveAndGetLastStackDisplay();
            Release();

            base.OnFinalize();
        }
    }
}
