using System.Collections.Generic;

namespace ObvaVex.Commissioning.Mobile.Welsalia
{
    /// <summary>
    /// Answer of <see cref="WelsaliaAPI.GetUser"/>: the profiles of the user
    /// </summary>
    public class UserResponse
    {
        /// <summary>
        /// Profiles of the user by application (e.g. "contentmanager": ["developer"])
        /// </summary>
        public Dictionary<string, List<string>> Profiles { get; set; }
    }
}
