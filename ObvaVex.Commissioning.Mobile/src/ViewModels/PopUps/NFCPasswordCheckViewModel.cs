using ObvaVex.Commissioning.Mobile.Resources;

namespace ObvaVex.Commissioning.Mobile.ViewModels.PopUps
{
    /// <summary>
    /// Page that asks the password of the locked NFC tag: once its <see cref="PasswordManagerViewModel.PasswordLenght"/> characters
    /// are typed the page closes and the NFC manager authenticates with it; a tag that refuses it stays locked.
    /// </summary>
    public class NFCPasswordCheckViewModel : PasswordManagerViewModel
    {
        #region Fields
        private string password;
        #endregion

        #region Properties
        public override string Password
        {
            get => password;
            set
            {
                if (SetProperty(ref password, value) && ValidLenghtPassword(value))
                {
                    Disappear();
                    NFCManager.Authenticate(value);
                }
            }
        }
        #endregion

        #region Construction
        public NFCPasswordCheckViewModel()
        {
            PageTitle = ApplicaStrings.Password;
        }
        #endregion
    }
}
