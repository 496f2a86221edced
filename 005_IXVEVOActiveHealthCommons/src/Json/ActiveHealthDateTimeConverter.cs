using System;
using System.Globalization;
using Newtonsoft.Json;

namespace IXVEVO.ActiveHealth.Commons.Json
{
    /// <summary>
    /// Writes dates in UTC as "yyyy-MM-ddTHH:mm:ssZ" and reads them back.
    /// </summary>
    public class ActiveHealthDateTimeConverter : JsonConverter
    {
        private const string FORMAT = "yyyy-MM-dd'T'HH:mm:ss'Z'";

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DateTime) || objectType == typeof(DateTime?);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(((DateTime)value).ToUniversalTime().ToString(FORMAT, CultureInfo.InvariantCulture));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.Value == null) return null;
            if (reader.Value is DateTime) return ((DateTime)reader.Value).ToUniversalTime();
            return DateTime.ParseExact((string)reader.Value, FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }
    }
}
