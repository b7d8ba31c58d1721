/*
 * Commands that add or remove a macro template in the open database and editor document, and that
 * change a macro's label or name. CreateMacroTemplCommand builds every piece of a new macro in its
 * constructor: the type, its constants, inputs, outputs and defaults, a logic chain, a one-page
 * document and a child module. Its Execute and Cancel then only insert or take out these prepared
 * objects and raise a handler. DeleteMacroTemplCommand looks up the same group of objects for an
 * existing macro when it is built and performs the mirror operations. The label and name commands
 * keep the old value from construction time and switch between it and the new one.
 */
using Drawio;
using IxmeDex.Culture;
using IxmeDex.DOM;
using IxmeDex.DbAccess;
using System;
using System.Linq;
using System.ComponentModel;

namespace IxmeDex.Models
{
    /// <summary>
    /// Objects are made once, so repeated Execute and Cancel cycles add and remove the very same
    /// instances rather than fresh ones.
    /// </summary>
    public class CreateMacroTemplCommand : Command
    {
        protected readonly DatabaseService databaseService;
        private readonly string cmdTittle;
        private readonly TemplMacroTagType macro_type;
        private readonly ListDefaults macro_defs;
        private readonly Module macro_module;
        private readonly LogicChain macro_chain;
        private readonly Document macro_document;
        protected readonly EventHandler<MacroDocumentEventArgs> handler_add;
        protected readonly EventHandler<MacroDocumentEventArgs> handler_del;

        public CreateMacroTemplCommand(Module mainModule, DatabaseService databaseService, string cmdTittle
            , EventHandler<MacroDocumentEventArgs> handlerAddMacroDocum
            , EventHandler<MacroDocumentEventArgs> handlerDelMacroDocum) : base(mainModule.Editor)
        {
            if (mainModule == null) throw new ArgumentNullException(nameof(mainModule));
            this.databaseService = databaseService ?? throw new ArgumentNullException(nameof(databaseService));
            this.cmdTittle = cmdTittle;
            handler_add = handlerAddMacroDocum;
            handler_del = handlerDelMacroDocum;

            // The type is built first because the constants, inputs and outputs calls below all
            // take it as an argument.
            macro_type = databaseService.BuildMacroTemplate();

            ///  Построить и добавить вместе с макро дефолты для нового макро
            macro_defs = new ListDefaults();
            var constants = databaseService.BuildMacroTemplateConstants(macro_type);
            // Each constant is cast to CustomTemplProperty; a constant of any other type would
            // throw InvalidCastException here.
            databaseService.BuildMacroTemplateDefaults(macro_defs,
                            constants.Select(cnst => (CustomTemplProperty)cnst).ToList());

            var inputs = databaseService.BuildMacroTemplateInputs(macro_type);
            var outputs = databaseService.BuildMacroTemplateOutputs(macro_type);

            // The constants, inputs and outputs are attached to the type after the defaults have
            // been built. Cancel later removes the type from the database but does not empty these
            // lists.
            macro_type.TemplConstants.AddRange(constants);
            macro_type.TemplInputs.AddRange(inputs);
            macro_type.TemplOutputs.AddRange(outputs);

            macro_chain = DatabaseService.CreateLogicChain();
    
            // The macro document takes the main document's FullName together with the new type and
            // chain.
            macro_document = mainModule.Editor.Document.NewMacroDocument(mainModule.Editor.Document.FullName, macro_type, macro_chain);
            // The page copies the size of the main document's first page, so that document must
            // have at least one page. Its name is Strings.PageDefaultName formatted with the
            // number 1.
            var page = new Drawio.Page(macro_document, mainModule.Editor.Document.Pages[0].Width, mainModule.Editor.Document.Pages[0].Height, 
                                       string.Format(Strings.PageDefaultName, 1));
            macro_document.Pages.Add(page);

            // The module shares the main module's Storage. MainModule is set so that Execute can
            // reach the main editor through macro_module.MainModule.
            macro_module = new Module(mainModule.Storage, macro_document, null) { MainModule = mainModule };
        }

        public override string Title => cmdTittle;

        protected override void Execute()
        {
            ///  Добавить новый макро в текущую базу
            databaseService.Data.Template.TemplTagTypes.Add(macro_type);

            ///  Добавить новые дефолты для нового макро в текущую базу
            databaseService.Data.Template.Defaults.AddRange(macro_defs);

            ///  Добавить в список цепочек новую цепочку для макро
            databaseService.Data.MacroGroups.Add(macro_chain);

            ///  Добавить документ нового макро
            ///  К Module не подготовлен View поэтому не проинициализирован событиями - обработчиками
            macro_module.MainModule.Editor.Document.CreateMacroTemplDocuments();
            // CreateMacroTemplDocuments runs on every Execute just before the add. Cancel has no
            // matching call and only removes the document.
            macro_module.MainModule.Editor.Document.MacroTemplDocuments.Add(macro_document);

            //////////////////  Уведомить и обновитиь View
            handler_add?.Invoke(editor, new MacroDocumentEventArgs(macro_type, macro_module));
        }

        /// <summary>
        /// Cancel takes out each object that Execute inserted. Defaults are matched by Contains
        /// against macro_defs, so only the instances built in the constructor are removed. The same
        /// type and module are then passed to handler_del.
        /// </summary>
        protected override void Cancel()
        {
            ///  Удалить из текущей базы добавленные дефолты для нового макро
            databaseService.Data.Template.Defaults.RemoveAll(a => macro_defs.Contains(a));

            ///  Удалить макро в текущей базе
            databaseService.Data.Template.TemplTagTypes.Remove(macro_type);

            //  Удалить цепочку для макро
            databaseService.Data.MacroGroups.Remove(macro_chain);

            //  Удалить документ нового макро
            macro_module.MainModule.Editor.Document.MacroTemplDocuments.Remove(macro_document);

            //////////////////  Уведомить и обновитиь View
            handler_del?.Invoke(editor, new MacroDocumentEventArgs(macro_type, macro_module));
        }
    }

    /// <summary>
    /// Every lookup runs in the constructor. Execute and Cancel therefore work on the macro's state
    /// as it was when the command was created, not when it runs.
    /// </summary>
    public class DeleteMacroTemplCommand : Command
    {
        protected readonly DatabaseService databaseService;
        private readonly string cmdTittle;
        private readonly TemplMacroTagType macro_type;

        /// <summary>
        /// Holds the defaults removed from the database so that Cancel can put them back.
        /// </summary>
        private readonly System.Collections.Generic.List<DefaultItem> macro_defs;
        private readonly Module macro_module;
        private readonly LogicChain macro_chain;
        private readonly Document macro_document;

        /// <summary>
        /// Kept so that Execute and Cancel can reach the main editor document directly.
        /// </summary>
        private readonly Module mainModule;

        protected readonly EventHandler<MacroDocumentEventArgs> handler_add;
        protected readonly EventHandler<MacroDocumentEventArgs> handler_del;

        public DeleteMacroTemplCommand(Module mainModule, TemplMacroTagType templMacroTagType, 
                                        DatabaseService databaseService, string cmdTittle
                                        , EventHandler<MacroDocumentEventArgs> handlerAddMacroDocum
                                        , EventHandler<MacroDocumentEventArgs> handlerDelMacroDocum
                                        ) : base(mainModule.Editor)
        {
            this.mainModule = mainModule ?? throw new ArgumentNullException(nameof(databaseService));
            this.databaseService = databaseService ?? throw new ArgumentNullException(nameof(databaseService));
            macro_type = templMacroTagType ?? throw new ArgumentNullException(nameof(templMacroTagType));
            this.cmdTittle = cmdTittle;
            handler_add = handlerAddMacroDocum;
            handler_del = handlerDelMacroDocum;

            ///  Выбрать дефолты которые принадлежат выбранному для удаления макро
            macro_defs = databaseService.Data.Template.Defaults.FindAll(a => macro_type.TemplConstants.Contains(a.OwnerTempl));

            ///  выбрать цепочку выбранного макро
            macro_chain = databaseService.Data.MacroGroups.Find(a => a.MacroTagType.Equals(templMacroTagType));

            ///  выбрать документ выбранного макро
            macro_document = mainModule.Document.MacroTemplDocuments.Find(a => a.Chain.Equals(macro_chain));

            // The lookups depend on one another. The chain is matched by MacroTagType, the
            // document by the found chain, and the child module by the found document, so their
            // order cannot change.
            macro_module = mainModule.ChildModules.Find(a => a.Document.Equals(macro_document));
        }

        public override string Title => cmdTittle;

        /// <summary>
        /// Defaults are removed by membership in the snapshot. For example, if Defaults holds d1,
        /// d2 and d3 and the snapshot holds only d2, just d2 is removed.
        /// </summary>
        protected override void Execute()
        {
            ///  Удалить из редактирумой базы (а также других ?) дефолты для выбранного макро
            databaseService.Data.Template.Defaults.RemoveAll(a => macro_defs.Contains(a));

            ///  Удалить выбранный макро
            databaseService.Data.Template.TemplTagTypes.Remove(macro_type);

            //  Удалить цепочку для макро
            databaseService.Data.MacroGroups.Remove(macro_chain);

            //  Удалить документ макро
            mainModule.Editor.Document.MacroTemplDocuments.Remove(macro_document);

            //////////////////  Уведомить и обновитиь View
            handler_del?.Invoke(editor, new MacroDocumentEventArgs(macro_type, macro_module));
        }


        /// <summary>
        /// Cancel adds back each removed object and raises handler_add with the same type and
        /// module. Items are appended rather than inserted at their former places.
        /// </summary>
        protected override void Cancel()
        {
            ///  Добавить в редактическую базу выбранный для удаления макро
            databaseService.Data.Template.TemplTagTypes.Add(macro_type);

            /// Добавить в текущую базу дефолты и ссылки на макро из константных переменных
            databaseService.Data.Template.Defaults.AddRange(macro_defs);

            //  Добавить цепочки
            databaseService.Data.MacroGroups.Add(macro_chain);

            //////////////////  Добавить документ макро
            mainModule.Editor.Document.MacroTemplDocuments.Add(macro_document);

            //////////////////  Уведомить и обновитиь View
            handler_add?.Invoke(editor, new MacroDocumentEventArgs(macro_type, macro_module));
        }
    }

    /// <summary>
    /// Changes a macro type's Label and can restore it.
    /// </summary>
    public class ChangeLabelMacroTemplCommand : Command
    {
        private readonly Module mainModule;
        private readonly string cmdTittle;
        private readonly TemplMacroTagType macroTagType;
        private readonly string saveLabel;
        private readonly string newLabel;

        protected readonly EventHandler<MacroTypeLabelEventArgs> handler;

        public ChangeLabelMacroTemplCommand(Module mainModule, TemplMacroTagType macroTagType, string newLabel, 
                                           string cmdTittle, EventHandler<MacroTypeLabelEventArgs> handler) : base(mainModule.Editor)
        {
            this.macroTagType = macroTagType ?? throw new ArgumentNullException(nameof(macroTagType));
            this.mainModule = mainModule;
            this.newLabel = newLabel;
            this.cmdTittle = cmdTittle;
            this.handler = handler;
            // The old label is read at construction, so Cancel restores the value the label had
            // when the command was created.
            saveLabel = macroTagType.Label;
        }

        public override string Title => cmdTittle;

        protected override void Execute()
        {
            macroTagType.Label = newLabel;
            // The sender is mainModule. The flag is true here and false in Cancel, which lets a
            // listener tell the two directions apart.
            handler?.Invoke(mainModule, new MacroTypeLabelEventArgs(macroTagType, true));
        }


        protected override void Cancel()
        {
            // Cancel writes back saveLabel no matter what the label was changed to in between.
            macroTagType.Label = saveLabel;
            handler?.Invoke(mainModule, new MacroTypeLabelEventArgs(macroTagType, false));
        }

    }
    /// <summary>
    /// Works like ChangeLabelMacroTemplCommand but on the Name property, with its own event-args
    /// type.
    /// </summary>
    public class ChangeNameMacroTemplCommand : Command
    {
        private readonly Module mainModule;
        private readonly string cmdTittle;
        private readonly TemplMacroTagType macroTagType;
        private readonly string saveName;
        private readonly string newName;

        protected readonly EventHandler<MacroTypeNameEventArgs> handler;

        public ChangeNameMacroTemplCommand(Module mainModule, TemplMacroTagType macroTagType, string newName,
                                        string cmdTittle, EventHandler<MacroTypeNameEventArgs> handler) : base(mainModule.Editor)
        {
            this.macroTagType = macroTagType ?? throw new ArgumentNullException(nameof(macroTagType));
            this.mainModule = mainModule;
            this.newName = newName;
            this.cmdTittle = cmdTittle;
            this.handler = handler;
            // The old name is captured at construction for Cancel to restore.
            saveName = macroTagType.Name;
        }

        public override string Title => cmdTittle;

        protected override void Execute()
        {
            macroTagType.Name = newName;
            // The flag is true on Execute and false on Cancel. Both calls use mainModule as the
            // sender.
            handler?.Invoke(mainModule, new MacroTypeNameEventArgs(macroTagType, true));
        }


        protected override void Cancel()
        {
            macroTagType.Name = saveName;
            handler?.Invoke(mainModule, new MacroTypeNameEventArgs(macroTagType, false));
        }
    }
    /// <summary>
    /// An empty base type; the two subclasses below differ only in the text they return from
    /// ToString.
    /// </summary>
    public class TypeCommunication { }
    public class TypeCommunicationSimulator : TypeCommunication
    {
        /// <summary>
        /// Returns the localized text from Strings, so a list of these objects shows readable
        /// names.
        /// </summary>
        public override string ToString() => Strings.SimulatorText;
    }
    public class TypeCommunicationDevice : TypeCommunication
    {
        public override string ToString() => Strings.DeviceText;
    }
    /// <summary>
    /// A mutable pair of a Translator.ProcessValue and a flag, with public fields and no
    /// constructor logic.
    /// </summary>
    public class ForcedValue {
        public Translator.ProcessValue DeviceValue;
        public bool SetForcedFlag;
    }
}
