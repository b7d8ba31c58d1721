namespace IxmeDex.Models
{
    using System;
    using IxmeDex.DOM;
    using IxmeDex.ViewModels;

    using Drawio;

    /// <summary>
    /// Фабрика для создания объектов, производных для 
    /// класса CommandBook, предназначенных для 
    /// обработки команд Библиотеки.
    /// </summary>
    public static class LibraryCmdCreator
    {
        /// <summary>Создать команду "Добавить трафарет в библиотеку"</summary>
        /// <param name="editor">Редактор</param>
        /// <param name="cmdTittle">Заголовок команды</param>
        /// <param name="macroBook">Набор трафаретов</param>
        /// <param name="stencilName">Название трафарета</param>
        /// <param name="loadImage">Данные загружаемого трафарета</param>
        /// <param name="handler">Обработчик, вызываемый после выполнения команды</param>
        /// <returns>Команда "Добавить трафарет в библиотеку"</returns>
        public static AddStencilCommand AddStencil(Editor editor, string cmdTittle, MacroBook macroBook, string stencilName, LoadImage loadImage, EventHandler<CommandStencilEventArgs> handler)
        {
            // This is a pure forwarder. The stencil name and image data go to the command as
            // given, and nothing is checked here.
            return new AddStencilCommand(editor, cmdTittle, macroBook, stencilName, loadImage, handler);
        }

        /// <summary>Создать команду "Удалить трафарет из библиотеки"</summary>
        /// <param name="editor">Редактор</param>
        /// <param name="cmdTittle">Заголовок команды</param>
        /// <param name="macroBook">Набор трафаретов</param>
        /// <param name="stencilData">Данные удаляемого трафарета</param>
        /// <param name="stencilIndex">Позиция удаляемого трафарета</param>
        /// <param name="handler">Обработчик, вызываемый после выполнения команды</param>
        /// <returns>Команда "Удалить трафарет из библиотеки"</returns>
        public static DelStencilCommand DelStencil(Editor editor, string cmdTittle, MacroBook macroBook, StencilData stencilData, int stencilIndex, EventHandler<CommandDelStencilEventArgs> handler)
        {
            // Both the stencil data and its position are handed to the command. The index must
            // match where the stencil sits in macroBook, because the factory does not check it.
            return new DelStencilCommand(editor, cmdTittle, macroBook, stencilData, stencilIndex, handler);
        }

        /// <summary>Создать команду "Переименовать трафарет"</summary>
        /// <param name="editor">Редактор</param>
        /// <param name="cmdTittle">Заголовок команды</param>
        /// <param name="stencilData">Данные трафарета</param>
        /// <param name="stencilNewTitle">Новое имя трафарета</param>
        /// <param name="handler">Обработчик, вызываемый после выполнения команды</param>
        /// <returns>Команда "Переименовать трафарет"</returns>
        public static RenameStencilCommand RenameStencil(Editor editor, string cmdTittle, StencilData stencilData, string stencilNewTitle, EventHandler<CommandStencilEventArgs> handler)
        {
            // Only the new title is passed in. The command receives the stencil data itself and
            // reads any current title from it.
            return new RenameStencilCommand(editor, cmdTittle, stencilData, stencilNewTitle, handler);
        }

        /// <summary>Создать команду "Добавить книгу трафаретов в библиотеку"</summary>
        /// <param name="editor">Редактор</param>
        /// <param name="cmdTittle">Заголовок команды</param>
        /// <param name="bookName">Название книги трафаретов</param>
        /// <param name="handler">Обработчик, вызываемый после выполнения команды</param>
        /// <returns>Команда "Добавить книгу трафаретов в библиотеку"</returns>
        public static AddBookCommand AddLibraryBook(Editor editor, string cmdTittle, string bookName, EventHandler<CommandBookEventArgs> handler)
        {
            // A new book is described by its name alone. Nothing here checks for empty or
            // duplicate names.
            return new AddBookCommand(editor, cmdTittle, bookName, handler);
        }

        /// <summary>Создать комманду "Удалить книгу трафаретов из библиотеки"</summary>
        /// <param name="editor">Редактор</param>
        /// <param name="cmdTittle">Заголовок команды</param>
        /// <param name="vmBook">Удаляемая книга трафаретов</param>
        /// <param name="bookIndex">Позиция удаляемой книги трафаретов</param>
        /// <param name="handler">Обработчик, вызываемый после выполнения команды</param>
        /// <returns>Командa "Удалить книгу трафаретов из библиотеки"</returns>
        public static DelBookCommand DelLibraryBook(Editor editor, string cmdTittle, BookViewModel vmBook, int bookIndex, EventHandler<CommandDelBookEventArgs> handler)
        {
            return new DelBookCommand(editor, cmdTittle, vmBook, bookIndex, handler);
        }

        /// <summary>Создать команду "Переименовать книгу"</summary>
        /// <param name="editor">Редактор</param>
        /// <param name="cmdTittle">Заголовок команды</param>
        /// <param name="vmBook">Переименовываемая книга трафаретов</param>
        /// <param name="bookNewName">Новое имя книги трафаретов</param>
        /// <param name="handler">Обработчик, вызываемый после выполнения команды</param>
        /// <returns>Команда "Переименовать книгу"</returns>
        public static RenameBookCommand RenameBook(Editor editor, string cmdTittle, BookViewModel vmBook, string bookNewName, EventHandler<CommandRenameBookEventArgs> handler)
        {
            // The book view model is passed as is. The new name goes to the command without any
            // checks.
            return new RenameBookCommand(editor, cmdTittle, vmBook, bookNewName, handler);
        }
    }
}
