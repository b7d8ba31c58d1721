namespace IxmeDex.Models
{
    using System;
    using Drawio;

    /// <summary>
    /// Фабрика для создания объектов, производных для 
    /// класса DrawDocumentCommand, предназначенных для 
    /// обработки команд "логического документа".
    /// </summary>
    public static class DocumentCmdCreator
    {

        /// <summary>
        /// Создать команду "Обновить комментарий документа"
        /// </summary>
        /// <param name="editor">Рабочая область</param>
        /// <param name="cmdTittle">Название команды</param>
        /// <param name="author">Автор комментария</param>
        /// <param name="comment">Комментарий</param>
        /// <param name="handler">Обработчик, вызываемый после выполнения команды</param>
        /// <returns>Команда "Обновить комментарий документа"</returns>
        public static UpdateCommentCommand UpdateComment(Editor editor, string cmdTittle, string author, string comment, EventHandler<CommandDocumentEventArgs> handler = null)
        {
            // Each call builds a new command object. The handler is passed through unchanged and
            // the command calls it after it runs, so the caller learns the outcome through that
            // handler.
            return new UpdateCommentCommand(editor, cmdTittle, author, comment, handler);
        }
    }
}
