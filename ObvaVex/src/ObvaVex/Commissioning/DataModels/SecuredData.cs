using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace ObvaVex.Commissioning.DataModels
{
    /// <summary>
    /// Data saved as an XML file, optionally with a signature beside it ("{file}.sign", SHA-256 of the file)
    /// that <see cref="Load"/> checks
    /// </summary>
    public abstract class SecuredData<T> where T : SecuredData<T>
    {
        /// <summary>
        /// Reads the data of the file
        /// </summary>
        /// <returns>The data; default when the file does not match its signature or is not valid XML of the data</returns>
        public static T Load(string path)
        {
            byte[] content = File.ReadAllBytes(path);
            string signPath = path + CommissioningConstants.SignExtension;
            if (File.Exists(signPath) && File.ReadAllText(signPath).Trim() != Convert.ToHexString(SHA256.HashData(content)))
            {
                return default;
            }

            try
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(new MemoryStream(content));
            }
            catch (InvalidOperationException)
            {
                return default;
            }
        }

        /// <summary>
        /// Writes the data to the file
        /// </summary>
        /// <param name="path">Path of the file</param>
        /// <param name="sign">Writes the signature too</param>
        public void Save(string path, bool sign)
        {
            var stream = new MemoryStream();
            new XmlSerializer(typeof(T)).Serialize(stream, this);
            File.WriteAllBytes(path, stream.ToArray());
            if (sign)
            {
                File.WriteAllText(path + CommissioningConstants.SignExtension, Convert.ToHexString(SHA256.HashData(stream.ToArray())));
            }
        }
    }
}
