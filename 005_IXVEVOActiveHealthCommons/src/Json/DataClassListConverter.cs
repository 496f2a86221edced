using System;
using System.Collections.Generic;
using System.Reflection;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Objects.Attributes;
using Newtonsoft.Json;

namespace IXVEVO.ActiveHealth.Commons.Json
{
    /// <summary>
    /// Writes an event's data classes as one array of objects, each under its class's key:
    /// [{"7.2": {...}}, ...].
    /// </summary>
    public class DataClassListConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(List<DataClass>).IsAssignableFrom(objectType);
        }

        public override bool CanRead { get { return false; } }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartArray();
            foreach (DataClass dataClass in (List<DataClass>)value)
            {
                writer.WriteStartObject();
                writer.WritePropertyName(dataClass.GetType().GetCustomAttribute<DataClassKeyAttribute>().Key);
                serializer.Serialize(writer, dataClass);
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
