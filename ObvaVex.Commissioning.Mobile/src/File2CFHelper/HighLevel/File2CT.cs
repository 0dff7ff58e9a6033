using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace File2CFHelper.HighLevel
{
    /// <summary>
    /// Translations file of a legacy (pCO) device (.2ct)
    /// </summary>
    /// <remarks>
    /// XML: root <c>File2CT</c> with <c>Language ISOName</c> elements holding <c>Key Name</c> elements, each with
    /// <c>Translation Description</c> elements.
    /// </remarks>
    public class File2CT
    {
        /// <summary>
        /// The languages of the file
        /// </summary>
        public LanguagesDefinition LanguagesDefinition { get; } = new LanguagesDefinition();

        /// <summary>
        /// Reads the file
        /// </summary>
        /// <param name="path">Path of the .2ct file</param>
        public void Load(string path)
        {
            foreach (XElement language in XDocument.Load(path).Root.Elements("Language"))
            {
                var definition = new LanguageDefinition { ISOName = (string)language.Attribute("ISOName") };
                foreach (XElement key in language.Elements("Key"))
                {
                    var keyDefinition = new KeyDefinition { Name = (string)key.Attribute("Name") };
                    foreach (var (translation, index) in key.Elements("Translation").Select((t, i) => (t, i)))
                    {
                        keyDefinition.Translations[index] = new Translation { Description = (string)translation.Attribute("Description") };
                    }
                    definition.Keys[keyDefinition.Name] = keyDefinition;
                }
                LanguagesDefinition.Languages[definition.ISOName] = definition;
            }
        }
    }

    /// <summary>
    /// The languages of a .2ct file by ISO name
    /// </summary>
    public class LanguagesDefinition
    {
        public Dictionary<string, LanguageDefinition> Languages { get; } = new Dictionary<string, LanguageDefinition>();
    }

    /// <summary>
    /// A language: its texts by key
    /// </summary>
    public class LanguageDefinition
    {
        public string ISOName { get; set; }
        public Dictionary<string, KeyDefinition> Keys { get; } = new Dictionary<string, KeyDefinition>();
    }

    /// <summary>
    /// A text key and its translations, in file order
    /// </summary>
    public class KeyDefinition
    {
        public string Name { get; set; }
        public Dictionary<int, Translation> Translations { get; } = new Dictionary<int, Translation>();
    }

    /// <summary>
    /// A translation of a key
    /// </summary>
    public class Translation
    {
        public string Description { get; set; }
    }
}
