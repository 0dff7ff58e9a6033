/*
 * Application root. The constructor restores the interface language, then starts a background task
 * that copies bundled .tdef target definitions out of the assembly into the targets folder and
 * loads them. It then hooks the task exception events and shows either the disclaimer or the
 * connection page, depending on the stored EULA version. The lifecycle overrides switch the dialog
 * service's sleeping flag and HTTP monitoring together. OnStart also wipes log entries and the log
 * database when the stored database version differs from the current one. All exception hooks feed
 * one routine that writes a crash report file under the documents folder.
 */
using ObvaVex.Commissioning.Mobile.Http;
using ObvaVex.Commissioning.Mobile.Legacy;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Atvise;
using ObvaVex.Commissioning.Mobile.UI.Views;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Mobile.ViewModels;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Services;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Commissioning.WebServices;
using ObvaVex.Commissioning.WebServices.Atvise.Services;
using ObvaVex.Components.Services;
using ObvaVex.Components.ViewModels;
using ObvaVex.CloudServices;
using ObvaVex.Services;
using ObvaVex.Targeting.Services;
using ObvaVex.Utils;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI
{
    public partial class App : Application
    {
        private IRegistryService registryService;
        /// <summary>
        /// Resolved from the container on first access and cached in the field afterwards, so the
        /// registrations made in InitIoC must exist before the constructor first touches this
        /// property.
        /// </summary>
        protected IRegistryService RegistryService { get { return registryService ?? (registryService = IoC.Instance.Resolve<IRegistryService>()); } }

        private LocalServersManager localServersManager;
        protected LocalServersManager LocalServersManager { get { return localServersManager ?? (localServersManager = IoC.Instance.Resolve<LocalServersManager>()); } }

        private MobileDialogService dialogService;
        /// <summary>
        /// The "as" cast makes this null when the registered IDialogService is not a
        /// MobileDialogService, and the lifecycle methods then dereference it.
        /// </summary>
        protected MobileDialogService DialogService { get { return dialogService ?? (dialogService = IoC.Instance.Resolve<IDialogService>() as MobileDialogService); } }

        /// <summary>
        /// When set before the landing page opens, this replaces the default connection view model
        /// once the EULA has been accepted.
        /// </summary>
        public static BaseMobileNavigableViewModel InitialViewModel { get; set; }

        public App()
        {
            this.InitializeComponent();
            // Runs after the XAML is loaded and before any registry access, so a subclass can
            // prepare state that the language and landing-page steps rely on.
            this.CustomInitializations();
            RegistryService.TryGetValue(ContentManagerApi.BaseUrlKey, out string contentManagerUrl);
            if (string.IsNullOrWhiteSpace(contentManagerUrl)) RegistryService.TrySetValue(ContentManagerApi.BaseUrlKey, ApplicationConstants.ContentManagerDefaultUrl);
            
            // A stored value wins. Without one, the system language is used, and "en-US" only if
            // that also returns null.
            if (!RegistryService.TryGetValue("ApplicationLanguage", out string persistedLanguageCulture, "en-US"))
                persistedLanguageCulture = IoC.Instance.Resolve<LanguageService>().GetSystemLanguage() ?? "en-US";
            LanguageService.SetLanguage(persistedLanguageCulture);

            //Init all supported target file
            Task.Run(
                    new Action(() =>
                              {
                                  // Resources are matched by this namespace prefix and the .tdef
                                  // suffix. A resource named "<prefix>a.tdef" is written as
                                  // "a.tdef" inside the targets folder.
                                  var rootPathResources = typeof(Constants).Namespace + ".Assets.";

                                  var assembly = Assembly.GetAssembly(typeof(Constants));
                                  foreach (var embeddedTargetFile in assembly.GetManifestResourceNames().Where(name => (name.StartsWith(rootPathResources) && (name.EndsWith(".tdef")))))
                                  {
                                      var currentTargetFilePath = PathUtils.Combine(CommissioningConstants.TargetsDir, embeddedTargetFile.Replace(rootPathResources, string.Empty));
                                      // Existing files are never overwritten, so a definition
                                      // already on disk takes precedence over the bundled copy.
                                      if (!File.Exists(currentTargetFilePath))
                                      {
                                          Directory.CreateDirectory(CommissioningConstants.TargetsDir);

                                          using (Stream src = assembly.GetManifestResourceStream(embeddedTargetFile))
                                          using (FileStream dst = File.Create(currentTargetFilePath))
                                              src.CopyTo(dst);
                                      }
                                  }

                                  // Loading happens in the same task after copying, so bundled
                                  // definitions are on disk first. The constructor does not wait
                                  // for this task, so the landing page can appear before loading
                                  // finishes.
                                  ObvaVex.Targeting.TargetsInfoManager.LoadTargetsInfo(CommissioningConstants.TargetsDir);
                              })
            );            
            
            // Both task-related hooks are routed to the crash-file writer, tagged with their own
            // source name.
            IoC.Instance.Resolve<ITaskService>().UnhandledTaskException += UnhandledTaskException;
            TaskScheduler.UnobservedTaskException += UnobservedTaskException;

            if (Device.RuntimePlatform == Device.iOS)
            {
                MainPage = new Page();
            }

            OpenLandingPage();
        }

        protected override void OnStart()
        {
            LoggerTrace.Write($"{nameof(OnStart)}: Application [{DateTime.UtcNow}]");

            IoC.Instance.Resolve<WorkspaceDesignerViewModel>().ClearOldCachedLogs();

            // Any failure here is swallowed. If it happens before TrySetValue, the stored version
            // stays stale and the cleanup is retried on the next start.
            try
            {
                // A missing entry yields -1, which differs from any non-negative database version,
                // so a first start also takes the cleanup path.
                RegistryService.TryGetValue("LogMgmtDBVersion", out int persistedLogMgmtDBVersion, -1);

                int actualLogMgmtDBVersion = IoC.Instance.Resolve<ObvaVex.Commissioning.Mobile.Services.Contracts.ILogsDbService>().GetDBVersion();

                if (persistedLogMgmtDBVersion != actualLogMgmtDBVersion)
                {
                    // The "DataLog-" registry entries are dropped and the new version recorded
                    // before the database is deleted.
                    var savedLogMgmtKeys = RegistryService.GetKeys().Where(k => k.StartsWith("DataLog-")).ToList();
                    RegistryService.RemoveMultiple(savedLogMgmtKeys);
                    RegistryService.TrySetValue("LogMgmtDBVersion", actualLogMgmtDBVersion);

                    IoC.Instance.Resolve<ObvaVex.Commissioning.Mobile.Services.Contracts.ILogsDbService>().DeleteDB();
                }
            }
            catch (Exception)
            {
            }

            this.LocalServersManager.StartListen();

            // OnStart, OnSleep and OnResume always set the sleeping flag and HTTP monitoring as a
            // pair: sleeping means monitoring is off.
            DialogService.IsSleeping = false;

            BaseHttpManager.MonitoringEnabled = true;
        }

        protected override void OnSleep()
        {
            LoggerTrace.Write($"{nameof(OnSleep)}: Application [{DateTime.UtcNow}]");

            DialogService.IsSleeping = true;

            BaseHttpManager.MonitoringEnabled = false;
        }

        protected override void OnResume()
        {
            LoggerTrace.Write($"{nameof(OnResume)}: Application [{DateTime.UtcNow}]");

            DialogService.IsSleeping = false;

            BaseHttpManager.MonitoringEnabled = true;
        }


        #region [Public Methods]

        /// <summary>
        /// Public entry point, so code outside the class can run the protected OnResume logic.
        /// </summary>
        public void ResumeApplication()
        {
            this.OnResume();
        }
        
        /// <summary>
        /// Startup ioc registrations and initialization
        /// </summary>
        public static void InitIoC()
        {
            //register normal interfaces
            IoC.Instance.Register<WorkspaceDesignerViewModel, MobileWorkspace>(doForceRegistration: true);
            IoC.Instance.Register<LocalServersManager>(doForceRegistration: true);
            IoC.Instance.Register<ConversionService>(doForceRegistration: true);
            IoC.Instance.Register<IGeolocationService, MobileGeolocationService>(doForceRegistration: true);

            IoC.Instance.Register<IRegistryService, MobileSettingsService>(doForceRegistration: true);

            IoC.Instance.Register<AtviseManager>(doForceRegistration: true);
            IoC.Instance.Register<BaseNavigateToService, NavigateToService>(false);
            IoC.Instance.Register<BaseOpenDocumentService, OpenDocumentService>(false);
            IoC.Instance.Register<BaseExportDeviceInfoService, ExportDeviceInfoService>(false);
            IoC.Instance.Register<BaseSetAppConfigService, SetAppConfigService>(false);
            IoC.Instance.Register<BaseEditParameterService, EditParameterService>(false);
            IoC.Instance.Register<BaseDeviceInfoService, DeviceInfoService >(false);
            IoC.Instance.Register<BaseEditMultistateParameterService, EditMultistateParameterService>(false);
            IoC.Instance.Register<BaseGetConnectionChannelService, GetConnectionChannelService>(false);
            IoC.Instance.Register<BaseInvokeCommandService, InvokeCommandService >(false);

            IoC.Instance.Register<ILoadingService, MobileLoadingService>(doForceRegistration: true);
            IoC.Instance.Register<ITargetsManager, TargetsManager>(doForceRegistration: true);

            IoC.Instance.Register<TextMessageViewModel>(doForceRegistration: true);
            // these view models take the workspace's and the NFC manager's events for the whole run: one instance of each
            IoC.Instance.Register<ConnectionViewModel>(doForceRegistration: true);
            IoC.Instance.Register<NfcPopupViewModel>(doForceRegistration: true);
            IoC.Instance.Register<CommunicationStatusService>(doForceRegistration: true);            

            IoC.Instance.Register<LegacyManager>(doForceRegistration: true);
            IoC.Instance.Register<IPosixZoneService, DefaultPosixZoneService>(doForceRegistration: true);
            IoC.Instance.Register<ObvaVex.Commissioning.Mobile.Services.Contracts.ILogsDbService, LogsDatabase>(false);
            IoC.Instance.Register<MultistateService>(true);

            IoC.Instance.Register<ObvaVex.Commissioning.Mobile.Services.Contracts.IPopupService, PopupService>(doForceRegistration: true);
            IoC.Instance.Register<IDispatcherService, FormsDispatcherService>(false);
            IoC.Instance.Register<ITaskService, FormsDispatcherService>(false);
            IoC.Instance.Register<IMobileNavigator, MainMasterDetailPage>(doForceRegistration: true);

            IoC.Instance.Register<ObvaVex.Commissioning.Contracts.IResourcesDictionaryService, ResourcesDictionaryService>(doForceRegistration: false);
        }

        public static void RegisterBaseUnhandledExceptionManager()
        {
            // Static, so it can be hooked before any App instance exists; it writes crash files
            // through the same routine as the task hooks.
            AppDomain.CurrentDomain.UnhandledException += UnhandledException;
        }
        #endregion

        #region [Protected Methods]
        protected virtual void OpenLandingPage()
        {
            // Only version 1 counts as accepted. A missing entry (default 0) or any other value
            // shows the disclaimer.
            RegistryService.TryGetValue("EulaVersion", out int persistedEulaVersion, 0);

            if (persistedEulaVersion == 1)
                (InitialViewModel ?? MasterPageViewModel.ConnectionViewModelFactory()).Appear();
            else
                IoC.Instance.Resolve<DisclaimerViewModel>().Appear();
        }

        /// <summary>
        /// Empty hook, called by the constructor right after InitializeComponent.
        /// </summary>
        protected virtual void CustomInitializations()
        {
        }
        #endregion

        #region [Private Methods]
        private void UnhandledTaskException(object sender, TaskExceptionEventArgs e)
        {
            // Task exceptions are wrapped with IsTerminating set to false before being written as
            // crash files.
            CurrentDomain_UnhandledException(sender, new UnhandledExceptionEventArgs(e.Exception, false), $"{nameof(UnhandledTaskException)}");
        }

        private void UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            CurrentDomain_UnhandledException(sender, new UnhandledExceptionEventArgs(e.Exception, false), $"{nameof(UnobservedTaskException)}");
        }

        private static void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            CurrentDomain_UnhandledException(sender, e, $"{nameof(AppDomain.CurrentDomain.UnhandledException)}");
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e, string source)
        {
            string docsDir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            string logInfosFullFilename = PathUtils.Combine(docsDir, "LogInfos", "logInfos.nfo");

            #region [Build exception message]
            string deviceGUID = string.Empty;
            string[] logInfosContent = new string[] { };
            StringBuilder exceptionMessageBuilder = new StringBuilder();
            exceptionMessageBuilder.AppendLine($"[{source}]{Environment.NewLine}");

            if (File.Exists(logInfosFullFilename))
            {
                logInfosContent = File.ReadAllLines(logInfosFullFilename);
                if (logInfosContent.Length > 0)
                {
                    string[] deviceGUIDLine = logInfosContent[0].Split(':');
                    // "Id:abc" gives "abc". A line with no colon or with several colons gives
                    // null, which is replaced by a new random GUID. If the file is missing or
                    // empty, the GUID stays an empty string.
                    deviceGUID = (deviceGUIDLine.Length == 2) ? deviceGUIDLine[1] : null;
                    if (string.IsNullOrEmpty(deviceGUID))
                    {
                        deviceGUID = Guid.NewGuid().ToString();
                    }


                    exceptionMessageBuilder.AppendLine(" --- Device Informations --- ");
                    logInfosContent.ForEach(i => exceptionMessageBuilder.AppendLine(i));
                    exceptionMessageBuilder.AppendLine();
                }
            }

            exceptionMessageBuilder.AppendLine(e.ToString());
            exceptionMessageBuilder.AppendLine(e.ExceptionObject.ToString());

            exceptionMessageBuilder.AppendLine(LoggerTrace.ToString());

            // "Os:Android" gives "Android"; a missing line gives "Unknown". With extra colons,
            // only the text after the last colon is used.
            string deviceOS = (logInfosContent.Length > 1 ? logInfosContent[1] : "Unknown:Unknown").Split(':')?.LastOrDefault();
            string project = (logInfosContent.Length > 3 ? logInfosContent[3] : "Unknown:Unknown").Split(':')?.LastOrDefault();
            // The name joins project, app name, OS, source and GUID with underscores and ends with
            // a local timestamp, so reports of the same kind never overwrite each other except
            // within the same second.
            string filename = $"{project}_{ApplicationConstants.AppName}_{deviceOS}_{source}_{deviceGUID}_{DateTime.Now:yyyy-MM-dd-HH-mm-ss}.txt";
            #endregion

            // Reports are grouped in folders by source and then by OS.
            string crashLogDirpath = PathUtils.Combine(docsDir, "CrashLogsQueue", source, deviceOS);
            if (!Directory.Exists(crashLogDirpath)) Directory.CreateDirectory(crashLogDirpath);
            File.WriteAllText(PathUtils.Combine(crashLogDirpath, filename), exceptionMessageBuilder.ToString());
        }
        #endregion
    }
}
