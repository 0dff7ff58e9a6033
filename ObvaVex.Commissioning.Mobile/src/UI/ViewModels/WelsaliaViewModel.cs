using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Services;
using System.Windows.Input;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    /// <summary>
    /// Signs the user in to the content manager (Welsalia) with tenant, user and password
    /// </summary>
    public class WelsaliaViewModel : BaseMobileNavigableViewModel
    {
        private ICommand loginCommand;

        /// <summary>
        /// Gets or sets the tenant of the account
        /// </summary>
        public string Tenant { get; set; }

        /// <summary>
        /// Gets or sets the user name of the account
        /// </summary>
        public string User { get; set; }

        /// <summary>
        /// Gets or sets the password of the account
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Gets the command that signs in with the values entered
        /// </summary>
        public ICommand Login => loginCommand ?? (loginCommand = new DelegateCommand(ExecuteLogin));

        /// <summary>
        /// Initializes a new instance of the <see cref="WelsaliaViewModel"/> class.
        /// </summary>
        public WelsaliaViewModel()
        {
            PageTitle = ApplicaStrings.WelsaliaAuth;
        }

        /// <summary>
        /// Fills the fields with the account last signed in
        /// </summary>
        public override void Initialize()
        {
            var registryService = IoC.Instance.Resolve<IRegistryService>();
            registryService.TryGetValue<string>("ContentTenant", out string tenant, null);
            registryService.TryGetValue<string>("ContentUser", out string user, null);
            registryService.TryGetValue<string>("ContentPassword", out string password, null);
            Tenant = tenant;
            User = user;
            Password = password;
            RefreshAllPublicProperties();
        }

        /// <summary>
        /// Signs in; the account is stored and the page closed when the content manager gives a token
        /// </summary>
        private void ExecuteLogin()
        {
            var operation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Login);
            LoadingService.ExecuteOperationAsync(operation, async () =>
            {
                if (await MobileWorkspace.WelsaliaLogin(IoC.Instance.Resolve<IRegistryService>(), Tenant, User, Password) == null)
                {
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.LoginFail, DialogMessageType.Error));
                    return;
                }

                DispatcherService.ExecuteOnUiThread(Disappear);
            });
        }
    }
}
