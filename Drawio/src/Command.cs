using System;

namespace Drawio
{
    public abstract class Command
    {
        protected readonly DrawingEditor editor;

        /// <summary>
        /// Это свойство после исполнения команды должно быть стоить на true.
        /// Его предназначения - посмотреть, ошибка выполнения команды или нормальное исполнении.
        /// В случае с ошибкой выполнения, будет инициирована отмена команды, и наоборот, если все
        /// нормально, команда будет помещена в историю.
        /// </summary>
        public virtual bool IsSuccessExecuted { get; protected set; } = true;

        public abstract string Title { get; }
        protected abstract void Execute();
        protected abstract void Cancel();

        public Command (DrawingEditor editor)
        {
            this.editor = editor ?? throw new ArgumentNullException(nameof(editor));
        }

        /// <summary>
        /// Method is call from DrawingEditor for execute
        /// </summary>
        public void PerformExecute()
        {
            Execute();
            // Any execution, including redo, marks the document as modified.
            editor.IsModified = true;
        }

        /// <summary>
        /// Method is call from DrawingEditor for cancel
        /// </summary>
        public void PerformCancel()
        {
            Cancel();
            // CommandStack.Undo decrements Current only after this call returns, so on the last
            // undo Current is still 0 here and the flag stays true.
            editor.IsModified = editor.CommandStack.Current == -1 ? false : true;
        }

        /// <summary>
        /// Runs Execute or Cancel without touching IsModified or the command stack.
        /// </summary>
        internal void DoCancel() => Cancel();
        internal void DoExecute() => Execute();

        public virtual void RemovingFromCommandStack()
        {
        }
    }
}
