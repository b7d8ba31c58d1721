/*
 * Undoable command that sets the author and comment of one document as a pair and reports each
 * change through CommandDocumentEventArgs. The constructor fixes the target document and its
 * current author and comment. Execute writes the new pair, Cancel writes the saved pair back, and
 * each then invokes the handler if one was given.
 */
using System;
using Drawio;
using IxmeDex.DOM;

namespace IxmeDex.Models
{
    /// <summary>
    /// Команда "Обновить комментарий документа": меняет автора и комментарий вместе,
    /// прежние значения запоминаются при создании команды.
    /// </summary>
    public class UpdateCommentCommand : Command
    {
        private readonly string cmdTittle;
        private readonly Document document;
        private readonly string author;
        private readonly string comment;
        private readonly string oldAuthor;
        private readonly string oldComment;
        private readonly EventHandler<CommandDocumentEventArgs> handler;

        /// <summary>
        /// handler defaults to null, in which case the changes happen without any notification.
        /// </summary>
        public UpdateCommentCommand(Editor editor, string cmdTittle, string author, string comment, EventHandler<CommandDocumentEventArgs> handler = null)
            : base(editor)
        {
            this.cmdTittle = cmdTittle;
            // The document is captured now, so the command keeps acting on it even if the editor
            // later shows another document.
            this.document = editor.Document;
            this.author = author;
            this.comment = comment;
            this.oldAuthor = document.Author;
            this.oldComment = document.Comment;
            this.handler = handler;
        }

        public override string Title => cmdTittle;

        protected override void Execute()
        {
            document.Author = author;
            document.Comment = comment;
            handler?.Invoke(editor, new CommandDocumentEventArgs(document, true));
        }

        protected override void Cancel()
        {
            document.Author = oldAuthor;
            document.Comment = oldComment;
            handler?.Invoke(editor, new CommandDocumentEventArgs(document, false));
        }
    }

    /// <summary>
    /// Данные события команд над документом. Executed равен false при отмене.
    /// </summary>
    public class CommandDocumentEventArgs : EventArgs
    {
        public CommandDocumentEventArgs(Document document, bool executed)
        {
            CurrentDocument = document;
            Executed = executed;
        }

        /// <summary>
        /// The same instance the command changed, for do and undo alike.
        /// </summary>
        public Document CurrentDocument { get; }
        public bool Executed { get; }
    }
}
