/*
 * Keeps a bounded undo/redo history of commands and executes each command as it is pushed. Current
 * indexes the last applied command, so entries after it can be redone. Push discards those entries
 * before adding, and it evicts the oldest entry once Capacity is reached. Every removed command
 * gets RemovingFromCommandStack, and each mutating call raises OnChanged.
 */
using System;
using System.Collections.Generic;
using Drawio.Res;

namespace Drawio
{
    public sealed class CommandStack
    {
        readonly List<Command> stack;
        public event EventHandler OnChanged;

        /// <summary>
        ///  Указывает на текущий индекс в истории, данный индекс можно также интерпретировать
        ///  как размер примененных комманд, за вычетом индекса на 1
        ///  Current в пустом стеке = -1
        /// </summary>
        public int Current { get; private set; } = -1;

        public CommandStack(int capacity)
        {
            if (capacity < 1)
                throw new Exception(Resource.ErrStackCapacityMustGreaterZero);

            stack = new List<Command>();
            Capacity = capacity;
        }

        public IList<Command> Commands => stack;
        public int Size => stack.Count;
        public int Capacity { get; }

        /// <summary>
        /// Добавление команды к стеку, отбрасываются неиспользуемые команды
        /// применяем Command.PerformExecute
        /// </summary>
        /// <param name="command"></param>
        public void Push(Command command)
        {
            var _command = command ?? throw new ArgumentNullException(nameof(command));

            // Duplicates are rejected, which also makes the removals by value below hit the
            // intended entry.
            if(stack.Contains(command))
                throw new ArgumentException(Resource.ErrCommandAlreadyAdded);

            /// Удаляем все, что находитится после заданного индекса
            if (Current < stack.Count - 1)
            {
                // Example: with [A,B,C] and Current 0 after two undos, pushing D drops C, then B,
                // and yields [A,D] with Current 1.
                for (int i = stack.Count - 1; i > Current; i--)
                {
                    stack[i].RemovingFromCommandStack();
                    stack.Remove(stack[i]);
                }
            }

            // Example: with capacity 3, [A,B,C] and Current 2, pushing D evicts A and shifts
            // Current to 1, giving [B,C,D] with Current 2.
            if (Capacity == stack.Count)
            {
                stack[0].RemovingFromCommandStack();
                stack.Remove(stack[0]);
                Current--;
            }

            Current++;
            stack.Add(_command);

            _command.PerformExecute();

            OnChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Undo(int count = 1)
        {
            if (CanUndo)
            {
                for (int i = 0; i < count && CanUndo; i++)
                {
                    // Current is decremented before PerformCancel runs, so undoing the only
                    // applied command lets the cancel see -1. A count larger than the history
                    // stops at the start, and a count of zero or less still raises OnChanged.
                    stack[Current--].PerformCancel();
                }

                OnChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool CanUndo => Current >= 0;

        public void Redo(int count = 1)
        {
            if (CanRedo)
            {
                for (int i = 0; i < count && CanRedo; i++)
                {
                    stack[++Current].PerformExecute();
                }

                OnChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool CanRedo => Current < stack.Count - 1;
    }
}
