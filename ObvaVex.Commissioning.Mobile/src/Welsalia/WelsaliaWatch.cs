/*
 * Binds one target parameter to a remote value. The constructor names an HttpSection "@" plus the
 * parameter name and subscribes to its changes. TryParse turns a raw received value into a
 * ValueUnion for the parameter's DataKind, and Write hands a new section carrying the value to the
 * shared manager.
 */
using System;

namespace ObvaVex.Commissioning.Mobile.Welsalia
{
    public class WelsaliaWatch : Http.BaseHttpWatch
    {
        public WelsaliaWatch(Http.BaseHttpManager baseHttpManager, Targeting.ParameterInfo parameterInfo)
            : base(baseHttpManager, parameterInfo)
        {            
            HttpSection = new Http.HttpSection($"@{parameterInfo.Name}");
            HttpSection.PropertyChanged += HttpSection_PropertyChanged;
        }

        public override bool TryParse(object val, out Targeting.ValueUnion? result)
        {
            result = null;

            // A null value is not a failure: the method returns true with a null result.
            if (val == null)
                return true;

            Targeting.ValueUnion value = new Targeting.ValueUnion();

            try
            {
                switch (DataKind)
                {
                    case Targeting.DataKind.BOOL:
                        // The text form must be "True" or "False" in any letter case; a numeric 1
                        // becomes "1" and fails.
                        if (!bool.TryParse(val?.ToString(), out value.BOOL))
                            return false;
                        break;

                    case Targeting.DataKind.LINT:
                        if (!long.TryParse(val?.ToString(), out value.LINT))
                            return false;
                        break;

                    case Targeting.DataKind.LREAL:
                        // Unlike the default branch, this parse uses the current culture, the same
                        // culture ToString uses for a boxed double.
                        if (!double.TryParse(val?.ToString(), out value.LREAL))
                            return false;
                        break;

                    case Targeting.DataKind.STRING:
                        // A non-string value throws InvalidCastException here, and the catch turns
                        // that into false.
                        value.STRING = (string)val;
                        break;

                    default:
                        // Other kinds go through ValueUnion.TryParse with invariant-culture text,
                        // so 1.5 becomes "1.5" whatever the device locale.
                        if (!Targeting.ValueUnion.TryParse(Convert.ToString(val, System.Globalization.CultureInfo.InvariantCulture), DataKind, out value))
                            return false;
                        break;
                }
            }
            catch (Exception)
            {
                return false;
            }

            result = value;
            return true;
        }

        public override bool Write(object val)
        {
            // The write uses a fresh section rather than the watched one, so the watched Value
            // does not change here; true only means the section was handed to the manager.
            baseHttpManager.AddWriteSection(new Http.HttpSection($"@{parameterInfo.Name}") { Value = val });

            return true;
        }
    }
}
