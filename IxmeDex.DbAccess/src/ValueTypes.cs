namespace IxmeDex.DbAccess
{
    using System;
    using System.Runtime.Serialization;
    using IxmeDex.DbAccess.Culture;

    /// <summary>
    /// Представляет все возможные типы данных, которые способны хранить тэги логического сервера
    /// </summary>
    public enum ValueTypes
    {
        /// <summary>
        /// "Дискретный" (0, 1)
        /// </summary>
        Discret,

        /// <summary>
        /// "Вещественный" (число с запятой)
        /// </summary>
        Float,

        /// <summary>
        /// "Целый"
        /// </summary>
        Integer,

        /// <summary>
        /// "Беззнаковый"
        /// </summary>
        Unsigned,

        /// <summary>
        /// "Вариантный"
        /// </summary>
        Variant
    };

    /// <summary>
    /// Value type.
    /// </summary>
    [DataContract]
    public class TemplValueType : CommonEntity
    {
        /// <summary>
        /// Description of value type.
        /// </summary>
        [DataMember]
        public string Description;

        /// <summary>
        /// Gets the value type.
        /// </summary>
        public ValueTypes ValueType
        {
            // The cast does not check the value, so a Num with no matching ValueTypes member still
            // converts without error.
            get { return (ValueTypes)this.Num; }
        }

        /// <inheritdoc/>
        protected override string GetEntityName()
        {
            // If the resource lookup returns null, string.Format throws ArgumentNullException.
            return string.Format(Strings.ValueTypeTitleHas, this.Description);
        }
    }

    /// <summary>
    /// Value type discrete.
    /// </summary>
    [DataContract]
    public class TemplDiscretVal : TemplValueType
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TemplDiscretVal"/> class.
        /// </summary>
        public TemplDiscretVal()
        {
            // Value type numbers start at 0, while constant type numbers start at 1. These numbers
            // come from the ValueTypes enum in this file.
            this.Num = (ushort)ValueTypes.Discret;
            this.Label = "discret";
            this.Description = Strings.ValueDiscret;
        }
    }

    /// <summary>
    /// Value type float.
    /// </summary>
    [DataContract]
    public class TemplFloatVal : TemplValueType
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TemplFloatVal"/> class.
        /// </summary>
        public TemplFloatVal()
        {
            this.Num = (ushort)ValueTypes.Float;
            this.Label = "float";
            this.Description = Strings.ValueFloat;
        }
    }

    /// <summary>
    /// Value type integer.
    /// </summary>
    [DataContract]
    public class TemplIntegerVal : TemplValueType
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TemplIntegerVal"/> class.
        /// </summary>
        public TemplIntegerVal()
        {
            this.Num = (ushort)ValueTypes.Integer;
            this.Label = "integer";
            this.Description = Strings.ValueInteger;
        }
    }

    /// <summary>
    /// Value type unsigned.
    /// </summary>
    [DataContract]
    public class TemplUnsignedVal : TemplValueType
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TemplUnsignedVal"/> class.
        /// </summary>
        public TemplUnsignedVal()
        {
            this.Num = (ushort)ValueTypes.Unsigned;
            this.Label = "unsigned";
            this.Description = Strings.ValueUnsigned;
        }
    }

    /// <summary>
    /// Value type variant.
    /// </summary>
    [DataContract]
    public class TemplVariantVal : TemplValueType
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TemplVariantVal"/> class.
        /// </summary>
        public TemplVariantVal()
        {
            this.Num = (ushort)ValueTypes.Variant;
            this.Label = "variant";
            this.Description = Strings.ValueVariant;
        }
    }
}
