namespace IxmeDex.Models
{
    using System.Collections.Generic;
    using System.Linq;

    using Core;

    using Culture;

    using DbAccess;

    using DOM;

    using Drawio;
    using Drawio.Shapes;

    /// <summary>
    /// Данные о фигуре диаграммы, операция с которой возможности.
    /// </summary>
    public class ShapeOperation
    {
        /// <summary>Фигура диаграммы, операция с которой возможность</summary>
        public Shape shape;

        /// <summary>Признак разрешения на выполнение операции</summary>
        public bool allow;
    }

    /// <summary>
    /// Стратегия фильтрации фигур для команды "Удалить".
    /// </summary>
    public class ShapeDeleteStrategy
    {
        /// <summary>
        /// Фильтрация фигур с целью определении возможности удаления.
        /// </summary>
        /// <param name="editor">Редактор диаграммы</param>
        /// <param name="logicChain">Логическая выписка из БД</param>
        /// <param name="source">Фигуры для которых необходимо выявить возможность удаления</param>
        /// <param name="prepFlag">Признак первичной фильтрации</param>
        /// <param name="log">Журнал диагностики</param>
        /// <returns>Список фигур диаграммы с признаком разрешения на выполнение операции</returns>
        public List<ShapeOperation> Choice(Editor editor, LogicChain logicChain, List<Shape> source, bool prepFlag, ILogService log)
        {

            // Every shape starts out denied, and the passes below grant permission. An empty
            // source returns an empty list before any database check or dialog.
            List<ShapeOperation> result = source.Select(item => new ShapeOperation {shape = item, allow = false}).ToList();

            if (result.Count == 0)
            {
                return result;
            }

            // Shapes without data are allowed at once, and so are shapes that are none of
            // association, tag, jump association, jump source or jack. The excluded kinds are
            // settled by the later passes.
            result.FindAll(a => (a.shape.Data == null) || (!(a.shape.Data is Association) && !(a.shape.Data is GenericTag) && !(a.shape.Data is JmpAssociation) && !(a.shape is JumpSrcShape) && !(a.shape is JackShape))).ForEach(c => c.allow = true);

            // FindAll returns a separate list, so adding to result inside this loop does not
            // disturb the iteration.
            foreach (ShapeOperation item in result.FindAll((a => a.shape is ConnShape)))
            {
                // An association connector is denied when the database refuses to delete its
                // association. Every other connector is allowed.
                if ((item.shape.Data is Association) && !editor.DBService.CanDeleteAssociation(logicChain, item.shape.Data as Association, log))
                {
                    item.allow = false;
                }
                else
                {
                    // A jump-association connector also pulls in the parent of its destination
                    // jack, marked allowed. It is added only if that parent is not already
                    // present.
                    if ((item.shape.Data is JmpAssociation) && (result.Find(a => a.shape.Equals((item.shape as ConnShape).dstJack.Parent)) == null))
                    {
                        result.Add(new ShapeOperation {shape = (item.shape as ConnShape).dstJack.Parent, allow = true});
                    }

                    item.allow = true;
                }
            }

            // This list is built after the connector pass, so it includes associations that were
            // denied there. It is handed to the tag check as the set of associations in the
            // selection.
            List<Association> panelView = result.Where(item => item.shape.Data is Association).Select(item => (Association) item.shape.Data).ToList();

            List<ShapeOperation> panelTag = result.FindAll(a => a.shape.Data is GenericTag);

            ShowMessageResult isMessageWarningOperationReturned = ShowMessageResult.None;

            // A tag is allowed before it is checked. With prepFlag set, both the database check
            // and the dialog are skipped.
            foreach (ShapeOperation item in panelTag)
            {
                item.allow = true;
                // After the first answer, the warning is never shown again. A single Yes therefore
                // covers every remaining tag that fails the check.
                if (prepFlag || editor.DBService.CanDeleteTag(logicChain, (GenericTag) item.shape.Data, panelView, log) || (isMessageWarningOperationReturned != ShowMessageResult.None))
                {
                    continue;
                }

                isMessageWarningOperationReturned = editor.DialogService.ShowMessage(Strings.MessageWarningOperation, ShowBoxButton.YesNo, ShowBoxImage.Warning);

                // Answering No stops the loop, and the empty result below cancels the whole
                // deletion.
                if (isMessageWarningOperationReturned == ShowMessageResult.No)
                {
                    break;
                }
            }

            // An empty list tells the caller that nothing may be deleted.
            if (!prepFlag && (isMessageWarningOperationReturned == ShowMessageResult.No))
            {
                result.Clear();
                return result;
            }

            // Every jump source on the active page is scanned, not only the selected ones. A
            // source that still has destination jumps is denied, and so is its tag.
            foreach (Shape shape_src_jmp in editor.ActivePage.Shapes.FindAll((a => a is JumpSrcShape)))
            {
                ShapeOperation item_def = panelTag.Find(a => (shape_src_jmp.Data as ConnectionPoint).Tag.Equals(a.shape.Data));
                ShapeOperation item_res = result.Find(a => a.shape.Equals(shape_src_jmp));

                if (((shape_src_jmp as JumpSrcShape).DestJumps != null) && (shape_src_jmp as JumpSrcShape).DestJumps.Any())
                {
                    if (item_def != null)
                    {
                        item_def.allow = false;
                    }

                    if (item_res != null)
                    {
                        item_res.allow = false;
                    }
                }
                else if ((item_def != null) && item_def.allow)
                {
                    if (item_res != null)
                    {
                        item_res.allow = true;
                    }
                    else
                    {
                        result.Add(new ShapeOperation {shape = shape_src_jmp, allow = true});
                    }
                }
                else if (item_res != null)
                {
                    item_res.allow = true;
                }
            }

            // A connector touching an allowed shape at either end is added as allowed, so deleting
            // that shape leaves no loose connectors.
            foreach (Shape item in editor.ActivePage.Shapes.FindAll((a => a is ConnShape)))
            {
                ShapeOperation item_st = result.Find(a => a.shape.Equals((item as ConnShape).srcJack.Parent));
                ShapeOperation item_fi = result.Find(a => a.shape.Equals((item as ConnShape).dstJack.Parent));
                ShapeOperation item_cp = result.Find(a => a.shape.Equals(item));

                if (((item_st != null) && item_st.allow) || ((item_fi != null) && item_fi.allow))
                {
                    if (item_cp == null)
                    {
                        result.Add(new ShapeOperation {shape = item, allow = true});
                    }
                }

                // A jump-association connector survives only if its destination shape is allowed.
                // Otherwise it is denied here, even if it was added just above.
                if ((item_cp == null) || !(item_cp.shape.Data is JmpAssociation) || ((item_fi != null) && item_fi.allow))
                {
                    continue;
                }

                item_cp.allow = false;
            }

            return result;
        }
    }

    /// <summary>
    /// Стратегия фильтрации фигур для команды "Копировать".
    /// </summary>
    public class ShapeCopyStrategy
    {
        /// <summary>
        /// Фильтрация фигур с целью определении возможности копирования.
        /// </summary>
        /// <param name="editor">Редактор диаграммы</param>
        /// <param name="logicChain">Логическая выписка из БД</param>
        /// <param name="source">Фигуры для которых необходимо выявить возможность копирования</param>
        /// <param name="prepFlag">Признак первичной фильтрации</param>
        /// <param name="log">Журнал диагностики</param>
        /// <returns>Список фигур диаграммы с признаком разрешения на выполнение операции</returns>
        public List<ShapeOperation> Choice(Editor editor, LogicChain logicChain, List<Shape> source, bool prepFlag, ILogService log)
        {
            List<ShapeOperation> result = source.Select(item => new ShapeOperation {shape = item, allow = false}).ToList();
            // Associations, jump associations and both kinds of jump shape start out denied. Jump
            // items are never re-allowed in this method.
            result.FindAll(a => (a.shape.Data == null) || (!(a.shape.Data is Association) && !(a.shape.Data is JmpAssociation) && !(a.shape is JumpDstShape) && !(a.shape is JumpSrcShape))).ForEach(c => c.allow = true);
            foreach (ShapeOperation item in result.FindAll(a => a.shape.Data is Association))
            {
                // Endpoints are matched by data equality, not by shape. An association is copied
                // only when both its source and its destination are in the selection and allowed.
                ShapeOperation st = result.Find(a => (a.shape.Data != null) && a.shape.Data.Equals((item.shape.Data as Association).Source));
                ShapeOperation fi = result.Find(a => (a.shape.Data != null) && a.shape.Data.Equals((item.shape.Data as Association).Destination));
                if ((st == null) || !st.allow || (fi == null) || !fi.allow)
                {
                    item.allow = false;
                }
                else
                {
                    item.allow = true;
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Стратегия фильтрации фигур для команды "Полная копия".
    /// </summary>
    public class ShapeFullCopyStrategy
    {
        /// <summary>
        /// Фильтрация фигур с целью определении возможности полного копирования.
        /// </summary>
        /// <param name="editor">Редактор диаграммы</param>
        /// <param name="logicChain">Логическая выписка из БД</param>
        /// <param name="source">Фигуры для которых необходимо выявить возможность полного копирования</param>
        /// <param name="prepFlag">Признак первичной фильтрации</param>
        /// <param name="log">Журнал диагностики</param>
        /// <returns>Список фигур диаграммы с признаком разрешения на выполнение операции</returns>
        public List<ShapeOperation> Choice(Editor editor, LogicChain logicChain, List<Shape> source, bool prepFlag, ILogService log)
        {
            // No filtering is done here: every shape in the source is allowed, and an empty source
            // gives an empty list.
            return source.Select(item => new ShapeOperation {shape = item, allow = true}).ToList();
        }
    }
}
