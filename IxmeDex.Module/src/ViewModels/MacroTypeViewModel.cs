/*
 * Drives the macro template journal: a list of row view models, one per macro tag type from the
 * editor, plus a selection kept in step with the editor. Selecting a unit, or a single shape whose
 * tag has type MACRO_TAG, selects the matching row. The create, open, delete and info commands are
 * built once through the injected ICommandCreator and forward to Module; all except create need a
 * selected row, and delete also needs the type to be unused.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using IxmeDex.DbAccess;

using Drawio.Stencils;
using Microsoft.Win32;
using IxmeDex;
using System.Windows.Input;

namespace IxmeDex.ViewModels
{
    public class MacroTypeViewModel : ViewModel
    {
        private readonly ICommandCreator commander;
        private readonly Models.Editor editor;
        private readonly Module module;

        public ObservableCollection<MacroTypeItemViewModel> MacroTypes { get; } = new ObservableCollection<MacroTypeItemViewModel>();

        public MacroTypeViewModel(Module module, Models.Editor editor, ICommandCreator commander)
        {
            this.module = module ?? throw new ArgumentNullException(nameof(module));
            this.editor = editor ?? throw new ArgumentNullException(nameof(editor));
            this.commander = commander ?? throw new ArgumentNullException(nameof(commander));
            editor.OnSelectedUnit += DoSelectedUnit;
            editor.OnSelected += DoSelectedShape;
            // The list is filled immediately, so the editor must already supply its macro tag
            // types at construction.
            UpdateMacroTypesList();
        }

        private ICommand createMacroTemplateCommand;
        public ICommand CreateMacroTemplateCommand
        {
            get
            {
                return createMacroTemplateCommand ?? (createMacroTemplateCommand =
                    commander.MakeCommand((p) =>
                    {
                        module.CreateMacroTemplate();
                    }));
            }
        }

        private ICommand openMacroTemplateCommand;
        public ICommand OpenMacroTemplateCommand
        {
            get
            {
                return openMacroTemplateCommand ?? (openMacroTemplateCommand =
                    commander.MakeCommand((p) =>
                    {
                        module.OpenModMacroTemplate();
                    },
                    (s) =>
                    {               // можно выполнить если выбран тип макрошаблона
                        return SelectedMacroType != null;
                    }));
            }
        }

        private ICommand deleteMacroTemplateCommand;
        public ICommand DeleteMacroTemplateCommand
        {
            get
            {
                // Module.DeleteMacroTemplate is called with no arguments; the can-execute check is
                // the only link to SelectedMacroType here.
                return deleteMacroTemplateCommand ?? (deleteMacroTemplateCommand =
                    commander.MakeCommand((p) =>
                    {
                        module.DeleteMacroTemplate();
                    },
                    (s) =>
                    {               // можно выполнить если выбран тип макрошаблона и не используется
                        return SelectedMacroType != null && !module.IsMacroTypeUsed(SelectedMacroType.MacroType);
                    }));
            }
        }

        private ICommand infoMacroTemplateCommand;
        public ICommand InfoMacroTemplateCommand
        {
            get
            {
                return infoMacroTemplateCommand ?? (infoMacroTemplateCommand =
                    commander.MakeCommand((p) =>
                    {
                        module.InfoMacroTemplate();
                    },
                    (s) =>
                    {               // можно выполнить если выбран тип макрошаблона
                        return SelectedMacroType != null;
                    }));
            }
        }

        /// <summary>
        /// Discards and recreates all rows, so SelectedMacroType is not re-pointed to the new row
        /// of the same type. Rows are added in the order set by TemplMacroTagUserComparer.
        /// </summary>
        public void UpdateMacroTypesList()
        {
            MacroTypes.Clear();
            var tempUserTypes = editor.GetMacroTagTypes();
            tempUserTypes.Sort(new TemplMacroTagUserComparer());
            foreach (TemplMacroTagType tagType in tempUserTypes)
            {
                MacroTypes.Add(new MacroTypeItemViewModel(tagType, module));
            }
        }

        private MacroTypeItemViewModel selectedMacroType;
        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged.
        /// </summary>
        public MacroTypeItemViewModel SelectedMacroType
        {
            get { return selectedMacroType; }
            set
            {
                selectedMacroType = value;
                OnPropertyChanged(nameof(SelectedMacroType));
            }
        }

        public void ShowMacroType(TemplMacroTagType macroTagType)
        {
            // Rows are matched by user type number, not by object reference; if none matches, the
            // current selection stays as it is.
            MacroTypeItemViewModel macroType = MacroTypes.FirstOrDefault(a => a.MacroTypeUserNum == macroTagType.UserType);
            if (macroType != null)
                SelectedMacroType = macroType;
        }

        public void UpdateMacroType(TemplMacroTagType macroTagType)
        {
            // Same lookup; the matching row re-reads its label and name.
            MacroTypeItemViewModel macroType = MacroTypes.FirstOrDefault(a => a.MacroTypeUserNum == macroTagType.UserType);
            if (macroType != null)
                macroType.UpdateView();
        }

        private void DoSelectedUnit(object sender, Models.SelectedUnitEventArgs e)
        {
            // Если выбранный юнит - тип макрошаблона, открываем в журнале
            if (e.SelectedTag != null && e.SelectedTag.UnitType.Num == TemplTagType.MACRO_TAG)
            {
                ShowMacroType(e.SelectedTag.UnitType as TemplMacroTagType);
            }
        }

        private void DoSelectedShape(object sender, EventArgs e)
        {
            // Если выбранная фигура несет тэг макрошаблона, выбираем тип макрошаблона в журнале
            if (editor.Selected.Count() == 1 && editor.Selected.First() != null)
            {
                object data = editor.Selected.First().Data;
                // Only GenericTag data is considered; any other shape data, or a selection of
                // several shapes, leaves the journal selection unchanged.
                if (data is GenericTag && (data as GenericTag).UnitType.Num == TemplTagType.MACRO_TAG)
                {
                    ShowMacroType((data as GenericTag).UnitType as TemplMacroTagType);
                }
            }
        }

    }
}
