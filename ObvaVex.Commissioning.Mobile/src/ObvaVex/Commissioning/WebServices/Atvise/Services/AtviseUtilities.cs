using System.Linq;

namespace ObvaVex.Commissioning.WebServices.Atvise.Services
{
    /// <summary>
    /// Helpers for the node addresses of the dynamic web UI
    /// </summary>
    public static class AtviseUtilities
    {
        /// <summary>
        /// Gets the parameter name of a node address: its last dot-separated segment, without namespace prefix
        /// ("ns=1;s=AGENT.OBJECTS.Plant.SetPoint" gives "SetPoint")
        /// </summary>
        public static string GetParameterTrimmedName(string node)
        {
            string path = node?.Split(';').Last() ?? string.Empty;
            if (path.StartsWith("s="))
                path = path.Substring(2);
            return path.Split('.').Last().Trim();
        }
    }
}
