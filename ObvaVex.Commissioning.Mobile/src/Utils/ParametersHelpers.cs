/*
 * Checks a text value against a parameter's data kind and limits. It returns true when valid, or
 * false with a message in validationError.
 */
using System;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.Mobile.Utils
{
    public static class ParametersHelpers
    {
        public static bool IsValidValueForVariable(Parameter parameter, string parameterValue, bool conversionZoneUomApplied, out string validationError)
        {
            var valid = true;
            validationError = null;

            // A null value is always invalid. An empty string is accepted only for string-kind
            // parameters.
            if (parameterValue == null || (!parameter.DataKind.MatchWith(DataKind.STR) && string.IsNullOrEmpty(parameterValue)))
            {
                validationError = ApplicaStrings.EmptyValueIsInvalid;
                valid = false;
            }
            else
            {
                string parsingErrorMessage = null;

                ValueUnion packedValue;
                var ret = DataTypeConverter.TryParseValue(parameterValue, parameter.DataKind, out packedValue);
                // A parse failure is recorded, but validation still runs on whatever value the
                // parse produced. Its message is then replaced by the parse error.
                if (!string.IsNullOrWhiteSpace(ret))
                {
                    // Technically, the underlying use case of this function should never raise this validation
                    // the UI should prevent that from happening but in case it doesn't, the message
                    // displayed in UI will be explicative and helpful to avoid red herrings
                    parsingErrorMessage = ApplicaStrings.InsertedValueIsNotValid;
                }

                // Missing Min or Max are passed as null, and in the unit of the chosen conversion zone when the value is
                // in it. A parameter without Watch gets Int32.MaxValue as its capacity.
                var validationErrorFromDataTypeConverter = DataTypeConverter.ValidateValue(
                        packedValue, parameter.DataKind, conversionZoneUomApplied ? parameter.ConvertValue(parameter.Min?.Value, false) : parameter.Min?.Value,
                        conversionZoneUomApplied ? parameter.ConvertValue(parameter.Max?.Value, false) : parameter.Max?.Value, parameter.Watch?.Capacity ?? Int32.MaxValue);
                validationError = !string.IsNullOrWhiteSpace(parsingErrorMessage) ? parsingErrorMessage : validationErrorFromDataTypeConverter;
                valid = string.IsNullOrWhiteSpace(validationError);
            }

            return valid;
        }
    }
}
