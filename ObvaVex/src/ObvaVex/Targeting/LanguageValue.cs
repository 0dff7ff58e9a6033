using System.Xml.Serialization;

namespace ObvaVex.Targeting
{
    /// <summary>
    /// Text of a key in a language
    /// </summary>
    public class LanguageValue
    {
        public LanguageValue()
        {
        }

        public LanguageValue(string name, string text)
        {
            this.Name = name;
            this.Text = text;
        }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlText]
        public string Text { get; set; }
    }
}
