using System.Xml.Linq;
using System.Xml.Serialization;

namespace ObvaVex.Utils
{
    /// <summary>
    /// XML serialization helpers
    /// </summary>
    public static class XmlUtils
    {
        /// <summary>
        /// Serializes the object to an XML document
        /// </summary>
        public static XDocument ToXml(object value)
        {
            var document = new XDocument();
            using (var writer = document.CreateWriter())
            {
                new XmlSerializer(value.GetType()).Serialize(writer, value);
            }

            return document;
        }

        /// <summary>
        /// Reads an object from an XML file, or gives null when the file is missing
        /// </summary>
        public static T FromXml<T>(string path) where T : class
        {
            if (!System.IO.File.Exists(path))
            {
                return null;
            }

            using var stream = System.IO.File.OpenRead(path);
            return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }
    }
}
