/*
 * Converts a ConstantValue to and from one JSON string that holds its type code and its text,
 * joined by a semicolon.
 */
using System;
using System.Linq;
using IxmeDex.DbAccess;
using Newtonsoft.Json;

namespace IxmeDex.DOM
{
    public class ConstantValueConverter : JsonConverter<ConstantValue>
    {
        public override void WriteJson(JsonWriter writer, ConstantValue value, JsonSerializer serializer)
        {
            // A type code of 3 with the text 12 is written as "3;12"; the cast to byte keeps the
            // code within 0 to 255.
            writer.WriteValue($"{(byte)value.ConstType};{Convert.ToString(value)}");
        }

        public override ConstantValue ReadJson(JsonReader reader, Type objectType, ConstantValue existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.Value == null)
                return null;
            string[] values = reader.Value.ToString().Split(';');
            // Exactly two parts are required, so a text that itself contains a semicolon reads
            // back as null.
            if (values.Count() == 2)
                return new ConstantValue(values[1], (ConstantTypes)Convert.ToByte(values[0]));

            return null;
        }
    }
}
