/*
 * Provides the view models behind a stencil library panel. LibraryViewModel mirrors the editor's
 * library books as BookViewModel items, keeps one of them selected and holds the inline rename
 * state. Add, delete and rename become commands pushed to the editor. The callbacks of those
 * commands change the observable list, with an Executed flag telling the forward path from the
 * reverse one. Import reads an external document and refreshes the list afterwards. The remaining
 * classes are small supports: a delegate-based ICommand, a stencil wrapper with its own title edit
 * state, a name dialog model, and tag and tag-type wrappers for display.
 */
using Drawio;
using Drawio.Stencils;
using IxmeDex.Jumps;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using IxmeDex.Core;
using Drawio.Commands;
using IxmeDex.DOM;
using IxmeDex.Models;
using IxmeDex.Files;
using IxmeDex.Views;
using IxmeDex.DbAccess;

namespace IxmeDex.ViewModels
{
    /// <summary>
    /// Book list changes from add, delete and rename happen only in command callbacks. Any edit in
    /// progress is closed before each of these commands runs.
    /// </summary>
    public class LibraryViewModel: ViewModel
    {
        private readonly Module ownerModule;
        private readonly BookNameDialog bookNameDialog;
        private readonly ICommandCreator commander;
        private readonly LoadImage loadImage;
        private readonly IDialogService dialogService;
        private readonly ILogService logService;

        /// <summary>
        /// Optional and may be null. It is handed to every BookViewModel this class creates and
        /// invoked with this view model after the add and delete callbacks.
        /// </summary>
        private readonly Action<object> execUpdate;

        public LibraryViewModel(Module ownerModule, BookNameDialog bookNameDialog, ICommandCreator commander, LoadImage loadImage, IDialogService dialogService, ILogService logService, Action<object> execUpdate)
        {
            this.ownerModule = ownerModule ?? throw new ArgumentNullException(nameof(ownerModule));
            this.bookNameDialog = bookNameDialog ?? throw new ArgumentNullException(nameof(bookNameDialog));
            this.commander = commander ?? throw new ArgumentNullException(nameof(commander));
            this.loadImage = loadImage ?? throw new ArgumentNullException(nameof(loadImage));
            this.dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            this.logService = logService ?? throw new ArgumentNullException(nameof(logService));
            
            // Unlike the other dependencies it is not null-checked, so callers may omit it; every
            // use here is either ?.Invoke or a hand-off.
            this.execUpdate = execUpdate;

            // Fills Books at once, so the view starts with the first library book selected when
            // the library is not empty.
            UpdateBookList();
        }

        public ObservableCollection<BookViewModel> Books { get; set; } = new ObservableCollection<BookViewModel>();

        /// <summary>
        /// Rebuilds Books from the editor and tries to keep the selection by matching Book with
        /// Equals. Example: items A, B, C with B selected, then a reload returning A, B, D selects
        /// the new B item; had B been removed, A would be selected. On an empty library
        /// SelectedBook keeps its previous value.
        /// </summary>
        public void UpdateBookList()
        {
            // Captured before Clear, because the selected item is thrown away with the rest of the
            // collection.
            var cur_book = SelectedBook?.Book;
            Books.Clear();

            var books_list = ownerModule.Editor.GetLibraryBooks();

            foreach (var book in books_list)
            {
                // Every reload creates new item instances, so only Book equality links old items
                // to new ones.
                Books.Add(new BookViewModel(ownerModule.Editor, book as MacroBook, loadImage, execUpdate));
            }

            if (Books.Count() > 0)
            {
                if (cur_book != null)
                {
                    var previousBook = Books.FirstOrDefault(a => a.Book.Equals(cur_book));
                    if (previousBook != null)
                    {
                        SelectedBook = previousBook;
                    } else
                    {
                        SelectedBook = Books[0];
                    }
                } else
                {
                    SelectedBook = Books[0];
                }
            }
        }

        private BookViewModel selectedBook;

        /// <summary>
        /// Returns true only for a non-empty name that no current item has as its exact title. The
        /// == comparison is ordinal and case-sensitive, and nothing is trimmed here, so "Notes" and
        /// " Notes" count as different.
        /// </summary>
        public bool ValidateBookName(string bookName)
        {
            if (string.IsNullOrEmpty(bookName))
            {
                return false;
            }

            if (FindBookByName(bookName))
            {
                return false;
            }

            return true;
        }

        public BookViewModel SelectedBook
        {
            get { return selectedBook; }
            // Raises the notification on every assignment, even of the same item;
            // SetBookNameEditMode relies on raising it to refresh the displayed title.
            set
            {
                selectedBook = value;
                OnPropertyChanged("SelectedBook");
            }
        }

        /// <summary>
        /// Numbering starts at count + 1 and goes up until the formatted default name is free.
        /// Example: three books whose titles were formatted with 1, 2 and 4 give the first
        /// candidate 4, which is taken, so 5 is returned.
        /// </summary>
        public string GetNewBookName()
        {
            var no = Books.Count()+1;
            string bn = string.Format(Culture.Strings.BookDefaultName, no);

            if (!FindBookByName(bn))
            {
                return bn;
            }

            // Ends because Books is finite and each pass tries a higher number.
            do {
                no++;
                bn = string.Format(Culture.Strings.BookDefaultName, no);
            }
            while (FindBookByName(bn));
            return bn;
        }

        /// <summary>
        /// Linear scan using the same exact, case-sensitive title match as ValidateBookName.
        /// </summary>
        private bool FindBookByName(string s)
        {
            foreach (var book in Books)
            {
                if (book.Title == s)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Callback of the add-book command. When Executed, it wraps the new MacroBook, appends it
        /// and selects it. When not, it removes the matching item and selects the first remaining
        /// book, or null if none is left. In both cases execUpdate is notified.
        /// </summary>
        private void OnAddLibraryBook(object sender, CommandBookEventArgs e)
        {
            if (e.Executed)
            {
                var book = new BookViewModel(ownerModule.Editor, e.CurrentMacroBook, loadImage, execUpdate);
                Books.Add(book);

                SelectedBook = book;
            } else
            {
                // Matched by Book rather than by item instance, so the book is still found after
                // UpdateBookList has replaced the items.
                var bk = Books.FirstOrDefault(a => a.Book.Equals(e.CurrentMacroBook));
                if (bk != null)
                {
                    Books.Remove(bk);
                    if (Books.Count > 0)
                    {
                        SelectedBook = Books.First();
                    } else
                    {
                        SelectedBook = null;
                    }
                }
            }

            execUpdate?.Invoke(this);
        }

        private ICommand newBookCommand;

        /// <summary>
        /// Created on first access and cached. It closes any rename edit, then asks for a name; a
        /// null or empty answer ends without pushing a command. The list changes later, in
        /// OnAddLibraryBook.
        /// </summary>
        public virtual ICommand NewBookCommand => 
            newBookCommand ?? (
                newBookCommand = commander.MakeCommand(obj => 
                {
                    SetBookNameEditMode(false);
                    var bookName = bookNameDialog.Invoke();
                    if (string.IsNullOrEmpty(bookName))
                    {
                        return;
                    }

                    // The formatted caption describes the command, and OnAddLibraryBook receives
                    // both the forward and the reverse outcome.
                    AddBookCommand cmd = LibraryCmdCreator.AddLibraryBook(ownerModule.Editor, 
                        string.Format(Culture.Strings.CmdAddBook, bookName), 
                        bookName, 
                        OnAddLibraryBook);

                    ownerModule.Editor.PushCommand(cmd);
                }, null)
            );

        /// <summary>
        /// Callback of the delete command. When Executed, it removes that item and selects the
        /// first remaining book or null. When reversed, it reinserts the same BookViewModel at the
        /// recorded index and selects it. Example: deleting B from A, B, C records index 1, so the
        /// reverse path puts B back between A and C.
        /// </summary>
        private void OnDelLibraryBook(object sender, CommandDelBookEventArgs e)
        {
            if (e.Executed)
            {
                Books.Remove(e.CurrentBook);

                if (Books.Count > 0)
                {
                    SelectedBook = Books.First();
                } else
                {
                    SelectedBook = null;
                }
            } else
            {
                Books.Insert(e.Index, e.CurrentBook);
                SelectedBook = e.CurrentBook;
            }

            execUpdate?.Invoke(this);
        }

        private ICommand delBookCommand;
        /// <summary>
        /// Enabled only while a book is selected. A book that holds stencils first triggers a
        /// Yes/No warning, and No cancels.
        /// </summary>
        public virtual ICommand DelBookCommand =>
            delBookCommand ?? (
                delBookCommand = commander.MakeCommand(
                    p => 
                    {
                        SetBookNameEditMode(false);
                        
                        if (SelectedBook?.Stencils.Count > 0)
                        {
                            if (MessageBox.Show(Culture.Strings.MessageWarningNoEmptyBook, Culture.Strings.DeleteBookTitleWindow, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                            {
                                return;
                            }
                        }

                        var bk = SelectedBook;
                        if (bk != null)
                        {
                            // Books.IndexOf is read now, before removal, so OnDelLibraryBook can
                            // restore the original position.
                            DelBookCommand delbk = LibraryCmdCreator.DelLibraryBook(ownerModule.Editor,
                                string.Format(Culture.Strings.CmdDelBook, bk.Book.Title),
                                bk,
                                Books.IndexOf(bk),
                                OnDelLibraryBook);

                            ownerModule.Editor.PushCommand(delbk);
                        }
                    },
                    p => SelectedBook != null
                )
        );

        private ICommand deleteStencilCommand;
        /// <summary>
        /// Unlike the other commands, this one is a local RelayCommand rather than one built by
        /// commander. It calls the book view model directly instead of pushing a library command,
        /// and is enabled only while the selected book has a current stencil.
        /// </summary>
        public ICommand DeleteStencilCommand =>
            deleteStencilCommand ?? (
                deleteStencilCommand = new RelayCommand(
                    p =>
                    {
                        SetBookNameEditMode(false);
                        SelectedBook.DeleteStencil(SelectedBook.Current);
                    },
                    p => SelectedBook?.Current != null
                )
        );

        private ICommand importBookCommand;
        /// <summary>
        /// Enabled only when the owner module is the main one. It picks a file, finds a storage
        /// format for it and opens it as a document. It then lets the user choose between the whole
        /// library and a single book, imports the choice, and refreshes the book list and the
        /// module's macro type lists.
        /// </summary>
        public ICommand ImportBookCommand =>
            importBookCommand ?? (
                importBookCommand = commander.MakeCommand(
                    p =>
                    {
                        SetBookNameEditMode(false);
                        string f = dialogService.GetFile(string.Empty,
                            string.Format(Culture.Strings.AppFilesTemplate, Files.TypeStoragePresentation.DIADEM_FILE_TEMPLATE),
                            "");

                        if (!string.IsNullOrEmpty(f))
                        {
                            IStoragePresentation sp = TypeStoragePresentation.GetStoragePresentation(f);
                            // A file with no recognised storage format shows an error and stops
                            // before any storage is created.
                            if (sp == null)
                            {
                                dialogService.ShowMessage(Culture.Strings.MessageErrorNoIxmeDexFormat,
                                    ShowBoxButton.OK, ShowBoxImage.Error);
                                return;
                            }

                            // The dialog and the import both run inside this block, while the
                            // storage is still open.
                            using (var storage = JsonStorage.CreateExisting(f, dialogService, sp))
                            {
                                Document doc = null;
                                // A failed open shows the exception message and leaves doc null,
                                // which skips the dialog below.
                                try
                                {
                                    doc = storage.Open();
                                }
                                catch (Exception ep)
                                {
                                    dialogService.ShowMessage(string.Format(Culture.Strings.DocumenErrorOpen, ep.Message),
                                        ShowBoxButton.OK, ShowBoxImage.Error);
                                }

                                if (doc != null)
                                {
                                    BookImportViewModel vm = new BookImportViewModel(Module.Commander);
                                    // The VirtualBook entry at index 0 is preselected and stands
                                    // for the whole library, as the branch after the dialog shows.
                                    vm.BookItems.Add(new VirtualBook());
                                    vm.SelectedBookItem = vm.BookItems[0];

                                    var vbooks = ownerModule.Editor.GetBooksImportLibrary(doc);

                                    foreach (var b in vbooks)
                                    {
                                        vm.BookItems.Add(b);
                                    }

                                    BookImportDialog wn = new BookImportDialog
                                    {
                                        DataContext = vm,
                                        Owner = System.Windows.Application.Current.MainWindow
                                    };

                                    vm.OnCloseWindow += wn.OnCloseWindow;
                                    // ShowDialog returns a nullable bool, and only an explicit
                                    // true counts as confirmation.
                                    if (wn.ShowDialog() == true)
                                    {
                                        if (vm.SelectedBookItem is VirtualBook)
                                        {
                                            ownerModule.Editor.ImportLibrary(doc);
                                        }
                                        else
                                        {
                                            ownerModule.Editor.ImportBookLibrary(doc, vm.SelectedBookItem);
                                        }

                                        // UpdateBookList keeps the previously selected book if it
                                        // still exists after the import.
                                        UpdateBookList();
                                        ownerModule.UpdateMacroTypeLists();
                                    }
                                }
                            }
                        }
                    },
                    s => ownerModule.IsMain
                )
        );

        /// <summary>
        /// Buffer for the inline rename box. It is filled from the selected title when editing
        /// starts and read by RenameBook.
        /// </summary>
        public string NewBookName { get; set; }

        private bool isBookNameEditing;

        public bool IsBookNameEditing
        {
            get
            {
                return isBookNameEditing;
            }
            // Setting the property enters or leaves edit mode as the assigned value asks.
            set
            {
                SetBookNameEditMode(value);
            }
        }
        /// <summary>
        /// Inverse flag for bindings; SetBookNameEditMode raises its change together with
        /// IsBookNameEditing.
        /// </summary>
        public bool IsBookNameFixed => !isBookNameEditing;

        /// <summary>
        /// Leaving edit mode while not editing is a no-op, so the commands that call
        /// SetBookNameEditMode(false) first raise nothing in the usual case. Entering edit mode,
        /// even again, overwrites NewBookName with the selected title, so SelectedBook must be set
        /// then. Leaving raises SelectedBook so bindings re-read the shown title.
        /// </summary>
        public void SetBookNameEditMode(bool isEditing)
        {
            if (isBookNameEditing == false && isEditing == false)
            {
                return;
            }

            isBookNameEditing = isEditing;
            OnPropertyChanged("IsBookNameEditing");
            OnPropertyChanged("IsBookNameFixed");

            if (isEditing)
            {
                NewBookName = SelectedBook.Title;
                OnPropertyChanged("NewBookName");
                return;
            }

            OnPropertyChanged("SelectedBook");
        }

        /// <summary>
        /// Ignores the event details. In either direction it closes the editor and reloads, and the
        /// reload keeps the renamed book selected because matching is by Book, not by title.
        /// </summary>
        private void OnRenameBook(object sender, CommandRenameBookEventArgs e)
        {
            SetBookNameEditMode(false);
            UpdateBookList();
        }

        /// <summary>
        /// Trims the edited text. An empty result logs an error and leaves edit mode on. A result
        /// equal to the current title returns without a command, for example "  Notes " against
        /// "Notes". Otherwise a rename command is pushed, and edit mode ends in OnRenameBook.
        /// </summary>
        public void RenameBook()
        {
            var bookName = NewBookName.Trim();
            if (string.IsNullOrEmpty(bookName))
            {
                logService.Error(this, Culture.Strings.BookRenameEmptyError, null);
                return;
            }

            if (SelectedBook.Title.Equals(bookName))
            {
                return;
            }

            var cmd = LibraryCmdCreator.RenameBook(ownerModule.Editor, string.Format(Culture.Strings.CmdRenameBook, SelectedBook.Title, bookName), 
                SelectedBook, bookName, OnRenameBook);

            ownerModule.Editor.PushCommand(cmd);
        }

    } // LibraryViewModel

    /// <summary>
    /// Minimal ICommand. CanExecuteChanged forwards to CommandManager.RequerySuggested, so WPF
    /// re-queries CanExecute on its own triggers, and a null canExecute means always enabled.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Func<object, bool> canExecute;

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }

    /// <summary>
    /// Wraps one MacroStencil with its preview image and a title edit state, and all three
    /// constructor arguments are required. Title reads straight from the stencil, so raising Title
    /// is enough to show a new name.
    /// </summary>
    public class StencilData: ViewModel
    {
        private readonly Models.Editor mainEditor;

        public MacroStencil Stencil { get; }
        public string NewTitle { get; set; }

        public string Title => Stencil.Title;
        public object ImageData { get; }

        public bool IsStencilNameEditing { get; private set; }
        public bool IsStencilNameFixed => !IsStencilNameEditing;

        public StencilData(Models.Editor mainEditor, MacroStencil stencil, object imageData)
        {
            this.mainEditor = mainEditor ?? throw new ArgumentNullException(nameof(mainEditor));
            Stencil = stencil ?? throw new ArgumentNullException(nameof(stencil));
            ImageData = imageData ?? throw new ArgumentNullException(nameof(imageData));
        }

        /// <summary>
        /// Unlike SetBookNameEditMode it has no early return, so every call raises the mode
        /// notifications. Entering copies Title into NewTitle, and leaving raises Title.
        /// </summary>
        public void SetTitleEditMode(bool isEditing)
        {
            IsStencilNameEditing = isEditing;
            OnPropertyChanged("IsStencilNameEditing");
            OnPropertyChanged("IsStencilNameFixed");

            if (isEditing)
            {
                NewTitle = Title;
                OnPropertyChanged("NewTitle");
                return;
            }

            OnPropertyChanged("Title");
        }
    }

    /// <summary>
    /// Model for a name dialog. OK is enabled only for a non-empty Name, and executing it raises
    /// OnCloseWindow for the hosting window to handle.
    /// </summary>
    public class StencilNameViewModel: ViewModel
    {
        public event EventHandler OnCloseWindow;

        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }

        private readonly ICommandCreator commander;
        public StencilNameViewModel(ICommandCreator commander)
        {
            this.commander = commander ?? throw new ArgumentNullException(nameof(commander));
        }

        private ICommand okCommand;

        public ICommand OkCommand =>
            okCommand ?? (
            okCommand = commander.MakeCommand(
                p =>
                {
                    // A handler must already be attached, since the event is raised without a null
                    // check.
                    OnCloseWindow(this, new EventArgs());
                },
                p =>
                {
                    return string.IsNullOrEmpty(Name) ? false : true;
                })
        );
    } // StencilNameViewModel

    /// <summary>
    /// The caption is copied from the type's Name when constructed, so it stays fixed afterwards.
    /// ToString and Name both return it for display.
    /// </summary>
    public class TagTypeViewModel
    {
        public readonly TemplTagType TagType;
        public readonly string TagTypeCaption;

        public TagTypeViewModel(TemplTagType tagType)
        {
            this.TagType = tagType ?? throw new ArgumentNullException(nameof(tagType));
            this.TagTypeCaption = TagType.Name;
        }

        public override string ToString()
        {
            return TagTypeCaption;
        }
        
        public string Name => ToString();
        
    } // TagTypeViewModel

    /// <summary>
    /// Tree node for tag types. The first constructor takes its name from the type and keeps the
    /// type as Source; the second builds a node that carries no tag type.
    /// </summary>
    public class TagTypeNodeViewModel: Node
    {

        public TagTypeNodeViewModel(TemplTagType tagType): base(tagType.Name, tagType)
        {
        }

        public TagTypeNodeViewModel(string nodeName): base(nodeName, null)
        {
        }

        /// <summary>
        /// Null for name-only nodes, and also when Source holds something other than a
        /// TemplTagType, because of the as cast.
        /// </summary>
        public TemplTagType TagType
        {
            get {
                if (Source == null)
                {
                    return null;
                }

                return Source as TemplTagType;
            }
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Raises a change for Nodes so bindings re-read the children after they change in place.
        /// </summary>
        public void UpdateViewNodes()
        {
            OnPropertyChanged("Nodes");
        }
    } // TagTypeNodeViewModel

    /// <summary>
    /// Holds a tag with a caption taken from its ID once, at construction.
    /// </summary>
    public class TagViewModel
    {
        public readonly GenericTag Tag;
        public readonly string TagCaption;

        public TagViewModel(GenericTag tag)
        {
            this.Tag = tag ?? throw new ArgumentNullException(nameof(tag));
            this.TagCaption = tag.ID.ToString();
        }
    }
}
