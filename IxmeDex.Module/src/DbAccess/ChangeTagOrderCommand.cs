/*
 * Moves one tag to a new place in the chain's execution order and shifts the tags in between by
 * one step so the numbering keeps no gaps, with undo. The constructor works out which tags shift
 * and in which direction, using the orders current at that moment, and stores the old and new
 * value for each. Execute applies the new values and Cancel writes back the saved ones. Each then
 * notifies the handler, with true after Execute and false after Cancel.
 */
using Drawio;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxmeDex.DbAccess
{
    /// <summary>
    /// Команда изменения порядка выполнения для метки
    /// </summary>
    public class ChangeTagOrderCommand : DatabaseCommand
    {
        protected readonly EventHandler<CommandChangeTagOrderEventArgs> handler;
        private readonly ushort saveOrder;
        private readonly ushort newOrder;
        private readonly GenericTag workingTag;

        /// <summary>
        /// Holds the before and after order of one shifted neighbour, so Cancel can restore it
        /// exactly.
        /// </summary>
        private class SaveTagOrder
        {
            public GenericTag tag;
            public ushort saveOrder;
            public ushort newOrder;
        }

        private List<SaveTagOrder> saveOrders = new List<SaveTagOrder>();

        public ChangeTagOrderCommand(DrawingEditor editor, DatabaseService databaseService, LogicChain logicChain, string cmdTittle, GenericTag tag, ushort newOrder, EventHandler<CommandChangeTagOrderEventArgs> handler) : base(editor, databaseService, logicChain, cmdTittle)
        {
            workingTag = tag ?? throw new ArgumentNullException("tag");
            this.handler = handler;
            this.newOrder = newOrder;
            saveOrder = this.workingTag.Order;

            // When moving up, for example from 4 to 2, the tags at 2 and 3 become 3 and 4, which
            // frees slot 2. The strict bound on saveOrder keeps the moved tag itself out of the
            // list.
            if (newOrder < saveOrder)
            {
                foreach (var tempTag in logicChain.Tags)
                {
                    if (tempTag.Order >= newOrder && tempTag.Order < saveOrder)
                    {
                        saveOrders.Add(new SaveTagOrder
                        {
                            tag = tempTag,
                            saveOrder = tempTag.Order,
                            newOrder = (ushort)(tempTag.Order + 1)
                        });
                    }
                }
            }
            else
            {
                // When moving down, for example from 2 to 4, the tags at 3 and 4 become 2 and 3.
                // When newOrder equals saveOrder no tag matches, and only the moved tag is
                // rewritten, to the same value.
                foreach (var tempTag in logicChain.Tags)
                {
                    if (tempTag.Order > saveOrder && tempTag.Order <= newOrder)
                    {
                        saveOrders.Add(new SaveTagOrder
                        {
                            tag = tempTag,
                            saveOrder = tempTag.Order,
                            newOrder = (ushort)(tempTag.Order - 1)
                        });
                    }
                }
            }
        }

        protected override void Execute()
        {
            saveOrders.ForEach(a => a.tag.Order = a.newOrder);
            workingTag.Order = newOrder;
            handler?.Invoke(editor, new CommandChangeTagOrderEventArgs(workingTag, true));
        }

        protected override void Cancel()
        {
            saveOrders.ForEach(a => a.tag.Order = a.saveOrder);
            workingTag.Order = saveOrder;
            handler?.Invoke(editor, new CommandChangeTagOrderEventArgs(workingTag, false));
        }
    }
}
