/*
 * Backs the dialog shown when an imported macro template type already exists, with a message built
 * from MacroTypeLabel and three bound choice flags. ContinueCommand is created once through the
 * injected ICommandCreator and only raises OnCloseWindow; the flags are not read in this class.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IxmeDex.Translator;

using Drawio.Stencils;
using Microsoft.Win32;
using IxmeDex;

namespace IxmeDex.ViewModels
{
    public class MacroTemplateActionViewModel : ViewModel
	{
        private readonly ICommandCreator commander;

		/// <summary>
		/// Listeners event OnCloseWindow
		/// </summary>
		public event EventHandler OnCloseWindow;

        public string MacroTypeLabel { get; set; }

        /// <summary>
        /// Computed on each read but never notified, so MacroTypeLabel should be set before the
        /// view binds.
        /// </summary>
        public string MessageText => string.Format(Culture.Strings.MacroTemplateImportExistsText, MacroTypeLabel);

        public bool CheckNotAdd { get; set; }

        public bool CheckReplace { get; set; }

        public bool CheckNew { get; set; }

        public MacroTemplateActionViewModel(ICommandCreator commander)
        {
            this.commander = commander ?? throw new ArgumentNullException(nameof(commander));
        }

        private ICommand continueCommand;
        public ICommand ContinueCommand
        {
            get
            {
                return continueCommand ?? (continueCommand =
                    commander.MakeCommand((p) =>
                    {
                        // No null check: a listener must be attached to OnCloseWindow before
                        // Continue runs.
                        OnCloseWindow(this, new EventArgs());
                    }));
            }
        }

    } // class MacroTemplateActionViewModel
}
