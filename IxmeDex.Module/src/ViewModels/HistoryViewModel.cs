/*
 * Mirrors the editor's command stack as two bindable lists, one of commands that can be undone and
 * one that can be redone, and rebuilds both whenever the stack raises OnChanged. The view picks a
 * count in each list, and the two commands undo or redo that many steps through the stack, with
 * the module deciding whether the step is allowed. The lists stay empty until the stack first
 * reports a change.
 */
using System.Collections.ObjectModel;
using Drawio;

namespace IxmeDex.ViewModels
{
    public class HistoryViewModel : ViewModel
    {
        private readonly Module module;
        private readonly CommandStack stack;
        /// <summary>
        /// How many steps UndoSomeCommand undoes; it is set from the view and passed unchanged to
        /// the stack and to the module's can-execute check.
        /// </summary>
        private int selectedUndoCount ;
        private int selectedRedoCount;
        private RelayCommand undoSomeCommand;
        private RelayCommand redoSomeCommand;

        public ObservableCollection<CommandView> UndoCommands { get; private set;} = new ObservableCollection<CommandView>();
        public ObservableCollection<CommandView> RedoCommands { get; private set;} = new ObservableCollection<CommandView>();

        public HistoryViewModel(Module module)
        {
            this.module = module ?? throw new System.ArgumentNullException(nameof(module));
            stack = module.Editor.CommandStack;
            stack.OnChanged += (_, __) => { FillCommands(); };
        }

        public int SelectedUndoCount
        {
            get { return selectedUndoCount; }
            set
            {
                selectedUndoCount = value;
                OnPropertyChanged("SelectedUndoCount");
            }
        }

        public int SelectedRedoCount
        {
            get { return selectedRedoCount; }
            set
            {
                selectedRedoCount = value;
                OnPropertyChanged("SelectedRedoCount");
            }
        }

        /// <summary>
        /// Both lists are rebuilt from scratch on each change. Undo runs from Current down to 0, so
        /// the newest command comes first. Redo walks from the top down but inserts each item at
        /// the front, so it ends up in ascending order. For example, with Size 5 and Current 2,
        /// undo holds 2,1,0 and redo holds 3,4. In both lists the first entry is the command next
        /// to the current position.
        /// </summary>
        void FillCommands()
        {
            UndoCommands.Clear();
            for (int i = stack.Current; i >= 0; i--)
            {
                var command = stack.Commands[i];
                var view = new CommandView(command)
                {
                    Number = i,
                    Title = command.Title
                };
                UndoCommands.Add(view);
            }

            RedoCommands.Clear();
            for (int i = stack.Size - 1; i > stack.Current; i--)
            {
                var command = stack.Commands[i];
                var view = new CommandView(command)
                {
                    Number = i,
                    Title = command.Title
                };
                RedoCommands.Insert(0, view);
            }

        }

        public RelayCommand UndoSomeCommand
        {
            get
            {
                // The command is built on first access and reused after that, so the view always
                // binds to the same instance.
                return undoSomeCommand ??
                  (undoSomeCommand = new RelayCommand(p =>
                  {
                      stack.Undo(selectedUndoCount);
                  },
                  p =>
                  {
                      return module.EditUndoCanExecute(selectedUndoCount);
                  }));
            }
        }

        public RelayCommand RedoSomeCommand
        {
            get
            {
                return redoSomeCommand ??
                  (redoSomeCommand = new RelayCommand(p =>
                  {
                      stack.Redo(selectedRedoCount);
                  },
                  p =>
                  {
                      return module.EditRedoCanExecute(selectedRedoCount);
                  }));
            }
        }
    }

    /// <summary>
    /// Display row for one stack entry: Number is its index in stack.Commands, and Title is copied
    /// from the command when FillCommands runs.
    /// </summary>
    public class CommandView
    {
        public CommandView(Command cmd)
        {
            Command = cmd;
        }

        public Command Command { get; }

        public int Number { get; set; }

        public string Title { get; set; }
    }
}
