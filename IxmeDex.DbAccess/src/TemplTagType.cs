namespace IxmeDex.DbAccess
{
    using System;
    using System.Runtime.Serialization;
    using System.Collections.Generic;
    //-------------------------------------------------------------------------------------------
    /// <summary>
    /// Сортировка элементов по имени
    /// </summary>
    public class TemplTagTypeNameComparer: IComparer<TemplTagType>
    {
        /// <summary>
        /// Sorts tag types by Name, for example for display lists.
        /// </summary>
        public int Compare(TemplTagType x, TemplTagType y)
        {
            // The comparison is culture-sensitive through string.CompareTo, so it can order
            // differently from an ordinal sort. A null Name on x throws.
            return x.Name.CompareTo(y.Name);
        }
        //---------------------------------------------------------------------------------------
    }
    //-------------------------------------------------------------------------------------------
    /// <summary>
    /// Тип тега
    /// </summary>
    [DataContract]
    public class TemplTagType: CommonEntity
    {

        // Системный тип тегов. Жестко "зашиты" некоторые параметры этого типа, т.к. они должны быть
        // одинаковы для любого проекта. Технология создания тегов и умолчательных макромодулей
        // связана кусками кода с этими параметрами - что тоже не очень хорошо.
        // Но кто-то должен хранить и задавать системные теги и макромодули.

        #region Системный тип тегов.
        //-------------------------------------------------------------------------------------------
        /// <summary>
        /// Код типа системного тега. По нему можно извлечь все его характеристики из таблицы NetTagTypes.
        /// </summary>
        public const byte SYSTEM_TAG = 100;

        /// <summary>
        /// Обозначение системного тега
        /// </summary>
        public const string SYSTEM_LABEL = "SystemCnfg";

        /// <summary>
        /// Код типа макромодуля соответствующего системному тега
        /// </summary>
        public const byte MACRO_INPUT = 101;

        /// <summary>
        /// Код типа макромодуля соответствующего системному тега
        /// </summary>
        public const byte MACRO_OUTPUT = 102;

        /// <summary>
        /// Код типа макромодуля соответствующего системному тега
        /// </summary>
        public const byte MACRO_TAG = 103;

        /// <summary>
        /// Директория типа тегов, соответствующая системному тегу
        /// </summary>
        public const string MACRO_TYPE_GLOBAL_DIR = "Макромодули";

        /// <summary>
        /// Тип макромодуля для входов "зашитый" в базу.
        /// </summary>
        public const string MACRO_IN_GLOBAL_NAME = "Вход {0}";

        /// <summary>
        /// Тип макромодуля для выходов "зашитый" в базу.
        /// </summary>
        public const string MACRO_OUT_GLOBAL_NAME = "Выход {0}";

        /// <summary>
        /// Имя константы таск "зашитое" в базу.
        /// </summary>
        public const string TAKT_GLOBAL_NAME = "Такт обсчета [сек]";

        /// <summary>
        /// Имя константы задачи "зашитое" в базу.
        /// </summary>
        public const string TASK_GLOBAL_NAME = "Номер задачи";
        #endregion

        #region СИСТЕМНЫЙ ТИП ЗАДАЧ
        /// <summary>
        /// Код типа системного тега. По нему можно извлечь все его характеристики из таблицы NetTagTypes.
        /// </summary>
        public const byte TASK_TAG = 111;

        /// <summary>
        /// Код типа макромодуля соответствующего системному тега
        /// </summary>
        public const byte MACRO_TAKT = 121;

        /// <summary>
        /// Обозначение системного тега
        /// </summary>
        public const string TASK_LABEL = "Task";

        /// <summary>
        /// Обозначение системного тега NumTask
        /// </summary>
        public const string TASK_CONST_LABEL = "NumTask";

        /// <summary>
        /// Количество констант ВХОД в макромодуле
        /// </summary>
        public const byte MACRO_CONST_IN = 10;

        /// <summary>
        /// Количество констант ВЫХОД в макромодуле
        /// </summary>
        public const byte MACRO_CONST_OUT = 10;

        /// <summary>
        /// Номер задачи входа в макромодуле
        /// </summary>
        public const byte CONSTANT_TASK_NUM = 1;

        /// <summary>
        /// Такт операционной системы в мили секундах входа в макромодуле
        /// </summary>
        public const byte CONSTANT_TAKT_NUM = 2;

        /// <summary>
        /// Номер первого специального входа или выхода, остальные входы и выходы общепромышленные
        /// </summary>
        public const byte MACRO_POINT_MIN = 1;

        /// <summary>
        /// Номер последнего специального входа или выхода, остальные входы и выходы общепромышленные
        /// </summary>
        public const byte MACRO_POINT_MAX = 16;
        #endregion
        /// <summary>
        /// Типы характеристик модели
        /// </summary>
        [DataMember] public List<TemplCharacter> TemplCharacters;
        /// <summary>
        /// Типы констант макромодуля
        /// </summary>
        [DataMember] public List<TemplConstant> TemplConstants;
        /// <summary>
        /// Типы входов макромодуля
        /// </summary>
        [DataMember] public List<TemplInput> TemplInputs;
        /// <summary>
        /// Типы выходов макромодуля
        /// </summary>
        [DataMember] public List<TemplOutput> TemplOutputs;
        /// <summary>
        /// Типы параметров макромодуля
        /// </summary>
        [DataMember] public List<TemplParam> TemplParams;
        /// <summary>
        /// Директория типа тегов, задаваемая пользователем
        /// </summary>
        [DataMember(Name="Directory")] public string GlobalDirectory;
        /// <summary>
        /// Директория типа тегов в рамках рабочей области
        /// </summary>
        public string LocalDirectory;
        /// <summary>
        /// Используется для отображения рабочей директории, а также для создания (и загрузки) экземпляров
        /// на ее основе. Отдельное хранение значений директорий - глобальной и контекстной - нужно для
        /// того чтобы сохранять соответствующие файлы в те же директории, в которые они писались и хранились.
        /// </summary>
        public string Directory
        {
            // LocalDirectory wins whenever it is non-empty, so a value assigned through the setter
            // only shows up here while LocalDirectory is null or empty. Reading and writing
            // Directory are therefore not symmetric.
            get { return string.IsNullOrEmpty(LocalDirectory) ? GlobalDirectory : LocalDirectory; }
            // Only the serialized global directory changes here; LocalDirectory keeps its value,
            // so files still go back to the directory they were loaded from.
            set { GlobalDirectory = value; }
        }
        /// <summary>
        /// Вид элемента
        /// </summary>                                                    
        protected override EntityKinds GetEntityKind() 
        {
            // Every tag type, including the macro-module subclass, reports itself as a tag unless
            // a subclass overrides this.
            return EntityKinds.Tag;
        }
        /// <summary>
        /// Наименование модели
        /// </summary>
        protected override string GetEntityName() 
        {
            // The display name comes from the localized resource string, so it follows the UI
            // culture rather than being stored with the data.
            return Culture.Strings.UnitType;
        }
    }
    //-------------------------------------------------------------------------------------------
    /// <summary>
    /// Сортировка элементов по имени
    /// </summary>
    public class TemplMacroTagUserComparer: IComparer<TemplMacroTagType>
    {
        /// <summary>
        /// Orders macro tag types by the byte code of the tag type they generate. Equal UserType
        /// values compare as 0, and List.Sort does not keep their original relative order.
        /// </summary>
        public int Compare(TemplMacroTagType x, TemplMacroTagType y)
        {
            // byte.CompareTo gives a plain numeric order, so 101 sorts before 103 regardless of
            // culture.
            return x.UserType.CompareTo(y.UserType);
        }
        //---------------------------------------------------------------------------------------
    }
    //-------------------------------------------------------------------------------------------
    /// <summary>
    /// Тип макромодуля общепромышленного на стороне консоли (помимо общих данных имеет отдельных параметр, сохраняющийся
    /// в NetData и отражающий тип общепромышленного тега, который порождается макромодулем). Аналог TTaskTagType.
    /// </summary>
    [DataContract]
    public class TemplMacroTagType: TemplTagType
    {
        /// <summary>
        /// Тип шаблонного тега порождаемого данным макромодулем
        /// </summary>
        [DataMember] public byte UserType;
        //---------------------------------------------------------------------------------------
    }
    //-------------------------------------------------------------------------------------------
}
