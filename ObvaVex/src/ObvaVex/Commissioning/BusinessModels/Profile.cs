using System.Collections.Generic;
using System.Linq;

namespace ObvaVex.Commissioning.BusinessModels
{
    /// <summary>
    /// Set of parameters a kind of user works with, optionally protected by the value of a password parameter
    /// </summary>
    public class Profile
    {
        /// <summary>
        /// Name of the profile of the manufacturer, with every parameter
        /// </summary>
        public const string ReservedPriberoProfile = CommissioningConstants.PriberoProfile;

        public Profile(string name, IEnumerable<ProfileParameter> parameters, Parameter password)
        {
            this.Name = name;
            this.Parameters = parameters.ToList();
            this.Password = password;
        }

        public string Name { get; }

        public List<ProfileParameter> Parameters { get; }

        /// <summary>
        /// Parameter whose device value is the password of the profile, null when there is none
        /// </summary>
        public Parameter Password { get; }

        public Parameter GetParameter(string name)
        {
            return this.Parameters.FirstOrDefault(parameter => parameter.Name == name);
        }
    }
}
