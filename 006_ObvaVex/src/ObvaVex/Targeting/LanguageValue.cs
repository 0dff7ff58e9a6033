using System.Xml.Serialization;

namespace ObvaVex.Targeting
{
    /// <summary>
    /// Text of a key in a language
    /// </summary>
    public class LanguageValue
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlText]
        public string Text { get; set; }
    }
}
