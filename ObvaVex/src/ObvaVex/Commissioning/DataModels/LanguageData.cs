using System.IO;
using System.Xml.Serialization;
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

        /// <summary>
        /// Reads a language from its XML (root <c>LanguageData</c>, the content of a <c>Language</c> element of a *.sti18n file)
        /// </summary>
        /// <param name="data">The XML</param>
        public static LanguageData Load(byte[] data)
        {
            return (LanguageData)new XmlSerializer(typeof(LanguageData)).Deserialize(new MemoryStream(data));
        }
    }
}
