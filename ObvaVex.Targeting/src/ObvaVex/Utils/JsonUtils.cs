using System.IO;
using Newtonsoft.Json;

namespace ObvaVex.Utils
{
    /// <summary>Serialization of objects to JSON.</summary>
    public static class JsonUtils
    {
        /// <summary>Serializes the object to indented JSON.</summary>
        public static string SerializeObject(object value) => JsonConvert.SerializeObject(value, Formatting.Indented);

        /// <summary>Serializes the object to indented JSON in the file indicated.</summary>
        public static void SerializeObject(object value, string filePath) => File.WriteAllText(filePath, SerializeObject(value));

        /// <summary>Serializes the object to compact JSON.</summary>
        public static string ToJson(object value) => JsonConvert.SerializeObject(value, Formatting.None);

        /// <summary>Serializes the object to compact JSON in the file indicated.</summary>
        public static void ToJson(object value, string filePath) => File.WriteAllText(filePath, ToJson(value));
    }
}
