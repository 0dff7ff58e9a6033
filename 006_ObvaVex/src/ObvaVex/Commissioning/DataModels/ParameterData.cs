using System.Xml.Serialization;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.DataModels
{
    /// <summary>
    /// Saved form of a parameter: its definition in a workspace, its settings in a profile, its value in a configuration
    /// </summary>
    public class ParameterData
    {
        public ParameterData()
        {
        }

        public ParameterData(string name)
        {
            this.Name = name;
        }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public DataKind DataKind { get; set; }

        public string Description { get; set; }

        public ParameterAttributes[] Attributes { get; set; } = new ParameterAttributes[0];

        /// <summary>
        /// Categories of the parameter
        /// </summary>
        public string[] Tags { get; set; } = new string[0];

        public string Value { get; set; }

        /// <summary>
        /// Symbol of the unit of measure of the value, null when it has none
        /// </summary>
        public string Unit { get; set; }

        public string DefaultValue { get; set; }

        public string Min { get; set; }

        public string Max { get; set; }

        [XmlAttribute]
        public bool ReadOnly { get; set; }

        /// <summary>
        /// Name of the BOOL parameter that shows this parameter when true
        /// </summary>
        public string Visibility { get; set; }
    }
}
