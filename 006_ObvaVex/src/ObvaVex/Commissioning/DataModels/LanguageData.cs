using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.DataModels
{
    /// <summary>
    /// Texts of a language: parameter descriptions and labels by key
    /// </summary>
    public class LanguageData
    {
        /// <summary>
        /// Two letter name of the language ("EN")
        /// </summary>
        public string Name { get; set; }

        public LanguageValue[] Values { get; set; } = new LanguageValue[0];
    }
}
