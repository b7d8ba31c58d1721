using System;
using System.Runtime.Serialization;
using IxmeDex.DbAccess.Culture;


namespace IxmeDex.DbAccess
{
// ****************************************************************
//                          DataValue
// ****************************************************************

    /// <summary>
    /// Вариантный тип для хранения данных
    /// </summary>
    [DataContract]
    public class DataValue : IConvertible, IFormattable, IComparable<DataValue>
    {
        [DataMember]
        private Object data;            // Хранимые данные

        /// <summary>
        /// Тип хранимых данных
        /// </summary>
        [DataMember]
        public ValueTypes DataType;


        // ****************************************************************
        //                          Конструкторы
        // ****************************************************************

        /// <summary>
        /// Конструктор с параметрами
        /// </summary>
        /// <param name="SrcData">Сохраняемые данные</param>
        /// <param name="Type">Тип значения</param>
        public DataValue(Object SrcData, ValueTypes Type)
        {
            // The data is converted first, so an unconvertible SrcData throws before DataType is
            // assigned.
            data     = ConvertToType(SrcData, Type);
            DataType = Type;
        }

        // ****************************************************************
        //                          Методы
        // ****************************************************************

        /// <summary>
        /// Приведение данных к типу.
        /// </summary>
        /// <param name="SrcData">Исходные данные</param>
        /// <param name="Type">Тип конечных данных</param>
        /// <returns>"Упакованное" в тип значение исходных данных</returns>
        public static Object ConvertToType(Object SrcData, ValueTypes Type)
        {
            switch (Type)
            {
                // Discret is stored as boxed int 0 or 1; for example 7 becomes 1. Negative input
                // throws in Convert.ToUInt32.
                case ValueTypes.Discret: return (Convert.ToUInt32(SrcData) == 0) ? 0 : 1;
                case ValueTypes.Float: return Convert.ToSingle(SrcData);
                case ValueTypes.Integer: return Convert.ToInt32(SrcData);
                case ValueTypes.Unsigned: return Convert.ToUInt32(SrcData);
                // Variant is stored the same way as Unsigned, as UInt32.
                case ValueTypes.Variant: return Convert.ToUInt32(SrcData);
                default: throw new NotImplementedException();
            }
        }


        public Object ToType(Type conversionType, IFormatProvider provider)
        {
            return Convert.ChangeType(data, conversionType, provider);
        }

        public TypeCode GetTypeCode() { return TypeCode.Object; }
        public DateTime ToDateTime(IFormatProvider provider) { return Convert.ToDateTime(data, provider); }
        public Boolean ToBoolean(IFormatProvider provider) { return Convert.ToBoolean(data, provider); }
        public Byte ToByte(IFormatProvider provider) { return Convert.ToByte(data, provider); }
        public Char ToChar(IFormatProvider provider) { return Convert.ToChar(data, provider); }
        public Decimal ToDecimal(IFormatProvider provider) { return Convert.ToDecimal(data, provider); }
        public Double ToDouble(IFormatProvider provider) { return Convert.ToDouble(data, provider); }
        public Int16 ToInt16(IFormatProvider provider) { return Convert.ToInt16(data, provider); }
        public Int32 ToInt32(IFormatProvider provider) { return Convert.ToInt32(data, provider); }
        public Int64 ToInt64(IFormatProvider provider) { return Convert.ToInt64(data, provider); }
        public SByte ToSByte(IFormatProvider provider) { return Convert.ToSByte(data, provider); }
        public Single ToSingle(IFormatProvider provider) { return Convert.ToSingle(data, provider); }
        public String ToString(IFormatProvider provider) { return Convert.ToString(data, provider); }
        public UInt16 ToUInt16(IFormatProvider provider) { return Convert.ToUInt16(data, provider); }
        public UInt32 ToUInt32(IFormatProvider provider) { return Convert.ToUInt32(data, provider); }
        public UInt64 ToUInt64(IFormatProvider provider) { return Convert.ToUInt64(data, provider); }

        public String ToString(String format, IFormatProvider formatProvider)
        {
            // A null or empty format falls back to "{0}", otherwise the format is
            // wrapped, e.g. "F2" becomes "{0:F2}".
            if (!String.IsNullOrEmpty(format))
                format = "{0:" + format + "}";
            else
                format = "{0}";

            return String.Format(formatProvider, format, this.data);
        }

        /// <summary>
        /// Сравнение значений
        /// </summary>
        /// <param name="other">Сравниваемое значение</param>
        /// <returns>0, если значения одинаковые</returns>
        public int CompareTo(DataValue other)
        {
            // The stored value must implement IComparable; every type ConvertToType produces does.
            if (!(this.data is IComparable))
                throw new NotImplementedException(String.Format(
                    Strings.NotImplementError, "IComparable"));

            // Both values must hold the same boxed type: a Discret int compared with an Unsigned
            // UInt32 throws ArgumentException.
            return (this.data as IComparable).CompareTo(other.data);
        }


        public override bool Equals(object obj)
        {
            // A null or non-DataValue argument is never equal.
            DataValue other = obj as DataValue;
            if (other == null)
                return false;
            return this.CompareTo(other) == 0;
        }

        public override int GetHashCode()
        {
            // The hash comes from the stored value, so two values that Equals reports as equal
            // hash the same.
            return data == null ? 0 : data.GetHashCode();
        }
    } // DataValue


// ****************************************************************
//                          Tag
// ****************************************************************

    /// <summary>
    /// Базовый класс для любого тэга на схеме
    /// </summary>
    [DataContract]
    public class GenericTag
    {
        // Внутренний идентификатор тэга
        [DataMember]
        public UInt16 ID;

        /// <summary>
        /// Тип тэга
        /// </summary>
        [DataMember]
        public TemplTagType UnitType;

        // Порядок исполнения тэга логическим процессором
        [DataMember]
        public UInt16 Order;

        // Специальный указатель с нетипизированным полем для буферизации (редактор только записывает, драйвер использует как нужно)
        public Object TraceBuffer;  
    } // GenericTag
} // NS
