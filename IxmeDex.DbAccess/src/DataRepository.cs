using System;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace IxmeDex.DbAccess
{
    /// <summary>
    /// Представляет цепочку логических тэгов
    /// </summary>
    [DataContract]
    public class LogicChain
    {
        /// <summary>
        /// These counters hold the last ID issued, so the next free ID is the counter plus one; at
        /// 65535 a UInt16 increment wraps to 0.
        /// </summary>
        [DataMember]
        public UInt16                      LastTagID;       // Последний использованный идентификатор тэга

        [DataMember]
        public UInt16                      LastAssociationID; // Последний использованный идентификатор связи

        [DataMember]
        public UInt16                      LastConstantID;  // Последний использованный идентификатор константы

        [DataMember]
        public UInt16                      LastCharacterID; // Последний использованный идентификатор символьной константы

        [DataMember]
        public UInt16                      LastParameterID; // Последний использованный идентификатор параметра

        /// <summary>
        /// It identifies the macro tag type that owns the chain.
        /// </summary>
        [DataMember]
        public TemplTagType                MacroTagType;    // Тип тэга-владельца

        /// <summary>
        /// List order is not guaranteed; sort with TagIDComparer or TagOrderComrarer as needed.
        /// </summary>
        [DataMember]
        public List<GenericTag>            Tags;            // Список тэгов цепочки

        [DataMember]
        public List<Association>           Associations;    // Список связей цепочки

        [DataMember]
        public List<Constant>              Constants;       // Список констант схемы

        [DataMember]
        public List<Parameter>             Parameters;      // Список параметров схемы

        [DataMember]
        public List<Character>             Characters;      // Список символьных констант схёмы
    };


    /// <summary>
    /// Корневой класс репозитория сущностей, описывающих логику драйвера IxmeDex
    /// </summary>
    [DataContract]
    public class DataRepository
    {
        // Информация о драйвере
        [DataMember]
        public DeviceInfoCfg            DeviceInfo;

        // Шаблон драйвера
        [DataMember]
        public TemplDataRepository      Template;

        // Главная логическая цепочка с тэгами ввода/вывода
        [DataMember]
        public LogicChain               MainChain;

        // Логические цепочки макроблоков
        [DataMember]
        public List<LogicChain>         MacroGroups;
    };


    /// <summary>
    /// Пара "Шаблон тэга-тэг-свойство шаблона": связка шаблонного и непосредственного тэгового свойства
    /// </summary>
    public class PropertyKeyPair
    {
        /// <summary>
        /// Шаблон свойства тэга
        /// </summary>
        public CustomTemplProperty  TemplProperty;

        /// <summary>
        /// Свойство тэга
        /// </summary>
        public Object               ConnProperty;
    };
} // NS
