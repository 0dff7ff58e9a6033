using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using File2CFHelper.HighLevel.CF;

namespace File2CFHelper.HighLevel
{
    /// <summary>
    /// Configuration file of a legacy (pCO) device (.2cf): the device and the variables of its supervisor ports
    /// </summary>
    /// <remarks>
    /// XML: root <c>File2CF</c> with a <c>Device HWType FWVer</c> element and <c>Port Id Crc</c> elements holding
    /// <c>Variable</c> elements (see <see cref="SVVariable"/>).
    /// </remarks>
    public class File2CF
    {
        private static readonly XmlSerializer variableSerializer = new XmlSerializer(typeof(SVVariable), new XmlRootAttribute("Variable"));

        /// <summary>
        /// The device
        /// </summary>
        public SVDevice Device { get; private set; }

        /// <summary>
        /// The supervisor ports by id
        /// </summary>
        public Dictionary<int, SVPort> SVPorts { get; } = new Dictionary<int, SVPort>();

        /// <summary>
        /// Reads the file
        /// </summary>
        /// <param name="path">Path of the .2cf file</param>
        public void Load(string path)
        {
            XElement root = XDocument.Load(path).Root;
            XElement device = root.Element("Device");
            Device = new SVDevice { HWType = (string)device?.Attribute("HWType"), FWVer = (string)device?.Attribute("FWVer") };
            foreach (XElement port in root.Elements("Port"))
            {
                var svPort = new SVPort { Crc = (string)port.Attribute("Crc") };
                foreach (SVVariable variable in port.Elements("Variable").Select(v => (SVVariable)variableSerializer.Deserialize(v.CreateReader())))
                {
                    svPort.Variables[variable.Name] = variable;
                }
                SVPorts[(int)port.Attribute("Id")] = svPort;
            }
        }
    }
}
