/*
 * Undoable library edits that add, delete and rename stencils and stencil books, plus the event
 * data each command hands to its handler. Every command captures what it needs in its constructor,
 * applies the change in Execute and reverts it in Cancel. It then invokes its optional handler
 * with Executed true or false, so views can follow the library. The delete commands read list
 * positions inside Execute, and Cancel reinserts at those positions. The rename commands fix the
 * old name at construction. A handler may be null, and it is invoked only after the library has
 * been changed.
 */
using System;
using Drawio;
using IxmeDex.DOM;
using IxmeDex.ViewModels;

namespace IxmeDex.Models
{
    /// <summary>
    /// Команда "Добавить трафарет в библиотеку": трафарет строится из копии выделенных фигур
    /// один раз при создании команды, поэтому повтор после отмены возвращает тот же трафарет.
    /// </summary>
    public class AddStencilCommand : Command
    {
        /// <summary>
        /// Text returned by Title, kept exactly as passed; it is not checked for null.
        /// </summary>
        private readonly string cmdTittle;
        private readonly MacroBook macroBook;
        private readonly MacroStencil stencil;
        private readonly StencilData stencilData;
        private readonly EventHandler<CommandStencilEventArgs> handler;

        /// <summary>
        /// Both macroBook and loadImage are required, while handler may be null. The stencil is
        /// built here from editor.Copy(), so it holds the shapes selected when the command is
        /// created, not when it runs.
        /// </summary>
        public AddStencilCommand(Editor editor, string cmdTittle, MacroBook macroBook, string stencilName, LoadImage loadImage, EventHandler<CommandStencilEventArgs> handler)
            : base(editor)
        {
            this.macroBook = macroBook ?? throw new ArgumentNullException(nameof(macroBook));
            if (loadImage == null) throw new ArgumentNullException(nameof(loadImage));
            this.cmdTittle = cmdTittle;
            this.handler = handler;

            // Copy packs the tags and links of the copied shapes, so the stencil does not depend
            // on the chain it was taken from.
            stencil = new MacroStencil(macroBook, stencilName, editor.Copy());
            // loadImage is called once, with the finished stencil. Its result is stored in
            // stencilData, which every event of this command then carries.
            stencilData = new StencilData(editor, stencil, loadImage(stencil));
        }

        public override string Title => cmdTittle;

        protected override void Execute()
        {
            // The same stencil instance is added on each execute, so the handler always receives
            // the same stencilData object.
            macroBook.AddStencil(stencil);
            handler?.Invoke(editor, new CommandStencilEventArgs(stencilData, true));
        }

        protected override void Cancel()
        {
            // Undo takes the stencil out of the book list and its page out of the book's drawing
            // by reference, since both are the instances created in the constructor.
            macroBook.stencils.Remove(stencil);
            macroBook.drawing.Pages.Remove(stencil.Page);
            handler?.Invoke(editor, new CommandStencilEventArgs(stencilData, false));
        }
    }

    /// <summary>
    /// Команда "Удалить трафарет из библиотеки"; отмена возвращает трафарет на прежнее место.
    /// </summary>
    public class DelStencilCommand : Command
    {
        private readonly string cmdTittle;
        private readonly MacroBook macroBook;
        private readonly StencilData stencilData;
        /// <summary>
        /// Position supplied by the caller. It is only forwarded to the event data and, unlike
        /// bookIndex and pageIndex, is never recomputed.
        /// </summary>
        private readonly int stencilIndex;
        private readonly EventHandler<CommandDelStencilEventArgs> handler;
        /// <summary>
        /// Written by Execute and read by Cancel, so they hold the positions from the most recent
        /// execute.
        /// </summary>
        private int bookIndex;
        private int pageIndex;

        public DelStencilCommand(Editor editor, string cmdTittle, MacroBook macroBook, StencilData stencilData, int stencilIndex, EventHandler<CommandDelStencilEventArgs> handler)
            : base(editor)
        {
            this.macroBook = macroBook ?? throw new ArgumentNullException(nameof(macroBook));
            this.stencilData = stencilData ?? throw new ArgumentNullException(nameof(stencilData));
            this.cmdTittle = cmdTittle;
            this.stencilIndex = stencilIndex;
            this.handler = handler;
        }

        public override string Title => cmdTittle;

        protected override void Execute()
        {
            // The positions in the book are taken on each execute, so undo puts the stencil and
            // its page back where they were.
            bookIndex = macroBook.stencils.IndexOf(stencilData.Stencil);
            pageIndex = macroBook.drawing.Pages.IndexOf(stencilData.Stencil.Page);
            macroBook.stencils.Remove(stencilData.Stencil);
            macroBook.drawing.Pages.Remove(stencilData.Stencil.Page);
            handler?.Invoke(editor, new CommandDelStencilEventArgs(stencilData, stencilIndex, true));
        }

        protected override void Cancel()
        {
            // Each list gets its own saved index back. A stencil found at 3 in stencils, whose
            // page was at 2 in Pages, is inserted at 3 and 2 again. The page goes back first, the
            // reverse of the order in which Execute removed them.
            macroBook.drawing.Pages.Insert(pageIndex, stencilData.Stencil.Page);
            macroBook.stencils.Insert(bookIndex, stencilData.Stencil);
            handler?.Invoke(editor, new CommandDelStencilEventArgs(stencilData, stencilIndex, false));
        }
    }

    /// <summary>
    /// Команда "Переименовать трафарет": имя трафарета - это имя его страницы.
    /// </summary>
    public class RenameStencilCommand : Command
    {
        private readonly string cmdTittle;
        private readonly StencilData stencilData;
        private readonly string newTitle;
        private readonly string oldTitle;
        private readonly EventHandler<CommandStencilEventArgs> handler;

        /// <summary>
        /// oldTitle is read now, so undo restores the title the stencil had when the command was
        /// created. newTitle is stored without checks.
        /// </summary>
        public RenameStencilCommand(Editor editor, string cmdTittle, StencilData stencilData, string stencilNewTitle, EventHandler<CommandStencilEventArgs> handler)
            : base(editor)
        {
            this.stencilData = stencilData ?? throw new ArgumentNullException(nameof(stencilData));
            this.cmdTittle = cmdTittle;
            this.newTitle = stencilNewTitle;
            this.oldTitle = stencilData.Stencil.Title;
            this.handler = handler;
        }

        public override string Title => cmdTittle;

        protected override void Execute()
        {
            // The page name is the stencil title, so this assignment is the whole rename.
            stencilData.Stencil.Page.Name = newTitle;
            handler?.Invoke(editor, new CommandStencilEventArgs(stencilData, true));
        }

        protected override void Cancel()
        {
            stencilData.Stencil.Page.Name = oldTitle;
            handler?.Invoke(editor, new CommandStencilEventArgs(stencilData, false));
        }
    }

    /// <summary>
    /// Команда "Добавить книгу трафаретов в библиотеку". Страницы книги хранит отдельный документ
    /// с шагом сетки, данными и цепочкой документа редактора; его имя - название книги.
    /// </summary>
    public class AddBookCommand : Command
    {
        private readonly string cmdTittle;
        private readonly MacroLibrary library;
        private readonly MacroBook macroBook;
        private readonly EventHandler<CommandBookEventArgs> handler;

        /// <summary>
        /// The new book and its document are created once, here, copying the grid step, data and
        /// chain of the editor's current document, so redo adds that same instance again. The
        /// library is likewise taken from the document that is current at this moment.
        /// </summary>
        public AddBookCommand(Editor editor, string cmdTittle, string bookName, EventHandler<CommandBookEventArgs> handler)
            : base(editor)
        {
            this.cmdTittle = cmdTittle;
            this.handler = handler;
            library = editor.Document.Library;
            macroBook = new MacroBook(new Document(editor.Document.GridStep, editor.Document.Data, editor.Document.Chain) { Name = bookName });
        }

        public override string Title => cmdTittle;

        protected override void Execute()
        {
            // Add puts the book at the end of the list, and undo removes it by reference wherever
            // it then sits.
            library.books.Add(macroBook);
            handler?.Invoke(editor, new CommandBookEventArgs(macroBook, true));
        }

        protected override void Cancel()
        {
            library.books.Remove(macroBook);
            handler?.Invoke(editor, new CommandBookEventArgs(macroBook, false));
        }
    }

    /// <summary>
    /// Команда "Удалить книгу трафаретов из библиотеки"; отмена возвращает книгу на прежнее место.
    /// </summary>
    public class DelBookCommand : Command
    {
        private readonly string cmdTittle;
        private readonly MacroLibrary library;
        private readonly BookViewModel vmBook;
        /// <summary>
        /// Caller-supplied position that is only forwarded to the event data; the library position
        /// used for undo is bookIndex.
        /// </summary>
        private readonly int index;
        private readonly EventHandler<CommandDelBookEventArgs> handler;
        private int bookIndex;

        public DelBookCommand(Editor editor, string cmdTittle, BookViewModel vmBook, int index, EventHandler<CommandDelBookEventArgs> handler)
            : base(editor)
        {
            this.vmBook = vmBook ?? throw new ArgumentNullException(nameof(vmBook));
            this.cmdTittle = cmdTittle;
            this.index = index;
            this.handler = handler;
            library = editor.Document.Library;
        }

        public override string Title => cmdTittle;

        protected override void Execute()
        {
            // The position is read just before removal so undo can reinsert the book where it was.
            // For example, the second of three books (index 1) goes back to index 1.
            bookIndex = library.books.IndexOf(vmBook.Book);
            library.books.Remove(vmBook.Book);
            handler?.Invoke(editor, new CommandDelBookEventArgs(vmBook, index, true));
        }

        protected override void Cancel()
        {
            library.books.Insert(bookIndex, vmBook.Book);
            handler?.Invoke(editor, new CommandDelBookEventArgs(vmBook, index, false));
        }
    }

    /// <summary>
    /// Команда "Переименовать книгу": название книги - это имя её документа.
    /// </summary>
    public class RenameBookCommand : Command
    {
        private readonly string cmdTittle;
        private readonly BookViewModel vmBook;
        private readonly string newName;
        private readonly string oldName;
        private readonly EventHandler<CommandRenameBookEventArgs> handler;

        public RenameBookCommand(Editor editor, string cmdTittle, BookViewModel vmBook, string bookNewName, EventHandler<CommandRenameBookEventArgs> handler)
            : base(editor)
        {
            this.vmBook = vmBook ?? throw new ArgumentNullException(nameof(vmBook));
            this.cmdTittle = cmdTittle;
            this.newName = bookNewName;
            // Read at construction from the book's drawing, so undo returns to this name even if
            // the book is renamed between creation and execute.
            this.oldName = vmBook.Book.drawing.Name;
            this.handler = handler;
        }

        public override string Title => cmdTittle;

        protected override void Execute()
        {
            vmBook.Book.drawing.Name = newName;
            handler?.Invoke(editor, new CommandRenameBookEventArgs(vmBook, true));
        }

        protected override void Cancel()
        {
            vmBook.Book.drawing.Name = oldName;
            handler?.Invoke(editor, new CommandRenameBookEventArgs(vmBook, false));
        }
    }

    /// <summary>
    /// Данные события команд над трафаретом. Executed равен false при отмене.
    /// </summary>
    public class CommandStencilEventArgs : EventArgs
    {
        public CommandStencilEventArgs(StencilData stencilData, bool executed)
        {
            CurrentStencilData = stencilData;
            Executed = executed;
        }

        public StencilData CurrentStencilData { get; }
        public bool Executed { get; }
    }

    /// <summary>
    /// Index - позиция удалённого трафарета в книге, на неё он возвращается при отмене.
    /// </summary>
    public class CommandDelStencilEventArgs : EventArgs
    {
        public CommandDelStencilEventArgs(StencilData stencilData, int index, bool executed)
        {
            CurrentStencilData = stencilData;
            Index = index;
            Executed = executed;
        }

        public StencilData CurrentStencilData { get; }
        public int Index { get; }
        public bool Executed { get; }
    }

    /// <summary>
    /// Event data for adding a book. Executed is false when the add is undone, and CurrentMacroBook
    /// is the same book in both events.
    /// </summary>
    public class CommandBookEventArgs : EventArgs
    {
        public CommandBookEventArgs(MacroBook macroBook, bool executed)
        {
            CurrentMacroBook = macroBook;
            Executed = executed;
        }

        public MacroBook CurrentMacroBook { get; }
        public bool Executed { get; }
    }

    /// <summary>
    /// Index - позиция удалённой книги в списке, на неё она возвращается при отмене.
    /// </summary>
    public class CommandDelBookEventArgs : EventArgs
    {
        public CommandDelBookEventArgs(BookViewModel book, int index, bool executed)
        {
            CurrentBook = book;
            Index = index;
            Executed = executed;
        }

        public BookViewModel CurrentBook { get; }
        public int Index { get; }
        public bool Executed { get; }
    }

    /// <summary>
    /// Event data for renaming a book. It carries only the book and the direction; the name in
    /// effect is the one on the book's drawing after the change.
    /// </summary>
    public class CommandRenameBookEventArgs : EventArgs
    {
        public CommandRenameBookEventArgs(BookViewModel book, bool executed)
        {
            CurrentBook = book;
            Executed = executed;
        }

        public BookViewModel CurrentBook { get; }
        public bool Executed { get; }
    }
}
