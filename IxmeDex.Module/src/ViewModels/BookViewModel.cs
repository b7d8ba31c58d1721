/*
 * Presents one macro book's stencils as a bindable list and sends add, delete and rename requests
 * through the editor's command stack. The constructor wraps each stencil of the book in a
 * StencilData with its loaded image and selects the first one. AddStencil, DeleteStencil and
 * RenameStencil build commands with LibraryCmdCreator and push them to mainEditor, handing over
 * the private On... handlers. Those handlers change Stencils according to whether the command ran
 * forward (Executed) or in reverse, then pass this view model to the execUpdate callback.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;
using Drawio;
using IxmeDex.Debug;
using IxmeDex.DOM;
using IxmeDex.Models;
using Drawio.Commands;
using Drawio.Stencils;
using System.Windows;
using System.Runtime.CompilerServices;
using IxmeDex.Culture;

namespace IxmeDex.ViewModels
{
    public class BookViewModel: ViewModel
    {
        private readonly Editor mainEditor;
        private StencilData current;
        public MacroBook Book { get; }
        private readonly LoadImage loadImage;
        /// <summary>
        /// Filled in book order by the constructor; after that it changes only through the command
        /// callbacks below, which keep it matched to the book.
        /// </summary>
        public ObservableCollection<StencilData> Stencils { get; set; } = new ObservableCollection<StencilData>();
        /// <summary>
        /// Not null-checked, so every call site invokes it with ?.
        /// </summary>
        private readonly Action<object> execUpdate;
        public BookViewModel(Editor mainEditor, MacroBook book, LoadImage loadImage, Action<object> execUpdate)
        {
            this.mainEditor = mainEditor ?? throw new ArgumentNullException(nameof(mainEditor));
            this.Book = book ?? throw new ArgumentNullException(nameof(book));
            this.loadImage = loadImage ?? throw new ArgumentNullException(nameof(loadImage));
            foreach (var stencil in book.stencils)
            {
                var data = new StencilData(mainEditor, stencil as MacroStencil, loadImage(stencil as MacroStencil));
                Stencils.Add(data);
            }
            // An empty book leaves Current null.
            Current = Stencils.Count > 0 ? Stencils[0] : null;
            this.execUpdate = execUpdate;
        }
        public StencilData Current
        {
            get => current;
            set
            {
                // Before switching, the previous stencil's title editing is closed so an
                // unfinished rename does not stay open on a stencil that is no longer current. The
                // change notification is raised even when the same value is assigned again.
                if (current is StencilData) // 有当前选择
                {
                    if (current.IsStencilNameEditing) // 如果当前的模版处于编辑状态
                    {
                        current.SetTitleEditMode(false);
                    }
                }
                current = value;
                this.OnPropertyChanged(nameof(Current));
            }
        }
        public string Title => Book.Title;

        private void OnAddBookStencil(object sender, CommandStencilEventArgs e)
        {
            // The add command calls back in both directions: forward appends the new stencil at
            // the end, and reverse removes it again.
            if (e.Executed)
            {
                this.Stencils.Add(e.CurrentStencilData);
            }
            else
            {
                this.Stencils.Remove(e.CurrentStencilData);
            }
            execUpdate?.Invoke(this);
        }

        private void OnDelBookStencil(object sender, CommandDelStencilEventArgs e)
        {
            if (e.Executed)
            {
                this.Stencils.Remove(e.CurrentStencilData);
            }
            else
            {
                // Reversing a delete puts the stencil back at the index captured in DeleteStencil,
                // so it returns to its old place; deleting the third stencil captures 2 and
                // reinserts at 2.
                this.Stencils.Insert(e.Index, e.CurrentStencilData);
            }
            execUpdate?.Invoke(this);
        }
        private void OnRenameStencil(object sender, CommandStencilEventArgs e)
        {
            // Finds the renamed stencil by reference and ends its edit mode; if it is not in this
            // book, nothing changes apart from the update callback.
            foreach (var stencil in Stencils)
            {
                if (stencil == e.CurrentStencilData)
                {
                    stencil.SetTitleEditMode(false);
                    break;
                }
            }
            execUpdate?.Invoke(this); // 确保触发所属book名称的改变
        }
        public void AddStencil(string name)
        {
            var cmd = LibraryCmdCreator.AddStencil(mainEditor, string.Format(Strings.CmdAddStencil, name, Book.Title), Book, name, loadImage, OnAddBookStencil);
            mainEditor.PushCommand(cmd);
        }
        public void DeleteStencil(StencilData sd)
        {
            // The index is read before the command runs, while sd is still in the list; IndexOf
            // gives -1 for a stencil this book does not hold.
            var cmd = LibraryCmdCreator.DelStencil(mainEditor, string.Format(Strings.CmdDelStencil, sd.Title, Book.Title), Book, sd, Stencils.IndexOf(sd), OnDelBookStencil);
            mainEditor.PushCommand(cmd);
        }
        /// <summary>
        /// 给命名文本框发送重名命令
        /// </summary>
        public void RenameStencil()
        {
            // Trimming first means whitespace-only input counts as empty and is logged as an error
            // without pushing a command.
            var title = current.NewTitle.Trim();
            if (string.IsNullOrEmpty(title))
            {
                mainEditor.LogService.Error(this, Strings.LibErrorRenameStencilEmpty, null);
                return;
            }
            // A name unchanged after trimming pushes nothing; the comparison is case-sensitive, so
            // "Pump " against "Pump" returns here but "pump" goes on.
            if (current.Title.Equals(title)) return;

            // The command description uses the untrimmed NewTitle, while the command itself
            // receives the trimmed title.
            var cmd = LibraryCmdCreator.RenameStencil(mainEditor, 
                string.Format(Strings.CmdRenameStencil, current.Title, current.NewTitle, Book.Title),
                current, title, OnRenameStencil);
            mainEditor.PushCommand(cmd);
        }
    }
}
