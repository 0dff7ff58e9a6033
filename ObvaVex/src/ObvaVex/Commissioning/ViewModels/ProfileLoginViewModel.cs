using System.Linq;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Components.Services;
using ObvaVex.Components.ViewModels;

namespace ObvaVex.Commissioning.ViewModels
{
    /// <summary>
    /// Asks which profile to open and, when the profile is protected, its password
    /// </summary>
    public class ProfileLoginViewModel : BaseDialogViewModel
    {
        public Profile[] Profiles { get; set; }

        public Profile SelectedProfile { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Password typed for <see cref="SelectedProfile"/>
        /// </summary>
        public string Password { get; private set; }

        /// <summary>
        /// Asks the profile (when there is more than one) and its password through the dialog service
        /// </summary>
        public override DialogResult AppearDialog()
        {
            this.Appear();
            if (this.Profiles.Length > 1)
            {
                var names = this.DialogService.SelectInput(new DialogInputSettings(this.Title, this.Title, this.Profiles.Select(p => p.Name), false, this.SelectedProfile?.Name));
                this.SelectedProfile = names == null ? null : this.Profiles.FirstOrDefault(p => p.Name == names.FirstOrDefault());
            }

            if (this.SelectedProfile?.Password != null)
            {
                this.Password = this.DialogService.RequestInput(new DialogInputSettings(this.SelectedProfile.Name, CommissioningStrings.Profile, DialogInputType.Password, null, null));
            }

            this.Result = this.SelectedProfile == null || (this.SelectedProfile.Password != null && this.Password == null) ? DialogResult.Cancel : DialogResult.Ok;
            this.Disappear();
            return this.Result;
        }
    }
}
