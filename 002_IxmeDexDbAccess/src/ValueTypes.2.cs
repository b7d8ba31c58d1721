namespace IxmeDex.DbAccess
{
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
}
