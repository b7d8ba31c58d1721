using System;
using System.Runtime.Serialization;


namespace IxmeDex.DbAccess
{
    /// <summary>
    /// Подготовительные биты задания приоритетной связи
    /// </summary>
    public class AssociationPrepBits
    {
        // Инверсия
        public const Byte Inversion = 1;
    };

    /// <summary>
    /// Описание связей между тэгами на логической схеме
    /// </summary>
    [DataContract]
    public class Association
    {
        /// <summary>
        /// Sorted by AssociationIDComparer.
        /// </summary>
        [DataMember]
        public UInt16 ID;                 // Внутренний идентификатор

        // Тэги-владельцы
        [DataMember]
        public GenericTag Source;
        /// <summary>
        /// Source with SrcOut and Destination with DstIn each form one end, matching a
        /// ConnectionPoint's tag and template property.
        /// </summary>
        [DataMember]
        public GenericTag Destination;

        // Ссылки на таблицы шаблонов
        [DataMember]
        public TemplOutput SrcOut;
        [DataMember]
        public TemplInput DstIn;

        // Кэш связей в виде упакованной битовой маски подготовительных функций
        [DataMember]
        public Byte PrepFlags;

        // Кэш связей в виде упакованной битовой маски качества для приоритетов. Необходим для быстрого отбора
        [DataMember]
        public UInt16 QualityMask;

        /// <summary>
        /// No DataMember attribute, so the buffer is dropped on serialization.
        /// </summary>
        public Object TraceBuffer;  // Специальный указатель с нетипизированным полем для буферизации
    };
} // NS
