using System.Linq;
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

        #region Saved state (mobile workspace files)

        /// <summary>
        /// Main category of the parameter when it was saved
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// Main category in files of version 0.8.8.0 or prior (see <see cref="Tag"/>)
        /// </summary>
        public string Profile { get; set; }

        /// <summary>
        /// Profile of the device (its product code) the unit of <see cref="Unit"/> belongs to
        /// </summary>
        public string ProfileAtTimeOfSave { get; set; }

        [XmlAttribute]
        public bool Ignore { get; set; }

        [XmlAttribute]
        public bool Visible { get; set; }

        [XmlAttribute]
        public bool NoValue { get; set; }

        [XmlAttribute]
        public bool Capture { get; set; }

        [XmlAttribute]
        public bool Changed { get; set; }

        /// <summary>
        /// Last value applied with a configuration
        /// </summary>
        public string LastAppliedValue { get; set; }

        /// <summary>
        /// Last value written to the device
        /// </summary>
        public string LastSentValue { get; set; }

        /// <summary>
        /// Slot of the parameter in the advanced logger
        /// </summary>
        public int Slot { get; set; }

        /// <summary>
        /// Log category of the parameter in the advanced logger
        /// </summary>
        public int Category { get; set; }

        public string CustomName { get; set; }

        public string CustomDescription { get; set; }

        public string CustomHelp { get; set; }

        /// <summary>
        /// Correction the user adds to the value
        /// </summary>
        public float ScalarCorrection { get; set; }

        #endregion

        /// <summary>
        /// Converts back to the parameter of the commissioning info: attributes to flags, categories joined with ';'
        /// </summary>
        public ParameterInfo ConvertParameter()
        {
            return new ParameterInfo
            {
                Name = this.Name,
                DataKind = this.DataKind,
                Description = this.Description,
                Attributes = this.Attributes.Aggregate(0u, (flags, a) => flags | (uint)a),
                TagsString = string.Join(";", this.Tags),
                DefaultValue = this.DefaultValue,
                Min = this.Min,
                Max = this.Max,
                UomSymbol = this.Unit,
                ReadOnly = this.ReadOnly,
                Visibility = this.Visibility
            };
        }
    }
}
