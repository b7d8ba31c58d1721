namespace IxmeDex.DbAccess
{
    using System;
    using System.Runtime.Serialization;
    //-------------------------------------------------------------------------------------------
    /// <summary>
    /// Структура для записи имен в файл языка
    /// </summary>
    [DataContract]
    public class TemplNameTranslate
    {
        /// <summary>
        /// Стандартное имя
        /// </summary>
        [DataMember]
        public string SourceName;
        /// <summary>
        /// Переведённое имя
        /// </summary>
        [DataMember]
        public string TargetName;
    }
    //-------------------------------------------------------------------------------------------
    /// <summary>
    /// Структура для записи файла языка
    /// </summary>
    [DataContract]
    public class TemplDataLanguage
    {
        /// <summary>
        /// Хеш-код базы данных TemplData, соответствующий данному языку
        /// можно реально получить только чтением TemplData, а его имя - нет
        /// </summary>
        [DataMember]
        public string Hash;
        /// <summary>
        /// Список имён
        /// </summary>
        [DataMember]
        public System.Collections.Generic.List<TemplNameTranslate> Names;
    }
    //-------------------------------------------------------------------------------------------
    /// <summary>
    /// Сортировка элементов по стандартному имени
    /// </summary>
    public class TemplNameTranslateComparer : System.Collections.Generic.IComparer<TemplNameTranslate>
    {
        /// <summary>
        /// Used to order Names by standard name so translations can be looked up or merged in a
        /// stable order.
        /// </summary>
        public int Compare(TemplNameTranslate x, TemplNameTranslate y)
        {
            // Ordinal rules do not apply here: string.CompareTo compares with the current culture,
            // so the sort order of a language file can depend on the machine's culture settings. A
            // null SourceName in x throws, and a null x or y throws as well.
            return x.SourceName.CompareTo(y.SourceName);
        }
    }
}
