using System;
using System.Globalization;
using ObvaVex.Commissioning.Mobile.Http;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.Mobile.CpcoWeb
{
    /// <summary>
    /// Watch of a parameter of a c.pCO controller polled and written by a <see cref="CpcoWebManager"/>
    /// </summary>
    public class CpcoWebWatch : BaseHttpWatch
    {
        /// <summary>
        /// Creates the watch and joins its section to the manager's polling
        /// </summary>
        public CpcoWebWatch(BaseHttpManager baseHttpManager, ParameterInfo parameterInfo) : base(baseHttpManager, parameterInfo)
        {
            HttpSection = new HttpSection(parameterInfo.Name);
            HttpSection.PropertyChanged += HttpSection_PropertyChanged;
        }

        /// <summary>
        /// Parses a JSON value (number, boolean or text) as the parameter's data kind
        /// </summary>
        public override bool TryParse(object val, out ValueUnion? result)
        {
            result = null;
            if (val == null)
                return true;
            if (!ValueUnion.TryParse(Convert.ToString(val, CultureInfo.InvariantCulture), DataKind, out ValueUnion value))
                return false;
            result = value;
            return true;
        }

        public override bool Write(object val)
        {
            baseHttpManager.AddWriteSection(new HttpSection(parameterInfo.Name) { Value = val });
            return true;
        }
    }
}
