/*
 * Generic Json.NET converter that reads a value as T, whatever the declared property type is, and
 * ignores existingValue. It writes the object it is given through the same serializer.
 */
using Newtonsoft.Json;

namespace IntegracaoB2B.Common.Models
{
    public class ConfiguracaoConverter<T> : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return true;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return serializer.Deserialize<T>(reader);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
    }
}
