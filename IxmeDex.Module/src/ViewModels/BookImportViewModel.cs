/*
 * Backs a book import dialog: the view binds BookItems and SelectedBookItem, and the OK command,
 * created once through the injected ICommandCreator, only raises OnCloseWindow.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IxmeDex.Translator;

using Drawio.Stencils;
using Microsoft.Win32;
using IxmeDex;

namespace IxmeDex.ViewModels
{
    public class BookImportViewModel : ViewModel
    {
        private readonly ICommandCreator commander;

        /// <summary>
        /// Listeners event OnCloseWindow
        /// </summary>
        public event EventHandler OnCloseWindow;

        /// <summary>
        /// Nothing in this class adds to the collection.
        /// </summary>
        public ObservableCollection<Book> BookItems { get; } = new ObservableCollection<Book>();

        public BookImportViewModel(ICommandCreator commander)
        {
            this.commander = commander ?? throw new ArgumentNullException(nameof(commander));
        }

        private ICommand okCommand;
        public ICommand OkCommand
        {
            get
            {
                return okCommand ?? (okCommand =
                    commander.MakeCommand((p) =>
                    {
                        // Raised without a null check, so a listener must be attached to
                        // OnCloseWindow before OK runs. The command itself does nothing with
                        // SelectedBookItem.
                        OnCloseWindow(this, new EventArgs());
                    }));
            }
        }

        public Book SelectedBookItem { get; set; }

    } // class BookImportViewModel
}
