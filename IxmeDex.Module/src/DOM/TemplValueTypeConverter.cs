/*
 * Stores a TemplValueType in JSON as its number only; reading resolves the number through
 * GetValueType on the database service given at construction.
 */
using System;
using IxmeDex.DbAccess;
using Newtonsoft.Json;

namespace IxmeDex.DOM
{
    public class TemplValueTypeConverter : JsonConverter<TemplValueType>
    {
        private TemplDatabaseService databaseService;

        public TemplValueTypeConverter(TemplDatabaseService Service)
        {
            databaseService = Service;
        }

        public override void WriteJson(JsonWriter writer, TemplValueType value, JsonSerializer serializer)
        {
            writer.WriteValue(value.Num);
        }

        public override TemplValueType ReadJson(JsonReader reader, Type objectType, TemplValueType existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            object value = reader.Value;
            // Convert.ToUInt16 throws outside 0 to 65535 and turns a null token into 0, so the
            // lookup then receives 0.
            return databaseService.GetValueType(Convert.ToUInt16(value));
        }
    }
}
