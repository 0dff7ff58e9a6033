using System.Linq;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;

namespace ObvaVex.Commissioning.Mobile.Utils
{
    /// <summary>
    /// Lists of parameters of the profiles of a device
    /// </summary>
    public static class ModelsManagerListFilter
    {
        /// <summary>
        /// Gets the saved form of a profile, with its parameters in its order
        /// </summary>
        /// <param name="profile">Profile of the workspace</param>
        /// <param name="ioLink">Indicates whether the device is an IO-Link device (its profiles list the same parameters)</param>
        public static ProfileData TranslateList(Profile profile, bool ioLink)
        {
            return new ProfileData(profile.Name) { Password = profile.Password?.Name, Parameters = profile.Parameters.Select(p => p.Data).ToArray() };
        }
    }
}
