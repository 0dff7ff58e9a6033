/*
 * Wraps a workspace parameter for a profile: the base is built on the same definition, while
 * value, watch and modified state are forwarded to the wrapped parameter, so a change through
 * either object lands in one place. Attributes merge the profile's own with the wrapped ones, and
 * each change event of the wrapped parameter is raised again here.
 */
using System.Collections.Generic;
using System.Linq;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.BusinessModels
{
    /// <summary>
    /// Parameter as a profile shows it: the workspace parameter with the attributes the profile adds (its changes are announced on the profile parameter too)
    /// </summary>
    public class ProfileParameter : Parameter
    {
        private readonly ParameterAttributes[] profileAttributes;

        public ProfileParameter(Parameter parameter, ParameterData profileData = null)
            : base(parameter.Data)
        {
            this.Parameter = parameter;
            // Without profile data, only the wrapped parameter's attributes count.
            this.profileAttributes = profileData?.Attributes ?? new ParameterAttributes[0];
            this.VisibilityParameter = parameter.VisibilityParameter;
            this.Min = parameter.Min;
            this.Max = parameter.Max;
            // Lets bindings to this object see value changes made through the workspace parameter.
            parameter.PropertyChanged += (sender, e) => this.OnPropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// The workspace parameter
        /// </summary>
        public Parameter Parameter { get; }

        /// <summary>
        /// Position of the parameter in the profile
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// Union drops duplicates, so wrapped {A, B} with profile {B, C} gives A, B, C.
        /// </summary>
        public override IEnumerable<ParameterAttributes> Attributes => this.Parameter.Attributes.Union(this.profileAttributes);

        public override List<Tag> Tags => this.Parameter.Tags;

        public override string Value
        {
            get => this.Parameter.Value;
            set => this.Parameter.Value = value;
        }

        public override ValueUnion? ValueUnion
        {
            get => this.Parameter.ValueUnion;
            set => this.Parameter.ValueUnion = value;
        }

        public override Watch Watch
        {
            get => this.Parameter.Watch;
            set => this.Parameter.Watch = value;
        }

        /// <summary>
        /// Forwarded so the saved value is recorded and the watch is reverted on the wrapped
        /// parameter, which holds the watch.
        /// </summary>
        public override bool IsModified
        {
            get => this.Parameter.IsModified;
            set => this.Parameter.IsModified = value;
        }

        public override ValueUnion? SavedValue
        {
            get => this.Parameter.SavedValue;
            internal set => this.Parameter.SavedValue = value;
        }
    }
}
