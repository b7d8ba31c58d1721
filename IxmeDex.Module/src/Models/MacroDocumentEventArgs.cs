using System;
using IxmeDex.DbAccess;

namespace IxmeDex.Models
{
    /// <summary>
    /// Данные события добавления или удаления документа макрошаблона.
    /// </summary>
    public class MacroDocumentEventArgs : EventArgs
    {
        /// <param name="macroType">Тип макрошаблона</param>
        /// <param name="macroModule">Модуль документа макрошаблона; null, если модуль не открыт</param>
        public MacroDocumentEventArgs(TemplMacroTagType macroType, Module macroModule)
        {
            MacroType = macroType;
            MacroModule = macroModule;
        }

        public TemplMacroTagType MacroType { get; }
        public Module MacroModule { get; }
    }

    /// <summary>
    /// Данные события смены метки типа макрошаблона. Executed равен false при отмене.
    /// </summary>
    public class MacroTypeLabelEventArgs : EventArgs
    {
        public MacroTypeLabelEventArgs(TemplMacroTagType macroType, bool executed)
        {
            MacroType = macroType;
            Executed = executed;
        }

        public TemplMacroTagType MacroType { get; }
        public bool Executed { get; }
    }

    /// <summary>
    /// Данные события смены имени типа макрошаблона. Executed равен false при отмене.
    /// </summary>
    public class MacroTypeNameEventArgs : EventArgs
    {
        public MacroTypeNameEventArgs(TemplMacroTagType macroType, bool executed)
        {
            MacroType = macroType;
            Executed = executed;
        }

        public TemplMacroTagType MacroType { get; }
        public bool Executed { get; }
    }
}
