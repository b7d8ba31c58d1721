using System;

namespace IxmeDex.DbAccess
{
    /// <summary>
    /// Значение не может быть преобразовано к типу данных объекта.
    /// </summary>
    public class DataObjectException : Exception
    {
        public DataObjectException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Исчерпан диапазон идентификаторов объектов базы данных проекта.
    /// </summary>
    public class DatabaseGenerationIDExeption : Exception
    {
        public DatabaseGenerationIDExeption(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Исчерпан диапазон пользовательских типов макрошаблонов.
    /// </summary>
    public class DatabaseGenerationUsedMacroIDExeption : Exception
    {
        public DatabaseGenerationUsedMacroIDExeption(string message) : base(message)
        {
        }
    }
}
