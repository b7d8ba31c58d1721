/*
 * Writes a TemplConstantType as its number only, and on reading turns that number back into an
 * instance by asking the database service passed to the constructor.
 */
using System;
using IxmeDex.DbAccess;
using Newtonsoft.Json;

namespace IxmeDex.DOM
{
    public class TemplConstantTypeConverter : JsonConverter<TemplConstantType>
    {
        private TemplDatabaseService databaseService;

        public TemplConstantTypeConverter(TemplDatabaseService Service)
        {
            databaseService = Service;
        }

        public override void WriteJson(JsonWriter writer, TemplConstantType value, JsonSerializer serializer)
        {
            writer.WriteValue(value.Num);
        }

        public override TemplConstantType ReadJson(JsonReader reader, Type objectType, TemplConstantType existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            object value = reader.Value;
            // The JSON value must fit in 0 to 65535 or Convert.ToUInt16 throws, and a null value
            // becomes 0 before the lookup.
            return databaseService.GetConstantType(Convert.ToUInt16(value));
        }
    }
}
