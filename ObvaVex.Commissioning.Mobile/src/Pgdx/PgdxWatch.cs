/*
 * Binds one parameter to an HTTP manager, converting between raw device values and a ValueUnion
 * field chosen by the parameter's DataKind. TryParse turns an incoming value into the matching
 * field. Write(ValueUnion) picks that same field back out and hands it to Write(object), which
 * passes a new section to the manager. The explicit cases of both switches list the same kinds,
 * with UBYTE_ARRAY handled as a single byte.
 */
using ObvaVex.Commissioning.Mobile.Http;
using ObvaVex.Commissioning.Mobile.Modbus;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Targeting;
using System;

namespace ObvaVex.Commissioning.Mobile.Pgdx
{
    public class PgdxWatch : BaseHttpWatch
    {
        public PgdxWatch(BaseHttpManager baseHttpManager, ParameterInfo parameterInfo) : base(baseHttpManager, parameterInfo)
        {
            // The section is named after the parameter, so PgdxManager.ReadSections can match it
            // to the tag of the same name.
            HttpSection = new HttpSection(parameterInfo.Name);
            HttpSection.PropertyChanged += HttpSection_PropertyChanged;
        }

        public override bool TryParse(object val, out ValueUnion? result)
        {
            result = null;
            // A null value is accepted with a null result, since the manager turns missing or
            // blank tags into null.
            if (val == null)
                return true;
            ValueUnion value = new ValueUnion();
            try
            {
                switch (DataKind)
                {
                    case DataKind.BYTE:
                        // Numeric kinds parse the value's text with the current culture, and
                        // out-of-range text fails. For example, "200" for BYTE (sbyte) or "70000"
                        // for INT16 returns false.
                        if (!sbyte.TryParse(val?.ToString(), out value.SINT))
                            return false;
                        break;
                    case DataKind.INT16:
                        if (!short.TryParse(val?.ToString(), out value.INT))
                            return false;
                        break;
                    case DataKind.INT32:
                        if (!int.TryParse(val?.ToString(), out value.DINT))
                            return false;
                        break;
                    case DataKind.INT64:
                        if (!long.TryParse(val?.ToString(), out value.LINT))
                            return false;
                        break;
                    case DataKind.UBYTE:
                        if (!byte.TryParse(val?.ToString(), out value.USINT))
                            return false;
                        break;
                    case DataKind.UBYTE_ARRAY:
                        // UBYTE_ARRAY parses a single byte, the same as UBYTE.
                        if (!byte.TryParse(val?.ToString(), out value.USINT))
                            return false;
                        break;
                    case DataKind.UINT16:
                        if (!ushort.TryParse(val?.ToString(), out value.UINT))
                            return false;
                        break;
                    case DataKind.UINT32:
                        if (!uint.TryParse(val?.ToString(), out value.UDINT))
                            return false;
                        break;
                    case DataKind.UINT64:
                        if (!ulong.TryParse(val?.ToString(), out value.ULINT))
                            return false;
                        break;
                    case DataKind.FLOAT:
                        if (!float.TryParse(val?.ToString(), out value.REAL))
                            return false;
                        break;
                    case DataKind.DOUBLE:
                        if (!double.TryParse(val?.ToString(), out value.LREAL))
                            return false;
                        break;
                    case DataKind.STRING:
                        // The cast throws for a non-string value, and the catch turns that into
                        // false.
                        value.STRING = (string)val;
                        break;
                    default:
                        // Any other kind goes through ValueUnion.TryParse with invariant-culture
                        // text.
                        if (!ValueUnion.TryParse(Convert.ToString(val, System.Globalization.CultureInfo.InvariantCulture), DataKind, out value))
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
            // This returns true as soon as the section is handed to AddWriteSection; the outcome
            // of the device write is not reflected here.
            baseHttpManager.AddWriteSection(new HttpSection(parameterInfo.Name)
            {
                Value = val
            });
            return true;
        }

        public override bool Write(ValueUnion val)
        {
            // This boxes the field that matches DataKind; for example, FLOAT sends REAL. Kinds
            // without a case here return false and write nothing.
            switch (DataKind)
            {
                case DataKind.BYTE:
                    return Write(val.SINT);
                case DataKind.INT16:
                    return Write(val.INT);
                case DataKind.INT32:
                    return Write(val.DINT);
                case DataKind.INT64:
                    return Write(val.LINT);
                case DataKind.UBYTE:
                    return Write(val.USINT);
                case DataKind.UBYTE_ARRAY:
                    return Write(val.USINT);
                case DataKind.UINT16:
                    return Write(val.UINT);
                case DataKind.UINT32:
                    return Write(val.UDINT);
                case DataKind.UINT64:
                    return Write(val.ULINT);
                case DataKind.FLOAT:
                    return Write(val.REAL);
                case DataKind.DOUBLE:
                    return Write(val.LREAL);
                case DataKind.STRING:
                    return Write(val.STRING);
            }
            return false;
        }
    }
}
