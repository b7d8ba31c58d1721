/*
 * Removes a tag from a logic chain, together with every character, constant and parameter bound to
 * it and every association that starts or ends at it, and undoes that removal. Execute records
 * each change before making it. Tags ordered after the removed one move down one place, and when
 * the removed tag is a task tag, task-number constants elsewhere are renumbered. Cancel writes
 * those records back and re-adds the removed rows. Both methods then notify the handler, passing
 * true after deletion and false after restore.
 */
using Drawio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace IxmeDex.DbAccess
{
    public class DeleteTagCommand : DatabaseCommand
    {
        protected readonly GenericTag bindingTag;
        protected readonly Drawio.Shape bindingShape;
        protected readonly EventHandler<CommandShapeEventArgs> handler;

        /// <summary>
        /// Holds the rows removed by Execute for Cancel to add back; the value is null before any
        /// deletion and again once the rows are restored.
        /// </summary>
        private List<Character> del_characters;
        private List<Constant> del_constants;
        private List<Parameter> del_parameters;
        private List<Association> del_associations;

        public GenericTag WorkingTag
        {
            get { return bindingTag; }
        }

        /// <summary>
        /// Holds the old and new order of one tag that followed the deleted tag.
        /// </summary>
        private class SaveTagOrder
        {
            public GenericTag tag;
            public ushort saveOrder;
            public ushort newOrder;
        }

        /// <summary>
        /// Holds the old and new task number of one constant changed by task renumbering.
        /// </summary>
        private class SaveTagTask
        {
            public Constant cnstTask;
            public ConstantValue saveNum;
            public ConstantValue newNum;
        }

        private List<SaveTagOrder> saveOrders = new List<SaveTagOrder>();
        private List<SaveTagTask> saveTasks = new List<SaveTagTask>();

        public DeleteTagCommand(DrawingEditor editor, DatabaseService databaseService, LogicChain logicChain, string cmdTittle, Shape shape, EventHandler<CommandShapeEventArgs> handler) : base(editor, databaseService, logicChain, cmdTittle)
        {
            bindingShape = shape ?? throw new ArgumentNullException("shape");
            // If the shape's Data is null, bindingTag is null, and then Execute and Cancel only
            // raise the handler; Data of any other type fails this cast.
            bindingTag = (GenericTag)shape.Data;
            this.handler = handler;
        }

        protected override void Execute()
        {
            if (bindingTag != null)
            {
                // Нумерация меток до удаление
                saveOrders.Clear();
                // The list is rebuilt on every Execute so the plan matches the current orders. For
                // example, deleting the tag at 2 from orders 1 to 4 turns 3 and 4 into 2 and 3.
                foreach (var tag in logicChain.Tags)
                {
                    if (tag.Order > bindingTag.Order)
                    {
                        saveOrders.Add(new SaveTagOrder
                        {
                            tag = tag,
                            saveOrder = tag.Order,
                            newOrder = (ushort)(tag.Order - 1)
                        });
                    }
                }

                // Нумерация задач до удаления метки
                if (bindingTag.UnitType.Num == TemplTagType.TASK_TAG) // Целевая метка является меткой операции
                {
                    // Finds the deleted task's own number; if the tag has no such constant, no
                    // task renumbering happens.
                    Constant delCnst = logicChain.Constants.Find(a => a.Tag.Equals(bindingTag) && a.TemplProperty.Num == TemplTagType.CONSTANT_TASK_NUM);
                    if (delCnst != null)
                    {
                        byte delNum = Convert.ToByte(delCnst.Value);
                        // Constants of non-task tags that point at the deleted task number are
                        // reset to 0, and those pointing above it move down by one. For example,
                        // with task 2 deleted, 2 becomes 0 and 3 becomes 2.
                        foreach (Constant cnst in logicChain.Constants.FindAll(a => !a.Tag.Equals(bindingTag) && a.Tag.UnitType.Num != TemplTagType.TASK_TAG && a.TemplProperty.Num == TemplTagType.CONSTANT_TASK_NUM))
                        {
                            byte num = Convert.ToByte(cnst.Value);
                            if (num == delNum)
                            {
                                var saveTask = new SaveTagTask
                                {
                                    cnstTask = cnst,
                                    saveNum = cnst.Value,
                                    newNum = new ConstantValue(0, cnst.TemplProperty.ConstantType.ConstantType)
                                };

                                cnst.Value = saveTask.newNum;
                                saveTasks.Add(saveTask);
                            }
                            else if (num > delNum)
                            {
                                var saveTask = new SaveTagTask
                                {
                                    cnstTask = cnst,
                                    saveNum = cnst.Value,
                                    newNum = new ConstantValue(--num, cnst.TemplProperty.ConstantType.ConstantType)
                                };

                                cnst.Value = saveTask.newNum;
                                saveTasks.Add(saveTask);
                            }
                        }

                        // Остальные
                        foreach (Constant cnst in logicChain.Constants.FindAll(a => !a.Tag.Equals(bindingTag) && a.Tag.UnitType.Num == TemplTagType.TASK_TAG && a.TemplProperty.Num == TemplTagType.CONSTANT_TASK_NUM))
                        {
                            // Other task tags only close the gap: numbers above the deleted one
                            // drop by one, and equal or lower numbers stay unchanged.
                            byte num = Convert.ToByte(cnst.Value);
                            if (num > delNum)
                            {
                                var saveTask = new SaveTagTask
                                {
                                    cnstTask = cnst,
                                    saveNum = cnst.Value,
                                    newNum = new ConstantValue(--num, cnst.TemplProperty.ConstantType.ConstantType)
                                };

                                cnst.Value = saveTask.newNum;
                                saveTasks.Add(saveTask);
                            }
                        }
                    }
                }

                // Удаление кортежей
                del_characters = logicChain.Characters.FindAll(a => a.Tag.Equals(bindingTag));
                // Matching rows are copied into the del_ lists before RemoveAll so that Cancel has
                // them. The association list catches edges in both directions.
                del_constants = logicChain.Constants.FindAll(a => a.Tag.Equals(bindingTag));
                del_parameters = logicChain.Parameters.FindAll(a => a.Tag.Equals(bindingTag));
                del_associations = logicChain.Associations.FindAll(a => a.Source.Equals(bindingTag) || a.Destination.Equals(bindingTag));

                logicChain.Associations.RemoveAll(a => a.Source.Equals(bindingTag) || a.Destination.Equals(bindingTag));
                logicChain.Characters.RemoveAll(a => a.Tag.Equals(bindingTag));
                logicChain.Constants.RemoveAll(a => a.Tag.Equals(bindingTag));
                logicChain.Parameters.RemoveAll(a => a.Tag.Equals(bindingTag));
                logicChain.Tags.Remove(bindingTag);
                // Orders are shifted only after the tag has left the list.
                saveOrders.ForEach(a => a.tag.Order = a.newOrder);
            }

            handler?.Invoke(editor, new CommandShapeEventArgs(bindingShape, true));
        }

        protected override void Cancel()
        {
            if (bindingTag != null)
            {
                // Нумерация меток
                saveOrders.ForEach(a => a.tag.Order = a.saveOrder);
                // The neighbours' orders are already back to their saved values here. The tag is
                // appended, so its place in the list may differ from before, but Execute never
                // changed its Order field.
                logicChain.Tags.Add(bindingTag);
                if (del_characters != null)
                {
                    logicChain.Characters.AddRange(del_characters);
                    // Setting the list to null after restoring keeps a repeated Cancel from adding
                    // the same rows twice.
                    del_characters = null;
                }
                if (del_constants != null)
                {
                    logicChain.Constants.AddRange(del_constants);
                    del_constants = null;
                }
                if (del_parameters != null)
                {
                    logicChain.Parameters.AddRange(del_parameters);
                    del_parameters = null;
                }
                if (del_associations != null)
                {
                    logicChain.Associations.AddRange(del_associations);
                    del_associations = null;
                }

                // Нумерация задач
                if (saveTasks.Count > 0)
                {
                    // Writing the saved values back undoes both the resets to 0 and the
                    // decrements, and clearing the list lets the next Execute start fresh.
                    saveTasks.ForEach(a => a.cnstTask.Value = a.saveNum);
                    saveTasks.Clear();
                }
            }

            handler?.Invoke(editor, new CommandShapeEventArgs(bindingShape, false));
        }
    }
}
