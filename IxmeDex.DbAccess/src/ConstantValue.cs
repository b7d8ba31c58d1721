/*
 * Holds one constant of a logic scheme, normalized to the CLR type that ConstantTypes selects. The
 * constructor passes its input through ConvertToType, so the stored object already has the runtime
 * type that matches ConstType. The IConvertible members hand that stored object to Convert, and
 * the IFormattable member formats it. Comparison, equality and hashing also work on the stored
 * object, so they depend on both values having the same runtime type.
 */
using System;
using System.Runtime.Serialization;
using IxmeDex.DbAccess.Culture;


namespace IxmeDex.DbAccess
{
// ********************************************************************
//                              ConstantValue
// ********************************************************************

    [DataContract]
    public class ConstantValue : IConvertible, IFormattable, IComparable<ConstantValue>
    {
        /// <summary>
        /// Private, but marked as a data member, so it is serialized together with ConstType.
        /// </summary>
        [DataMember]
        private Object data;    // Хранимая константа
        [DataMember]
        public ConstantTypes ConstType;

        // ****************************************************************
        //                          Конструкторы
        // ****************************************************************

        public ConstantValue(Object Data, ConstantTypes Type)
        {
            // The conversion runs before ConstType is set, so input that cannot be converted
            // throws and no object is created.
            data = ConvertToType(Data, Type);
            ConstType = Type;
        }

        /// <summary>
        /// Возвращает количество бит заданного типа данных
        /// </summary>
        /// <param name="Type">Тип данных</param>
        /// <returns>Количество бит переменной данного типа</returns>
        public static byte GetBitCount(ConstantTypes Type)
        {
            // Only Bool, Byte, UInt16 and UInt32 have a bit count. Float, Int16, Int32, String and
            // ValueType throw NotImplementedException.
            switch (Type)
            {
                case ConstantTypes.Bool:   return 1;
                case ConstantTypes.Byte:   return 8;
                case ConstantTypes.UInt16: return 16;
                case ConstantTypes.UInt32: return 32;
                default: throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Приведение к типу
        /// </summary>
        /// <param name="SrcData">Исходные данные</param>
        /// <param name="Type">Тип конечных данных</param>
        /// <returns>"Упакованное" в тип значение исходных данных</returns>
        public static Object ConvertToType(Object SrcData, ConstantTypes Type)
        {
            switch (Type)
            {
                // Any nonzero input is stored as the Int32 value 1, not as a Boolean. For example,
                // 5 becomes 1 and 0 stays 0.
                case ConstantTypes.Bool: return (Convert.ToUInt32(SrcData) == 0) ? 0 : 1;
                case ConstantTypes.Byte: return Convert.ToByte(SrcData);
                case ConstantTypes.Float: return Convert.ToSingle(SrcData);
                case ConstantTypes.Int16: return Convert.ToInt16(SrcData);
                case ConstantTypes.Int32: return Convert.ToInt32(SrcData);
                case ConstantTypes.String: return Convert.ToString(SrcData);
                case ConstantTypes.UInt16: return Convert.ToUInt16(SrcData);
                case ConstantTypes.UInt32: return Convert.ToUInt32(SrcData);
                case ConstantTypes.ValueType: 
                    // Values outside 0..255 already throw inside Convert.ToByte. Within that
                    // range, only 0..4 are accepted, so 4 passes and 5 throws DataObjectException.
                    byte result = Convert.ToByte(SrcData);
                    if (result > 4)
                        throw new DataObjectException(String.Format(Strings.CannotTypeConvertError, "ValueTypes"));
                    return result;
                default: throw new NotImplementedException();
            }
        }

        // ****************************************************************
        //                          Методы
        // ****************************************************************

        public Object ToType(Type conversionType, IFormatProvider provider)
        {
            return Convert.ChangeType(data, conversionType, provider);
        }

        /// <summary>
        /// Always reports Object, whatever runtime type the stored value has.
        /// </summary>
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
            // A null or empty format falls back to plain "{0}". A format such
            // as "X4" becomes "{0:X4}".
            if (!String.IsNullOrEmpty(format))
                format = "{0:" + format + "}";
            else
                format = "{0}";

            // The stored object is formatted, not this wrapper, so a UInt16 of 255 with the format
            // "X4" gives "00FF".
            return String.Format(formatProvider, format, this.data);
        }

        /// <summary>
        /// Сравнение данных
        /// </summary>
        /// <param name="other">Сравниваемые константы</param>
        /// <returns>0, если равны</returns>
        public int CompareTo(ConstantValue other)
        {
            // Every type that ConvertToType produces implements IComparable. This check only fails
            // for an object whose data did not come through ConvertToType.
            if (!(this.data is IComparable))
                throw new NotImplementedException(String.Format(
                    Strings.NotImplementError, "IComparable"));

            // A boxed primitive's CompareTo(object) throws ArgumentException when the other value
            // has a different runtime type. For example, a Byte constant compared with an Int32
            // constant throws rather than returning an order.
            return (this.data as IComparable).CompareTo(other.data);
        }

        public override bool Equals(object obj)
        {
            // A null or non-ConstantValue argument is never equal.
            ConstantValue other = obj as ConstantValue;
            if (other == null)
                return false;
            // Equality uses the same comparison, so it follows the same runtime-type rule as
            // CompareTo.
            return this.CompareTo(other) == 0;
        }

        public override int GetHashCode()
        {
            // The hash comes from the stored value, so two values that Equals reports as equal
            // hash alike.
            return data.GetHashCode();
        }
    }// ConstantValue
}
