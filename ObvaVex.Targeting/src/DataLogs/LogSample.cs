/*
 * Pairs a raw device timestamp with a decoded value. In JSON the raw number is omitted and an
 * XML-format UTC date string appears under the name TimeStamp instead. Equality needs both
 * timestamp and value to match, while the hash uses only the timestamp, which keeps equal samples
 * hashing alike.
 */
using ObvaVex.Communication;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;
using JsonIgnore = Newtonsoft.Json.JsonIgnoreAttribute;
using System;
using System.Xml;


namespace ObvaVex.Targeting.DataLogs
{
    public class LogSample : IEquatable<LogSample>
    {

        [JsonIgnore]
        public uint TimeStamp { get; }

        [JsonProperty(nameof(TimeStamp))]
        public string DateTimeUTC { get; }

        public object Value { get; }

        public LogSample(uint timeStamp, object value)
        {
            Value = value;
            TimeStamp = timeStamp;

            // The date string is computed once here and does not change afterwards.
            var utcDate = TimeStamp.FromDeviceTime();
            DateTimeUTC = XmlConvert.ToString(utcDate, XmlDateTimeSerializationMode.Utc);
        }

        public override int GetHashCode() => (int)TimeStamp;

        public override bool Equals(object obj) => obj is LogSample f && Equals(f);

        public bool Equals(LogSample other) => other != null && TimeStamp == other.TimeStamp && object.Equals(Value, other.Value);

    }
}
