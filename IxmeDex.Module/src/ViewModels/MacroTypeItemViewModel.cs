/*
 * Row view model for one macro template type in the journal list, exposing its user number, label
 * and name. The setters never change the type directly: valid edits are passed to Module for
 * renaming, and UpdateView raises notifications so the row re-reads both texts from the type.
 */
using Microsoft.Win32;

using System;

using IxmeDex.DbAccess;
using IxmeDex.Models;

namespace IxmeDex.ViewModels
{
    public class MacroTypeItemViewModel : ViewModel
    {
        private readonly Module module;
        private readonly TemplMacroTagType macroTagType;

        public byte MacroTypeUserNum => macroTagType.UserType;
        public TemplMacroTagType MacroType => macroTagType;

        public string MacroTypeLabel
        {
            get { return macroTagType.Label; }
            set
            {
                // Input is trimmed; an empty or unchanged result is rejected, and PropertyChanged
                // is raised so the bound editor shows the stored label again. Example: "  Pump "
                // becomes "Pump" and does nothing if the label already is "Pump".
                string newLabel = value.Trim();
                if (string.IsNullOrEmpty(newLabel) || macroTagType.Label.Equals(newLabel))
                {
                    OnPropertyChanged(nameof(MacroTypeLabel));
                    return;
                }

                // A rename raises no notification here; the row refreshes when UpdateView is
                // called.
                module.RenameMacroTemplateLabel(macroTagType, newLabel);
            }
        }

        public string MacroTypeName
        {
            get { return macroTagType.Name; }
            set
            {
                // Same trimming and rejection rules as the label setter, applied to the name.
                string newName = value.Trim();
                if (string.IsNullOrEmpty(newName) || macroTagType.Name.Equals(newName))
                {
                    OnPropertyChanged(nameof(MacroTypeName));
                    return;
                }

                module.RenameMacroTemplateName(macroTagType, newName);
            }
        }

        public void UpdateView()
        {
            OnPropertyChanged(nameof(MacroTypeLabel));
            OnPropertyChanged(nameof(MacroTypeName));
        }

        public MacroTypeItemViewModel(TemplMacroTagType macroTagType, Module module)
        {
            this.macroTagType = macroTagType ?? throw new ArgumentNullException(nameof(macroTagType)); ;
            this.module = module ?? throw new ArgumentNullException(nameof(module));

        }
    }
}
