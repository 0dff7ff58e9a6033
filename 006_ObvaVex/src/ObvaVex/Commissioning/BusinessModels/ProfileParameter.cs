using System.Collections.Generic;
using System.Linq;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.BusinessModels
{
    /// <summary>
    /// Parameter as a profile shows it: the workspace parameter with the attributes the profile adds
    /// </summary>
    public class ProfileParameter : Parameter
    {
        private readonly ParameterAttributes[] profileAttributes;

        public ProfileParameter(Parameter parameter, ParameterData profileData = null)
            : base(parameter.Data)
        {
            this.Source = parameter;
            this.profileAttributes = profileData?.Attributes ?? new ParameterAttributes[0];
            this.VisibilityParameter = parameter.VisibilityParameter;
        }

        /// <summary>
        /// The workspace parameter
        /// </summary>
        public Parameter Source { get; }

        public override IEnumerable<ParameterAttributes> Attributes => this.Source.Attributes.Union(this.profileAttributes);

        public override List<Tag> Tags => this.Source.Tags;

        public override string Value
        {
            get => this.Source.Value;
            set => this.Source.Value = value;
        }

        public override ValueUnion? ValueUnion
        {
            get => this.Source.ValueUnion;
            set => this.Source.ValueUnion = value;
        }

        public override Watch Watch
        {
            get => this.Source.Watch;
            set => this.Source.Watch = value;
        }
    }
}
