/*
 * Builds command objects for tag, property and association edits on the drawing, and returns them
 * without running them, so the caller decides when to execute them. Every factory method passes
 * editor.DBService as the database service, along with the editor, logic chain, command title,
 * target object and optional handler. SetDefaultsForTag combines several of these factories to
 * turn a tag's template defaults into a list of creation commands. Constant, character and
 * parameter commands in that list get no handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxmeDex.DbAccess;
using Drawio;

namespace IxmeDex.Models
{
    /// <summary>
    /// Утилита, предоставляющая общий доступ к сервисам БД для всех объектов на чертеже.
    /// </summary>
    public static class DatabaseCmdCreator
    {
        /// <summary>
        /// Creates the command that places a new tag for the shape with the given tag type and
        /// order. It returns the concrete CreateTagCommand type so the caller can reach its members
        /// directly.
        /// </summary>
        public static CreateTagCommand CreateTag(Editor editor, LogicChain logicChain, string cmdTittle, Shape shape, TemplTagType tagType, ushort order, EventHandler<CommandTagEventArgs> handler = null)
        {
            return new CreateTagCommand(editor, editor.DBService, logicChain, cmdTittle, shape, tagType, order, handler);
        }

        public static Command DeleteTag(Editor editor, LogicChain logicChain, string cmdTittle, Shape shape, EventHandler<CommandShapeEventArgs> handler)
        {
            return new DeleteTagCommand(editor, editor.DBService, logicChain, cmdTittle, shape, handler);
        }

        public static Command DeleteAssociation(Editor editor, LogicChain logicChain, string cmdTittle, Shape shape, EventHandler<CommandShapeEventArgs> handler)
        {
            return new DeleteAssociationCommand(editor, editor.DBService, logicChain, cmdTittle, shape, handler);
        }

        public static Command CreateConstant(Editor editor, LogicChain logicChain, string cmdTittle, GenericTag tag, TemplConstant templConstant, ConstantValue cnstValue, EventHandler<CommandPropertyEventArgs> handler = null)
        {
            return new CreateConstantCommand(editor, editor.DBService, logicChain, cmdTittle, tag, templConstant, cnstValue, handler);
        }

        /// <summary>
        /// The value is turned into text with Convert.ToString before it reaches the command, so
        /// any object type is accepted here.
        /// </summary>
        public static Command CreateCharacter(Editor editor, LogicChain logicChain, string cmdTittle, GenericTag tag, TemplCharacter templCharacter, Object value, EventHandler<CommandPropertyEventArgs> handler)
        {
            return new CreateCharacterCommand(editor, editor.DBService, logicChain, cmdTittle, tag, templCharacter, Convert.ToString(value), handler);
        }

        public static Command CreateParameter(Editor editor, LogicChain logicChain, string cmdTittle, GenericTag tag, TemplParam templParam, DataValue prmtValue, EventHandler<CommandPropertyEventArgs> handler = null)
        {
            return new CreateParameterCommand(editor, editor.DBService, logicChain, cmdTittle, tag, templParam, prmtValue, handler);
        }

        public static Command UpdateConstant(Editor editor, LogicChain logicChain, string cmdTittle, Constant constant, ConstantValue cnstValue, EventHandler<CommandPropertyEventArgs> handler)
        {
            return new ChangeConstantCommand(editor, editor.DBService, logicChain, cmdTittle, constant, cnstValue, handler);
        }

        /// <summary>
        /// The new value is passed through Convert.ToString in the same way as in CreateCharacter.
        /// </summary>
        public static Command UpdateCharacter(Editor editor, LogicChain logicChain, string cmdTittle, Character character, Object value, EventHandler<CommandPropertyEventArgs> handler)
        {
            return new ChangeCharacterCommand(editor, editor.DBService, logicChain, cmdTittle, character, Convert.ToString(value), handler);
        }

        public static Command UpdateParameter(Editor editor, LogicChain logicChain, string cmdTittle, Parameter parameter, DataValue prmtValue, EventHandler<CommandPropertyEventArgs> handler)
        {
            return new ChangeParameterCommand(editor, editor.DBService, logicChain, cmdTittle, parameter, prmtValue, handler);
        }

        public static Command DeleteConstant(Editor editor, LogicChain logicChain, string cmdTittle, Constant constant, EventHandler<CommandPropertyEventArgs> handler)
        {
            return new DeleteConstantCommand(editor, editor.DBService, logicChain, cmdTittle, constant, handler);
        }

        public static Command DeleteCharacter(Editor editor, LogicChain logicChain, string cmdTittle, Character character, EventHandler<CommandPropertyEventArgs> handler)
        {
            return new DeleteCharacterCommand(editor, editor.DBService, logicChain, cmdTittle, character, handler);
        }

        public static Command DeleteParameter(Editor editor, LogicChain logicChain, string cmdTittle, Parameter parameter, EventHandler<CommandPropertyEventArgs> handler = null)
        {
            return new DeleteParameterCommand(editor, editor.DBService, logicChain, cmdTittle, parameter, handler);
        }

        /// <summary>
        /// Collects creation commands for a new tag's properties in three passes: constants, then
        /// characters, then parameters. The returned list keeps that order, and nothing is executed
        /// here.
        /// </summary>
        public static List<Command> SetDefaultsForTag(Editor editor, LogicChain logicChain, string cmdTittle, GenericTag tag)
        {
            // An empty list is returned if the unit type has no matching defaults and no parameter
            // templates.
            List<Command> Commands = new List<Command>();

            // Constants
            var defaults = (from def in editor.Document.Data.Template.Defaults
                            join templ in tag.UnitType.TemplConstants on (CommonEntity)def.OwnerTempl equals templ
                            where templ.UnitType.Equals(tag.UnitType)
                            select new { def, templ }).Select(a => a.def);

            // Only template defaults whose owner is one of this unit type's constant templates
            // take part, and the join compares them as CommonEntity. A constant template with no
            // default entry gets no command.
            foreach (var item in defaults)
            {
                // This skip applies only when the logic chain has a macro tag type and the DB
                // service reports the template as read-only on the macro template. Outside a macro
                // chain, every defaulted constant gets a command.
                if (logicChain.MacroTagType != null && editor.DBService.CheckReadOnlyPropertyOnMacroTemplate((TemplConstant)item.OwnerTempl))
                {
                    continue;
                }

                // The stored default value is paired with the type from the template's
                // ConstantType, so the constant is built with the type its template declares.
                ConstantValue constantValue = new ConstantValue(item.Value, (item.OwnerTempl as TemplConstant).ConstantType.ConstantType);
                Command Command = CreateConstant(editor, logicChain, cmdTittle, tag, item.OwnerTempl as TemplConstant, constantValue, null);
                // A null result from the factory is not added to the list.
                if (Command != null)
                    Commands.Add(Command);
            }

            // Characters
            var defsForTemplChar = (from def in editor.Document.Data.Template.Defaults
                                    join templ in tag.UnitType.TemplCharacters on (CommonEntity)def.OwnerTempl equals templ
                                    where templ.UnitType.Equals(tag.UnitType)
                                    select new { def, templ }).Select(a => a.def);

            // Characters use the same join and unit-type filter as constants, matched against
            // TemplCharacters.
            foreach (var item in defsForTemplChar)
            {
                if (logicChain.MacroTagType != null && editor.DBService.CheckReadOnlyPropertyOnMacroTemplate((TemplCharacter)item.OwnerTempl))
                {
                    continue;
                }

                // The default value goes through CreateCharacter, so it is turned into text before
                // the command is created.
                Commands.Add(CreateCharacter(editor, logicChain, cmdTittle, tag, item.OwnerTempl as TemplCharacter, item.Value, null));
            }

            // Parameters
            foreach (var item in tag.UnitType.TemplParams)
            {
                // Parameters come from every parameter template of the unit type, not only from
                // those with defaults. They are skipped by the same read-only test used for
                // constants.
                if (logicChain.MacroTagType != null && editor.DBService.CheckReadOnlyPropertyOnMacroTemplate(item))
                {
                    continue;
                }

                // Find returns the first default whose owner equals this template, or null if
                // there is none.
                var foundParameter = editor.Document.Data.Template.Defaults.Find(a => a.OwnerTempl.Equals(item));
                // A parameter with no default starts from the text "0". For example, a template
                // absent from Defaults reaches CheckDataValue as "0", together with the chain, tag
                // and template.
                DataValue dataValue = editor.DBService.CheckDataValue(foundParameter != null ? foundParameter.Value : "0", logicChain, tag, item, null);

                Command Command = CreateParameter(editor, logicChain, cmdTittle, tag, item, dataValue, null);
                if (Command != null)
                {
                    Commands.Add(Command);
                }
            }

            // The caller receives the commands in order: constants, then characters, then
            // parameters.
            return Commands;
        }

        /// <summary>
        /// Links an output template on the source tag to an input template on the destination tag.
        /// </summary>
        public static CreateAssociationCommand CreateAssociation(Editor editor, LogicChain logicChain, string cmdTittle, GenericTag sourceTag, TemplOutput templOutput, GenericTag destinationTag, TemplInput templInput, EventHandler<CommandAssociationEventArgs> handler = null)
        {
            return new CreateAssociationCommand(editor, editor.DBService, logicChain, cmdTittle, sourceTag, templOutput, destinationTag, templInput, handler);
        }

        public static Command ChangeQualityMask(Editor editor, LogicChain logicChain, string cmdTittle, Association association, ushort qualityMask, EventHandler<CommandAssociationEventArgs> handler)
        {
            return new ChangeQualityMaskCommand(editor, editor.DBService, logicChain, cmdTittle, association, qualityMask, handler);
        }

        public static Command ChangePrepFlags(Editor editor, LogicChain logicChain, string cmdTittle, Association association, byte prepFlags, EventHandler<CommandAssociationEventArgs> handler)
        {
            return new ChangePrepFlagsCommand(editor, editor.DBService, logicChain, cmdTittle, association, prepFlags, handler);
        }

        public static Command ChangeTagOrder(Editor editor, LogicChain logicChain, string cmdTittle, GenericTag tag, ushort newOrder, EventHandler<CommandChangeTagOrderEventArgs> handler)
        {
            return new ChangeTagOrderCommand(editor, editor.DBService, logicChain, cmdTittle, tag, newOrder, handler);
        }
    }
}
