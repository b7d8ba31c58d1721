using System;
using System.Runtime.Serialization;


namespace IxmeDex.DbAccess
{
    /// <summary>
    /// Свойство тэга на логической схеме
    /// </summary>
    [DataContract]
    public class Property<TTemplProperty>
    {
        /// <summary>
        /// IDs are UInt16, so each property list can address at most 65536 distinct items.
        /// </summary>
        [DataMember]
        public UInt16 ID;                               // Внутренний идентификатор
        [DataMember]
        public TTemplProperty  TemplProperty;      // Шаблонное значение
        /// <summary>
        /// This is a reference back to the owning tag, so serialized properties point back at tags
        /// stored in the chain.
        /// </summary>
        [DataMember]
        public GenericTag                    Tag;       // Ссылка на тэг-владелец
    };


    /// <summary>
    /// Строковая константа для любого тэга на логической схеме
    /// </summary>
    [DataContract]
    public class Character : Property<TemplCharacter>
    {
        [DataMember]
        public String Value;    // Значение константы
    };


    /// <summary>
    /// Константа любого типа для любого тэга на логической схеме
    /// </summary>
    [DataContract]
    public class Constant : Property<TemplConstant>
    {
        [DataMember]
        public ConstantValue Value;    // Значение константы
    };

    /// <summary>
    /// Параметр любого типа для любого тэга на логической схеме
    /// </summary>
    [DataContract]
    public class Parameter : Property<TemplParam>
    {
        [DataMember]
        public DataValue Value;    // Значение параметра
    };
} // NS
