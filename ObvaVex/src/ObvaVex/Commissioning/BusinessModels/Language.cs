using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ObvaVex.Commissioning.DataModels;

namespace ObvaVex.Commissioning.BusinessModels
{
    /// <summary>
    /// Texts of a language by key (parameter names, labels)
    /// </summary>
    public class Language
    {
        private readonly Dictionary<string, string> texts;

        public Language(LanguageData data)
        {
            this.Data = data;
            this.texts = data.Values.GroupBy(v => v.Name).ToDictionary(g => g.Key, g => g.First().Text);
        }

        public LanguageData Data { get; }

        /// <summary>
        /// Gets the language of the data
        /// </summary>
        public static Language Parse(LanguageData data)
        {
            return new Language(data);
        }

        /// <summary>
        /// Two letter name of the language ("EN")
        /// </summary>
        public string Name => this.Data.Name;

        /// <summary>
        /// Gets the text of the key, or null
        /// </summary>
        public string GetValue(string key)
        {
            return key != null && this.texts.TryGetValue(key, out string text) ? text : null;
        }
    }

    /// <summary>
    /// Localization file (*.sti18n, XML): the texts of every language of the content
    /// </summary>
    [XmlRoot("Internationalization")]
    public class InternationalizationData
    {
        [XmlElement("Language")]
        public LanguageData[] Languages { get; set; } = new LanguageData[0];

        public static InternationalizationData Load(string path)
        {
            return ObvaVex.Utils.XmlUtils.FromXml<InternationalizationData>(path);
        }
    }
}
