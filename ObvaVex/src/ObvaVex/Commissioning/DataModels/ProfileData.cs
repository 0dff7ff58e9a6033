using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.DataModels
{
    /// <summary>
    /// Saved profile (*.stprofile): the parameters a kind of user sees, for an application
    /// </summary>
    public class ProfileData : SecuredData<ProfileData>
    {
        public ProfileData()
        {
        }

        public ProfileData(string name)
        {
            this.Name = name;
        }

        public string Name { get; set; }

        /// <summary>
        /// Application the profile is for
        /// </summary>
        public ApplicationInfo Info { get; set; }

        /// <summary>
        /// Name of the parameter whose value is the password of the profile (null: no password)
        /// </summary>
        public string Password { get; set; }

        public ParameterData[] Parameters { get; set; } = new ParameterData[0];
    }
}
