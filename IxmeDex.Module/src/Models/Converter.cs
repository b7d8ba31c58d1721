/*
 * Copies the logic chain, pages and library stencils of one project into another project whose
 * template may differ. Unit types, properties and connection points are matched by label, and
 * anything without a match is dropped with a log entry. Macro-template types are mapped first by
 * ImportMacroType, which converts nested templates before their owner and records each result in a
 * shared map. ConvertChain, ConvertDocument and RePack then resolve unit types through
 * ConvertType, so the units of a macro type that was never imported cannot be transferred.
 * ExportDocument runs the whole sequence and ends with SaveDocument, while ImportLibrary and
 * ImportBook can also be called on their own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Drawio;
using Drawio.Shapes;
using Drawio.Stencils;
using IxmeDex.Core;
using IxmeDex.Culture;
using IxmeDex.DbAccess;
using IxmeDex.DOM;
using IxmeDex.Files;

namespace IxmeDex.Models
{
    /// <summary>
    /// Переносит содержимое документа-источника в документ-приёмник, шаблон которого может быть
    /// другой версии: юниты, свойства и связи сопоставляются по меткам шаблона. Служит для
    /// конвертации проекта под другую версию устройства и для импорта библиотеки или книги
    /// трафаретов из другого проекта (вместе с нужными трафаретам макрошаблонами).
    /// </summary>
    public class Converter
    {
        /// <summary>
        /// Source project; it is read from, but its pages and macro documents may be restored or
        /// have clone state cleared while converting.
        /// </summary>
        private readonly Document src;
        /// <summary>
        /// Receiving project; its template decides which types and properties survive, and it
        /// receives all converted chains, pages, macro documents and books.
        /// </summary>
        private readonly Document dst;
        /// <summary>
        /// Used to ask whether an existing macro template should be replaced, and to choose and
        /// confirm the output file.
        /// </summary>
        private readonly IDialogService dialogService;
        private readonly ILogService logService;
        /// <summary>
        /// Built over the receiver's data; it creates macro-template types and generates IDs for
        /// properties that only the receiver's template has.
        /// </summary>
        private readonly DatabaseService dstService;

        /// <summary>
        /// Типы макрошаблонов источника и сопоставленные им типы приёмника; null - тип не перенесён.
        /// </summary>
        private readonly Dictionary<TemplMacroTagType, TemplTagType> macroTypes = new Dictionary<TemplMacroTagType, TemplTagType>();

        /// <summary>
        /// Признак переноса в приёмник хотя бы одного макрошаблона.
        /// </summary>
        private bool macroTypesChanged;

        /// <summary>
        /// Событие удаления документа макрошаблона приёмника, содержимое которого заменено импортом.
        /// </summary>
        public event EventHandler<MacroDocumentEventArgs> OnMacroDocumentDel;

        /// <summary>
        /// Every argument is required. The map of macro types and the changed flag live as long as
        /// the instance, so later imports reuse earlier mappings.
        /// </summary>
        public Converter(Document src, Document dst, IDialogService dialogService, ILogService logService)
        {
            this.src = src ?? throw new ArgumentNullException(nameof(src));
            this.dst = dst ?? throw new ArgumentNullException(nameof(dst));
            this.dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            this.logService = logService ?? throw new ArgumentNullException(nameof(logService));
            // Bound to dst.Data once, so later changes to the receiver's template are seen through
            // the same data object.
            dstService = new DatabaseService(dst.Data);
        }

        /// <summary>
        /// Переносит весь проект (макрошаблоны, схему, библиотеку) в приёмник и сохраняет его
        /// в выбранный пользователем файл.
        /// </summary>
        /// <returns>Путь сохранённого файла или null, если проект не сохранён</returns>
        public string ExportDocument()
        {
            logService.Info(this, Strings.StartProjectConvertation);
            // The lock password moves unchanged, just as each macro document copies its own
            // password in ImportMacroType.
            dst.LockPassword = src.LockPassword;
            // Macro templates go first, so the units of their types can be transferred.
            foreach (TemplMacroTagType macroType in src.Data.Template.TemplTagTypes.OfType<TemplMacroTagType>().ToList())
            {
                // Each call records its result in macroTypes, so the later ConvertDocument and
                // ImportLibrary calls find these types already mapped and do not ask the user
                // again.
                ImportMacroType(macroType);
            }
            // Converts the main chain and pages; units whose macro type could not be mapped above
            // are logged and left out.
            ConvertDocument(src, dst);
            ImportLibrary();
            logService.Info(this, Strings.EndProjectConvertation);

            // Returns null if the user cancels the file choice or saving fails. The receiver still
            // holds the converted content in memory either way.
            return SaveDocument();
        }

        /// <summary>
        /// Книги библиотеки источника.
        /// </summary>
        public List<Book> GetBooksLibrary()
        {
            // Returns the source's own list rather than a copy, so callers can pick single books
            // for ImportBook.
            return src.Library.books;
        }

        /// <summary>
        /// Переносит все книги библиотеки источника.
        /// </summary>
        public void ImportLibrary()
        {
            logService.Info(this, Strings.StartLibraryConvertation);
            foreach (Book book in src.Library.books)
            {
                // Books are imported one by one; a skipped stencil in one book does not stop the
                // others.
                ImportBook(book);
            }
            logService.Info(this, Strings.EndLibraryConvertation);
        }

        /// <summary>
        /// Переносит трафареты книги в книгу приёмника с тем же названием (если её нет, она создаётся).
        /// Трафарет, данные которого нельзя перенести целиком, пропускается.
        /// </summary>
        /// <returns>Признак изменения приёмника</returns>
        public bool ImportBook(Book book)
        {
            logService.Info(this, $"{book.Title}: {Strings.StartBookConvertation}");
            bool changed = false;
            // Matches by exact title. A same-titled book that is not a MacroBook counts as absent,
            // and a new book with that title is added.
            MacroBook dstBook = dst.Library.books.Find(a => a.Title == book.Title) as MacroBook;
            if (dstBook == null)
            {
                // The new book's document shares the receiver's grid step, data and chain, so its
                // stencils refer to the receiver's template.
                dstBook = new MacroBook(new Document(dst.GridStep, dst.Data, dst.Chain) { Name = book.Title });
                dst.Library.books.Add(dstBook);
                changed = true;
            }

            foreach (Stencil stencil in book.stencils)
            {
                // The macro templates whose units the stencil holds must exist in the receiver.
                foreach (Shape shape in stencil.Page.Shapes)
                {
                    if (shape.Data is PackedTag packedTag && packedTag.UnitType is TemplMacroTagType macroType)
                    {
                        // Runs before repacking, because RePackTag resolves macro unit types only
                        // through the map that ImportMacroType fills.
                        ImportMacroType(macroType);
                    }
                }

                // The stencil's selection becomes a fragment whose deepList is walked below; each
                // shape's data is replaced in place with its repacked form.
                PageFragment frag = new PageFragment(stencil.Selected, true, true);
                // Shared by every shape of this stencil, so a tag referenced by several connection
                // points or associations is repacked once and they all point to the same new
                // object.
                Dictionary<object, object> packs = new Dictionary<object, object>();
                bool complete = true;
                foreach (Shape shape in frag.deepList)
                {
                    object data = shape.Data;
                    shape.Data = RePack(data, packs);
                    // A shape that had no data stays acceptable. A shape whose data repacks to
                    // null makes the whole stencil incomplete. For example, a tag whose type label
                    // is absent in the receiver gives null, and the stencil is skipped below.
                    complete &= data == null || shape.Data != null;
                }
                if (!complete)
                {
                    logService.Error(this, $"{stencil.Title}: {Strings.StencilNoTransferError}");
                    continue;
                }
                // Only complete stencils are added. Dropped properties inside a repacked tag do
                // not count as incomplete; they only produce warnings.
                dstBook.AddStencil(new MacroStencil(dstBook, stencil.Title, frag));
                changed = true;
            }
            // Called on the source book's drawing after all of its stencils are processed,
            // including skipped ones.
            book.drawing.ClearFromClone();
            logService.Info(this, $"{book.Title}: {Strings.EndBookConvertation}");
            // macroTypesChanged is shared by the whole converter. Once any macro template has been
            // imported, later books also report a change even if they added nothing themselves.
            return changed || macroTypesChanged;
        }

        /// <summary>
        /// Сопоставляет типу макрошаблона источника тип приёмника, перенося при необходимости
        /// сам макрошаблон (вложенные - раньше него). Если в приёмнике тип с такой меткой уже есть,
        /// по согласию пользователя содержимое его макрошаблона заменяется, иначе он остаётся как есть.
        /// </summary>
        private TemplTagType ImportMacroType(TemplMacroTagType srcType)
        {
            // A cached null is returned as well, so a type that failed once is not retried, logged
            // again or asked about again.
            if (macroTypes.TryGetValue(srcType, out TemplTagType known))
            {
                return known;
            }
            // Marked before the nested types are handled. A macro template that contains itself,
            // directly or through others, therefore finds null on re-entry instead of recursing
            // without end.
            macroTypes[srcType] = null;

            LogicChain srcChain = src.Data.MacroGroups.Find(a => a.MacroTagType == srcType);
            // The source's macro-document list may be null; then srcDoc is null and the type fails
            // below.
            Document srcDoc = src.MacroTemplDocuments?.Find(a => a.Chain == srcChain);
            if (srcChain == null || srcDoc == null)
            {
                logService.Error(this, string.Format(Strings.InvalidUntypeError, srcType.Label));
                return null;
            }
            foreach (GenericTag tag in srcChain.Tags)
            {
                // Nested macro types are mapped before this template's chain is converted, because
                // ConvertType needs them in the map to keep those units.
                if (tag.UnitType is TemplMacroTagType nested)
                {
                    ImportMacroType(nested);
                }
            }

            logService.Info(this, $"{srcType.Label}: {Strings.StartMacroTemplateConvertation}");
            TemplMacroTagType dstType;
            // Matches any receiver type with the same label, macro or not.
            TemplTagType exists = dst.Data.Template.TemplTagTypes.Find(a => a.Label == srcType.Label);
            if (exists == null)
            {
                // The new type is added to the receiver template inside CreateMacroType; null
                // means it failed there and the error is already logged.
                dstType = CreateMacroType(srcType);
                if (dstType == null)
                {
                    return null;
                }
            }
            else if (exists is TemplMacroTagType existsMacro && dialogService.ShowMessage(
                $"{string.Format(Strings.LabelTypeExists, srcType.Label)}{Environment.NewLine}{Strings.MacroTemplateImportReplaceExists}?",
                ShowBoxButton.YesNo, ShowBoxImage.Question) == ShowMessageResult.Yes)
            {
                // The type itself is kept, so the units of it stay valid; only its template is replaced.
                dstType = existsMacro;
                LogicChain oldChain = dst.Data.MacroGroups.Find(a => a.MacroTagType == existsMacro);
                // The old chain and its macro documents are removed so that the new chain built
                // below is the only one for this type.
                dst.Data.MacroGroups.Remove(oldChain);
                dst.MacroTemplDocuments?.RemoveAll(a => a.Chain == oldChain);
                // Listeners get the kept type with a null second argument, telling them the old
                // document of this type is gone.
                OnMacroDocumentDel?.Invoke(this, new MacroDocumentEventArgs(existsMacro, null));
            }
            else
            {
                logService.Warning(this, string.Format(Strings.LabelTypeExists, srcType.Label));
                // Covers a user who declines the replacement and a same-label type that is not a
                // macro type. In the latter case the cast gives null, so units of this source type
                // are then dropped.
                macroTypes[srcType] = exists as TemplMacroTagType;
                return macroTypes[srcType];
            }
            // Recorded before the chain is converted, so ConvertType inside ConvertDocument
            // already sees the final mapping.
            macroTypes[srcType] = dstType;

            // Each transferred or replaced macro template gets a fresh chain in the receiver, tied
            // to a new macro document for dstType.
            LogicChain chain = DatabaseService.CreateLogicChain();
            dst.Data.MacroGroups.Add(chain);
            Document doc = dst.NewMacroDocument(dst.FullName, dstType, chain);
            doc.LockPassword = srcDoc.LockPassword;
            dst.CreateMacroTemplDocuments();
            dst.MacroTemplDocuments.Add(doc);
            // Set for both new and replaced templates; ImportBook reports it as a change of the
            // receiver.
            macroTypesChanged = true;
            // A template that was never opened has not been restored after loading yet.
            if (srcDoc.Pages.Exists(a => a.Drawing == null))
            {
                // Restored in place on the source document, so later imports of the same source
                // work on its restored pages.
                srcDoc.RestoreOnLoad();
            }
            ConvertDocument(srcDoc, doc);
            logService.Info(this, $"{srcType.Label}: {Strings.EndMacroTemplateConvertation}");
            return dstType;
        }

        /// <summary>
        /// Создаёт в шаблоне приёмника тип макрошаблона с меткой, именем и, если он свободен,
        /// пользовательским номером типа источника (так же, как команда создания макрошаблона).
        /// </summary>
        private TemplMacroTagType CreateMacroType(TemplMacroTagType srcType)
        {
            try
            {
                // BuildMacroTemplate picks the type's numbers. Only the user type number is then
                // overridden, and only when it is free.
                TemplMacroTagType type = dstService.BuildMacroTemplate();
                // Example: if a receiver macro type already uses the source's number, the built
                // type keeps the number it was given, so two types never share one.
                if (!dst.Data.Template.TemplTagTypes.OfType<TemplMacroTagType>().Any(a => a.UserType == srcType.UserType))
                {
                    type.UserType = srcType.UserType;
                }
                type.Label = srcType.Label;
                type.GlobalName = srcType.GlobalName;

                ListDefaults defaults = new ListDefaults();
                List<TemplConstant> constants = dstService.BuildMacroTemplateConstants(type);
                // Defaults are collected for the constants first and added to the template only at
                // the end, together with the type.
                dstService.BuildMacroTemplateDefaults(defaults, constants.Select(cnst => (CustomTemplProperty)cnst).ToList());
                type.TemplConstants.AddRange(constants);
                type.TemplInputs.AddRange(dstService.BuildMacroTemplateInputs(type));
                type.TemplOutputs.AddRange(dstService.BuildMacroTemplateOutputs(type));

                // The type and its defaults are added only after every part has been built. An
                // exception before this point leaves them out of TemplTagTypes and Defaults.
                dst.Data.Template.TemplTagTypes.Add(type);
                dst.Data.Template.Defaults.AddRange(defaults);
                return type;
            }
            catch (Exception ex)
            {
                // Any failure is logged under the type's label and turned into null, which
                // ImportMacroType keeps in the map as not transferred.
                logService.Error(this, $"{srcType.Label}: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Переносит цепочку и страницы документа; фигуры копируются целиком, их данные
        /// заменяются перенесёнными (непереносимые - снимаются, фигура остаётся рисунком).
        /// </summary>
        private void ConvertDocument(Document from, Document to)
        {
            // Both maps are keyed by source objects and filled by ConvertChain, then used to swap
            // the data of the pasted shapes.
            Dictionary<GenericTag, GenericTag> tags = new Dictionary<GenericTag, GenericTag>();
            Dictionary<Association, Association> associations = new Dictionary<Association, Association>();
            ConvertChain(from.Chain, to.Chain, tags, associations);

            foreach (Page page in from.Pages)
            {
                // Pages are created first with the same size, color and name, so source page i and
                // receiver page i match by index in the loop below.
                to.Pages.Add(new Page(to, page.Width, page.Height, page.Color, page.Name));
            }
            DrawingEditor pager = new DrawingEditor(to, 1);
            for (int i = 0; i < from.Pages.Count; i++)
            {
                // Top-level shapes, as Editor.FullCopy takes them; hubs and inversions are copied
                // with their connectors.
                List<Shape> shapes = from.Pages[i].Shapes.FindAll(a => a.Parent == null && a.Group == null &&
                    !(a is HubShape) && !(a is InvShape));
                if (shapes.Count > 0)
                {
                    // Switching the editor's active page sends each paste onto the receiver page
                    // with the same index.
                    pager.ActivePage = to.Pages[i];
                    // Pages with no top-level shapes are not pasted and stay empty.
                    pager.Paste(new PageFragment(shapes, false, false));
                }
            }
            // Jumps can lead to other pages, so they are bound once every page is copied.
            from.BindJumpsAfterCopyDocument();
            from.ClearFromClone();
            // Clone state is cleared on both documents only after the jumps are bound, since
            // binding works across pages.
            to.ClearFromClone();

            Dictionary<ConnectionPoint, ConnectionPoint> points = new Dictionary<ConnectionPoint, ConnectionPoint>();
            // The pasted shapes still carry source objects as data, which serve as keys into the
            // maps. Data of any other type stays as it was.
            foreach (Page page in to.Pages)
            {
                foreach (Shape shape in page.Shapes)
                {
                    switch (shape.Data)
                    {
                        case GenericTag tag:
                            // A tag that ConvertChain skipped gives null, and the shape stays as a
                            // plain drawing.
                            shape.Data = tags.TryGetValue(tag, out GenericTag newTag) ? newTag : null;
                            break;
                        case Association association:
                            shape.Data = associations.TryGetValue(association, out Association newAssociation) ? newAssociation : null;
                            break;
                        case ConnectionPoint point:
                            // Goes through the shared points map, so every shape showing one
                            // source point gets the same new point object.
                            shape.Data = ConvertPoint(point, tags, points);
                            break;
                        case JmpAssociation jmp:
                            ConnectionPoint jmpPoint = ConvertPoint(jmp.ConnectionPoint, tags, points);
                            // A jump keeps its shape only when its point can be converted; the new
                            // jump holds just that point.
                            shape.Data = jmpPoint == null ? null : new JmpAssociation() { ConnectionPoint = jmpPoint };
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Переносит тэги, свойства и связи цепочки с прежними идентификаторами.
        /// </summary>
        private void ConvertChain(LogicChain from, LogicChain to, Dictionary<GenericTag, GenericTag> tags, Dictionary<Association, Association> associations)
        {
            foreach (GenericTag tag in from.Tags)
            {
                // A unit whose type cannot be matched is left out, and every constant,
                // characteristic and parameter of it is skipped silently below, because those look
                // its tag up in the map.
                TemplTagType type = ConvertType(tag.UnitType);
                if (type == null)
                {
                    logService.Error(this, $"{string.Format(Strings.InvalidUntypeError, tag.UnitType.Label)} " +
                        $"{string.Format(Strings.TagNotTransferError, tag.UnitType.Label, tag.ID)}");
                    continue;
                }
                // The ID and order are kept, so shapes and associations map one to one.
                GenericTag newTag = new GenericTag() { ID = tag.ID, UnitType = type, Order = tag.Order };
                tags.Add(tag, newTag);
                to.Tags.Add(newTag);
            }

            foreach (Constant constant in from.Constants)
            {
                if (!tags.TryGetValue(constant.Tag, out GenericTag tag))
                    continue;
                // Properties are matched by label in the receiver type. Example: a source constant
                // labelled Gain is kept only if the receiver type has a constant labelled Gain.
                TemplConstant templ = tag.UnitType.TemplConstants.Find(a => a.Label == constant.TemplProperty.Label);
                if (templ == null)
                {
                    Warning(Strings.InvalidConstantError, tag, constant.TemplProperty.Label);
                    continue;
                }
                try
                {
                    // The value is converted to the receiver constant's type; if the conversion
                    // throws, only this constant is dropped, with a warning.
                    to.Constants.Add(new Constant() { ID = constant.ID, Tag = tag, TemplProperty = templ,
                        Value = new ConstantValue(constant.Value, templ.ConstantType.ConstantType) });
                }
                catch (Exception)
                {
                    Warning(Strings.ConstantCastError, tag, templ.Label);
                }
            }

            foreach (Character character in from.Characters)
            {
                if (!tags.TryGetValue(character.Tag, out GenericTag tag))
                    continue;
                TemplCharacter templ = tag.UnitType.TemplCharacters.Find(a => a.Label == character.TemplProperty.Label);
                if (templ == null)
                {
                    Warning(Strings.InvalidCharacteristicError, tag, character.TemplProperty.Label);
                    continue;
                }
                // Characteristic values are copied as they are, with no type conversion.
                to.Characters.Add(new Character() { ID = character.ID, Tag = tag, TemplProperty = templ, Value = character.Value });
            }

            foreach (Parameter parameter in from.Parameters)
            {
                if (!tags.TryGetValue(parameter.Tag, out GenericTag tag))
                    continue;
                TemplParam templ = tag.UnitType.TemplParams.Find(a => a.Label == parameter.TemplProperty.Label);
                if (templ == null)
                {
                    Warning(Strings.InvalidParameterError, tag, parameter.TemplProperty.Label);
                    continue;
                }
                try
                {
                    // The value is converted with ParameterType; a failed conversion drops only
                    // this parameter.
                    to.Parameters.Add(new Parameter() { ID = parameter.ID, Tag = tag, TemplProperty = templ,
                        Value = new DataValue(parameter.Value, ParameterType(templ, parameter.Value.DataType)) });
                }
                catch (Exception)
                {
                    Warning(Strings.ParameterCastError, tag, templ.Label);
                }
            }

            foreach (Association association in from.Associations)
            {
                string reason = null;
                tags.TryGetValue(association.Source, out GenericTag source);
                tags.TryGetValue(association.Destination, out GenericTag destination);
                // Both ends are resolved first; the checks below then report the first missing
                // piece in the order source, destination, output, input.
                TemplOutput output = source?.UnitType.TemplOutputs.Find(a => a.Label == association.SrcOut.Label);
                TemplInput input = destination?.UnitType.TemplInputs.Find(a => a.Label == association.DstIn.Label);
                if (source == null)
                    reason = Strings.InvalidSourceTagError;
                else if (destination == null)
                    reason = Strings.InvalidTargetTagError;
                else if (output == null)
                    reason = Strings.InvalidOutputError;
                else if (input == null)
                    reason = Strings.InvalidInputError;
                if (reason != null)
                {
                    // Logged as an error with the association's ID; dropped associations are not
                    // in the map, so their shapes lose their data in ConvertDocument.
                    logService.Error(this, $"{association.ID}: {reason} {Strings.AssociationNoTransferError}");
                    continue;
                }
                Association newAssociation = new Association()
                {
                    ID = association.ID,
                    Source = source,
                    Destination = destination,
                    SrcOut = output,
                    DstIn = input,
                    PrepFlags = association.PrepFlags,
                    QualityMask = association.QualityMask
                };
                associations.Add(association, newAssociation);
                to.Associations.Add(newAssociation);
            }

            // The identifiers are kept, so the counters go on from the same values.
            to.LastTagID = from.LastTagID;
            // These counters are copied before AddNewProperties, which creates new properties with
            // IDs from dstService on the same chain.
            to.LastAssociationID = from.LastAssociationID;
            to.LastConstantID = from.LastConstantID;
            to.LastCharacterID = from.LastCharacterID;
            to.LastParameterID = from.LastParameterID;

            foreach (KeyValuePair<GenericTag, GenericTag> pair in tags)
            {
                // Each pair passes the source type, so only properties missing from it by label
                // are created for the new tag.
                AddNewProperties(to, pair.Key.UnitType, pair.Value);
            }
        }

        /// <summary>
        /// Свойства, которых нет в типе источника (новые в шаблоне приёмника), получают начальные
        /// значения так же, как у вновь созданного юнита (DatabaseCmdCreator.SetDefaultsForTag):
        /// константы и характеристики - при наличии умолчания, параметры - все.
        /// </summary>
        private void AddNewProperties(LogicChain chain, TemplTagType srcType, GenericTag tag)
        {
            // In a macro chain, properties that dstService marks read-only for macro templates are
            // not created.
            bool macro = chain.MacroTagType != null;
            foreach (DefaultItem item in dst.Data.Template.Defaults)
            {
                // Only defaults whose owner is a property of this tag's receiver type and is new
                // against the source type pass. Example: source type constants A and B, receiver
                // constants A, B and C with a default for C, so only C is added.
                if (!(item.OwnerTempl is CustomTemplProperty templ) || templ.UnitType != tag.UnitType || !IsNew(srcType, templ) ||
                    (macro && dstService.CheckReadOnlyPropertyOnMacroTemplate(templ)))
                    continue;
                // Constants and characteristics are created only when a default entry exists for
                // them.
                if (templ is TemplConstant constant)
                    chain.Constants.Add(new Constant() { ID = dstService.GenerateConstantID(chain), Tag = tag, TemplProperty = constant,
                        Value = new ConstantValue(item.Value, constant.ConstantType.ConstantType) });
                else if (templ is TemplCharacter character)
                    chain.Characters.Add(new Character() { ID = dstService.GenerateCharacterID(chain), Tag = tag, TemplProperty = character, Value = item.Value });
            }
            // Parameters are all checked, even without a default, and fall back to the value "0".
            foreach (TemplParam param in tag.UnitType.TemplParams)
            {
                if (!IsNew(srcType, param) || (macro && dstService.CheckReadOnlyPropertyOnMacroTemplate(param)))
                    continue;
                DefaultItem item = dst.Data.Template.Defaults.Find(a => a.OwnerTempl.Equals(param));
                // CheckDataValue turns the text into a value for this parameter; a null result
                // means no parameter is added.
                DataValue value = dstService.CheckDataValue(item != null ? item.Value : "0", chain, tag, param, null);
                if (value != null)
                    chain.Parameters.Add(new Parameter() { ID = dstService.GenerateParameterID(chain), Tag = tag, TemplProperty = param, Value = value });
            }
        }

        private static bool IsNew(TemplTagType srcType, CustomTemplProperty templ)
        {
            // The kind of templ picks which source list to search; anything that is neither a
            // constant nor a characteristic is looked up among the parameters.
            IEnumerable<CustomTemplProperty> known = templ is TemplConstant ? srcType.TemplConstants :
                templ is TemplCharacter ? (IEnumerable<CustomTemplProperty>)srcType.TemplCharacters : srcType.TemplParams;
            // Matching is by label only, within the same kind of property.
            return !known.Any(a => a.Label == templ.Label);
        }

        /// <summary>
        /// Тип юнита приёмника: для макрошаблона - сопоставленный при его переносе, для прочих -
        /// тип с той же меткой.
        /// </summary>
        private TemplTagType ConvertType(TemplTagType type)
        {
            if (type is TemplMacroTagType macroType)
            {
                // Macro types are never matched by label here. A type that ImportMacroType did not
                // map, or mapped to null, gives null, and its units are dropped.
                return macroTypes.TryGetValue(macroType, out TemplTagType known) ? known : null;
            }
            // Takes the first receiver type with the same label, or null if none has it.
            return dst.Data.Template.TemplTagTypes.Find(a => a.Label == type.Label);
        }

        /// <summary>
        /// Тип значения параметра: вариантный параметр сохраняет тип значения, прочие берут тип шаблона.
        /// </summary>
        private static ValueTypes ParameterType(TemplParam templ, ValueTypes valueType)
        {
            // Example: under a Variant template a value of any type keeps that type; under any
            // other template the value is converted to the template's own type.
            return templ.ParamType.ValueType == ValueTypes.Variant ? valueType : templ.ParamType.ValueType;
        }

        /// <summary>
        /// Only outputs and inputs are searched by label; any other kind gives null, so such a
        /// point cannot be transferred.
        /// </summary>
        private static CustomTemplProperty FindPoint(TemplTagType type, EntityKinds kind, string label)
        {
            if (kind == EntityKinds.Output)
                return type.TemplOutputs.Find(a => a.Label == label);
            if (kind == EntityKinds.Input)
                return type.TemplInputs.Find(a => a.Label == label);
            return null;
        }

        private static ConnectionPoint ConvertPoint(ConnectionPoint point, Dictionary<GenericTag, GenericTag> tags, Dictionary<ConnectionPoint, ConnectionPoint> points)
        {
            // Points of untransferred tags give null without being stored in the map.
            if (!tags.TryGetValue(point.Tag, out GenericTag tag))
            {
                return null;
            }
            if (!points.TryGetValue(point, out ConnectionPoint result))
            {
                CustomTemplProperty templ = FindPoint(tag.UnitType, point.TemplProperty.Kind, point.TemplProperty.Label);
                // A null result is stored too, so a point that cannot be matched is looked up only
                // once.
                result = templ == null ? null : new ConnectionPoint(tag, templ);
                points.Add(point, result);
            }
            return result;
        }

        /// <summary>
        /// Перепаковывает данные фигуры трафарета под шаблон приёмника; null - перенос невозможен.
        /// Прочие данные переносятся как есть, так же как при вставке.
        /// </summary>
        private object RePack(object data, Dictionary<object, object> packs)
        {
            if (data == null)
            {
                return null;
            }
            // A cached null is returned as well, so a tag that failed is logged only once per
            // stencil.
            if (packs.TryGetValue(data, out object done))
            {
                return done;
            }

            object result = data;
            switch (data)
            {
                case PackedTag tag:
                    result = RePackTag(tag);
                    break;
                case PackedConnectionPoint point:
                    // The owning tag is repacked through the same cache, so the point and its tag
                    // stay linked to one object.
                    PackedTag owner = RePack(point.Tag, packs) as PackedTag;
                    CustomTemplProperty templ = owner == null ? null : FindPoint(owner.UnitType, point.EntityKind, point.Label);
                    result = templ == null ? null : new PackedConnectionPoint(owner, templ);
                    break;
                case PackedAssociation association:
                    PackedTag source = RePack(association.Source, packs) as PackedTag;
                    PackedTag destination = RePack(association.Destination, packs) as PackedTag;
                    TemplOutput output = source?.UnitType.TemplOutputs.Find(a => a.Label == association.SrcOutLabel);
                    TemplInput input = destination?.UnitType.TemplInputs.Find(a => a.Label == association.DstInLabel);
                    // If either end or its output or input is missing, the association gives null
                    // and its stencil is skipped.
                    result = (output == null || input == null) ? null :
                        new PackedAssociation(null, source, output, destination, input, association.PrepFlags, association.QualityMask);
                    break;
                case PackedJmpAssociation jmp:
                    PackedConnectionPoint jmpPoint = RePack(jmp.ConnectionPoint, packs) as PackedConnectionPoint;
                    result = jmpPoint == null ? null : new PackedJmpAssociation(jmpPoint);
                    break;
            }
            // Other data types fall through with result equal to data and are cached as
            // themselves.
            packs[data] = result;
            return result;
        }

        private PackedTag RePackTag(PackedTag tag)
        {
            TemplTagType type = ConvertType(tag.UnitType);
            if (type == null)
            {
                logService.Error(this, string.Format(Strings.InvalidUntypeError, tag.UnitType.Label));
                return null;
            }
            // The ID and unit order come from the wrapped tag, while the packed order is copied
            // separately from the packed tag.
            GenericTag newTag = new GenericTag() { ID = tag.Tag.ID, UnitType = type, Order = tag.Tag.Order };
            PackedTag result = new PackedTag()
            {
                Tag = newTag,
                UnitType = type,
                Label = type.Label,
                Order = tag.Order,
                Constants = new List<PackedConstant>(),
                Parameters = new List<PackedParameter>(),
                Characters = new List<PackedCharacter>()
            };

            foreach (PackedConstant constant in tag.Constants)
            {
                TemplConstant templ = type.TemplConstants.Find(a => a.Label == constant.Label);
                if (templ == null)
                {
                    Warning(Strings.InvalidConstantError, newTag, constant.Label);
                    continue;
                }
                try
                {
                    // The stored text is first parsed in its recorded type and then converted to
                    // the receiver constant's type. A throw in either step drops the constant with
                    // a warning but keeps the tag.
                    ConstantValue value = new ConstantValue(new ConstantValue(constant.StringValue, constant.ValueType), templ.ConstantType.ConstantType);
                    result.Constants.Add(new PackedConstant() { TemplProperty = templ, Label = templ.Label, ValueType = value.ConstType, StringValue = Convert.ToString(value) });
                }
                catch (Exception)
                {
                    Warning(Strings.ConstantCastError, newTag, templ.Label);
                }
            }

            foreach (PackedCharacter character in tag.Characters)
            {
                TemplCharacter templ = type.TemplCharacters.Find(a => a.Label == character.Label);
                if (templ == null)
                {
                    Warning(Strings.InvalidCharacteristicError, newTag, character.Label);
                    continue;
                }
                // Characteristic text is copied unchanged, with no conversion.
                result.Characters.Add(new PackedCharacter() { TemplProperty = templ, Label = templ.Label, StringValue = character.StringValue });
            }

            foreach (PackedParameter parameter in tag.Parameters)
            {
                TemplParam templ = type.TemplParams.Find(a => a.Label == parameter.Label);
                if (templ == null)
                {
                    Warning(Strings.InvalidParameterError, newTag, parameter.Label);
                    continue;
                }
                try
                {
                    // Same two-step conversion as for constants, with the target type chosen by
                    // ParameterType.
                    DataValue value = new DataValue(new DataValue(parameter.StringValue, parameter.ValueType), ParameterType(templ, parameter.ValueType));
                    result.Parameters.Add(new PackedParameter() { TemplProperty = templ, Label = templ.Label, ValueType = value.DataType, StringValue = Convert.ToString(value) });
                }
                catch (Exception)
                {
                    Warning(Strings.ParameterCastError, newTag, templ.Label);
                }
            }
            // The packed tag is returned even if some of its properties were dropped; only an
            // unknown unit type makes it null.
            return result;
        }

        private void Warning(string text, GenericTag tag, string label)
        {
            // Example: for type label Gain, unit 12 and property K the entry reads "Gain 12, K: "
            // followed by the text.
            logService.Warning(this, $"{tag.UnitType.Label} {tag.ID}, {label}: {text}");
        }

        /// <summary>
        /// Сохраняет приёмник как новый проект в файл, выбранный пользователем.
        /// </summary>
        private string SaveDocument()
        {
            // The dialog starts in the source file's folder and receives directory by reference;
            // the suggested name is the source name without its extension.
            string directory = Path.GetDirectoryName(src.FullName);
            string fileName = dialogService.SaveFile(ref directory, Path.GetFileNameWithoutExtension(src.FullName),
                string.Format(Strings.AppFilesTemplate, TypeStoragePresentation.DIADEM_FILE_TEMPLATE), (string s) =>
                {
                    // JsonStorage.CreateNew refuses an existing file, so one the user agrees to
                    // replace is deleted here.
                    if (File.Exists(s))
                    {
                        if (ShowMessageResult.Yes != dialogService.ShowMessage(string.Format(Strings.FileExistsQuestion, s),
                            ShowBoxButton.YesNo, ShowBoxImage.Question))
                        {
                            // Returning false rejects the chosen name, and the existing file is
                            // left alone.
                            return false;
                        }
                        try
                        {
                            File.Delete(s);
                        }
                        catch (Exception exception)
                        {
                            // A file that cannot be deleted is reported to the user, and the name
                            // is rejected.
                            dialogService.ShowMessage(exception.Message, ShowBoxButton.OK, ShowBoxImage.Error);
                            return false;
                        }
                    }
                    return true;
                }, Strings.ConvertedProjectSave);
            // An empty or null name means the user cancelled, so nothing is written.
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }

            try
            {
                // The storage format is chosen from the file name. The version is updated right
                // before writing, inside the storage's using block.
                using (JsonStorage storage = JsonStorage.CreateNew(fileName, null, TypeStoragePresentation.GetStoragePresentation(fileName)))
                {
                    dst.UpdateVersion();
                    storage.SaveAs(dst, fileName);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, and null is returned as if nothing was saved.
                logService.Error(this, ex.Message);
                return null;
            }
            return fileName;
        }
    }
}
