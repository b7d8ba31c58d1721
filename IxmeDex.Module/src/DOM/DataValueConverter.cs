/*
 * Converts a DataValue to and from one JSON string that holds its data type as a byte, then a
 * semicolon, then its text.
 */
using IxmeDex.DbAccess;
using Drawio.Shapes;
using IxmeDex.DOM;
using Newtonsoft.Json;
using System;

namespace IxmeDex.DOM
{
    public class DataValueConverter : JsonConverter<DataValue>
    {
        public override void WriteJson(JsonWriter writer, DataValue value, JsonSerializer serializer)
        {
            writer.WriteValue(string.Format("{0};{1}", (byte)value.DataType, Convert.ToString(value)));
        }
        public override DataValue ReadJson(JsonReader reader, Type objectType, DataValue existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.Value == null) return null;
            var valArray = reader.Value.ToString().Split(';');
            // Only exactly two parts are accepted, so a value whose text contains a semicolon
            // reads back as null.
            if (valArray.Length == 2) return new DataValue(valArray[1], (ValueTypes)(Convert.ToByte(valArray[0])));
            else return null;
        }
    }
}
