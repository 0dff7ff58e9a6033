/*
 * Base for password popups that share one fixed length rule: subclasses supply Password, and the
 * helpers check it is exactly PSW_LENGHT characters and build the matching message.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Services;
using ObvaVex.Components.Commands;

namespace ObvaVex.Commissioning.Mobile.ViewModels.PopUps
{
    public abstract class PasswordManagerViewModel : BaseMobileNavigableViewModel
    {
        public const int PSW_LENGHT = 4;
        #region Properties
        public abstract string Password { get; set; }

        public int PasswordLenght => PSW_LENGHT;
        #endregion

        #region Protected
        protected bool ValidLenghtPassword(string passwordToValidate)
        {
            // Null fails, and only an exact length of 4 passes: "123" and "12345" both fail.
            if (passwordToValidate != null && passwordToValidate.Length == PasswordLenght)
            {
                return true;
            }
            return false;
        }
        protected string LenghtPasswordValidation(string passwordToValidate)
        {
            if (!ValidLenghtPassword(passwordToValidate))
            {
                return string.Format(ApplicaStrings.PasswordMustBeOfNCharacters, PasswordLenght);
            }
            // An empty string, not null, signals a valid length.
            return string.Empty;
        }
        #endregion
    }
}
