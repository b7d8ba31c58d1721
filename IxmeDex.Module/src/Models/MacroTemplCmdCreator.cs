namespace IxmeDex.Models
{
    using System;
    using IxmeDex.DbAccess;

    using DOM;

    using Drawio;

    /// <summary>
    /// Фабрика для создания объектов, производных для 
    /// класса DrawPageCommand, предназначенных для 
    /// обработки команд шаблона макросов.
    /// </summary>
    public static class MacroTemplCmdCreator
    {
        /// <summary>
        /// Создать команду "Создать тип макросов"
        /// </summary>
        /// <param name="mainModule">Главный модуль диаграммы порождения</param>
        /// <param name="databaseService">Сервис доступа к БД</param>
        /// <param name="cmdTittle">Название команды</param>
        /// <param name="handlerAddMacroDocum">Обработчик, вызываемый после создания файла макроправил для документа с этим типом тегов</param>
        /// <param name="handlerDelMacroDocum">Обработчик, вызываемый до удаления файла макроправил для документа с этим типом тегов</param>
        /// <returns>Создать команду "Создать тип макросов"</returns>
        public static CreateMacroTemplCommand CreateMacroTempl(Module mainModule, DatabaseService databaseService, string cmdTittle, EventHandler<MacroDocumentEventArgs> handlerAddMacroDocum, EventHandler<MacroDocumentEventArgs> handlerDelMacroDocum)
        {
            // Creation gets both the add handler and the delete handler, in that order, just like
            // DeleteMacroTempl. Keep the two in the same order at both sites.
            return new CreateMacroTemplCommand(mainModule, databaseService, cmdTittle, handlerAddMacroDocum, handlerDelMacroDocum);
        }

        /// <summary>
        /// Создать команду "Удалить тип макросов"
        /// </summary>
        /// <param name="mainModule">Главный модуль диаграммы порождения</param>
        /// <param name="templMacroTagType">Тип макроправил шаблона</param>
        /// <param name="databaseService">Сервис доступа к БД</param>
        /// <param name="cmdTittle">Название команды</param>
        /// <param name="handlerAddMacroDocum">Обработчик, вызываемый после создания файла макроправил для документа с этим типом тегов</param>
        /// <param name="handlerDelMacroDocum">Обработчик, вызываемый до удаления файла макроправил для документа с этим типом тегов</param>
        /// <returns>Создать команду "Удалить тип макросов"</returns>
        public static DeleteMacroTemplCommand DeleteMacroTempl(Module mainModule, TemplMacroTagType templMacroTagType, DatabaseService databaseService, string cmdTittle, EventHandler<MacroDocumentEventArgs> handlerAddMacroDocum, EventHandler<MacroDocumentEventArgs> handlerDelMacroDocum)
        {
            // The type being deleted is passed in, along with the same two handlers as creation.
            // The add handler comes first and the delete handler second.
            return new DeleteMacroTemplCommand(mainModule, templMacroTagType, databaseService, cmdTittle, handlerAddMacroDocum, handlerDelMacroDocum);
        }

        /// <summary>
        /// Создать команду "Изменить метку типа макросов"
        /// </summary>
        /// <param name="mainModule">Главный модуль диаграммы порождения</param>
        /// <param name="macroTagType">Модифицируемый тип тегов</param>
        /// <param name="newLabel">Новое значение метки типа</param>
        /// <param name="cmdTittle">Название команды</param>
        /// <param name="handler">Обработчик, вызываемый после модификации метки типа</param>
        /// <returns>Создать команду "Изменить метку типа макросов"</returns>
        public static ChangeLabelMacroTemplCommand ChangeLabelMacroType(Module mainModule, TemplMacroTagType macroTagType, string newLabel, string cmdTittle, EventHandler<MacroTypeLabelEventArgs> handler)
        {
            // The label change and the name change take the same argument shape. Only the
            // handler's event-args type tells the two commands apart.
            return new ChangeLabelMacroTemplCommand(mainModule, macroTagType, newLabel, cmdTittle, handler);
        }

        /// <summary>
        /// Создать команду "Изменить назначение типа макросов"
        /// </summary>
        /// <param name="mainModule">Главный модуль диаграммы порождения</param>
        /// <param name="macroTagType">Модифицируемый тип тегов</param>
        /// <param name="newName">Новое значение назначения типа</param>
        /// <param name="cmdTittle">Название команды</param>
        /// <param name="handler">Обработчик, вызываемый после модификации назначения типа</param>
        /// <returns>Создать команду "Изменить назначение типа макросов"</returns>
        public static ChangeNameMacroTemplCommand ChangeNameMacroType(Module mainModule, TemplMacroTagType macroTagType, string newName, string cmdTittle, EventHandler<MacroTypeNameEventArgs> handler)
        {
            return new ChangeNameMacroTemplCommand(mainModule, macroTagType, newName, cmdTittle, handler);
        }
    }
}
