using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Drawio;
using Drawio.Shapes;
using IxmeDex.Core;
using IxmeDex.DbAccess;
using IxmeDex.DOM;
using IxmeDex.Files;
using IxmeDex.Models;
using IxmeDex.ViewModels;
using Xunit;
using DS = IxmeDex.DbAccess.Culture.Strings;
using S = IxmeDex.Culture.Strings;

namespace IxmeDex.Tests
{
    /// <summary>
    /// The editing jobs and saving through Editor, its commands and the non-WPF view models, on
    /// projects made as Module.FileNew makes them; what Module adds (WPF in its statics) is mirrored.
    /// </summary>
    public class EditorTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "ixmedex-editor-" + Guid.NewGuid().ToString("N"));
        private readonly Log log = new Log();
        private readonly Dialogs dialogs = new Dialogs();
        /// <summary>Module's static clipboard, shared by all open projects.</summary>
        private readonly Models.Clipboard clipboard = new Models.Clipboard();

        public EditorTests() => Directory.CreateDirectory(dir);

        public void Dispose() => Directory.Delete(dir, true);

        private sealed class Log : ILogService
        {
            public readonly List<(char kind, string text)> Lines = new List<(char, string)>();
            public event EventHandler<object> OnSelectMessage { add { } remove { } }
            public void Info(object sender, string text, object source = null) => Lines.Add(('I', text));
            public void Success(object sender, string text, object source = null) => Lines.Add(('S', text));
            public void Warning(object sender, string text, object source = null) => Lines.Add(('W', text));
            public void Error(object sender, string text, object source = null) => Lines.Add(('E', text));
            public List<string> Errors => Lines.Where(l => l.kind == 'E').Select(l => l.text).ToList();
        }

        /// <summary>Answers scripted by the test (OK when none); every message shown is kept.</summary>
        private sealed class Dialogs : IDialogService
        {
            public readonly Queue<ShowMessageResult> Answers = new Queue<ShowMessageResult>();
            public readonly List<string> Shown = new List<string>();
            public object Owner => null;
            public string GetFile(string defaultFileName, string filter, string caption = "") => null;
            public string GetFolder(bool showNewFolderButton, string selectedPath, string caption = "") => null;
            public string SaveFile(ref string path, string defaultFileName, string filter, FileIsValid validate, string caption = "") => null;
            public ShowMessageResult ShowMessage(string message, ShowBoxButton button, ShowBoxImage icon)
            {
                Shown.Add(message);
                return Answers.Count > 0 ? Answers.Dequeue() : ShowMessageResult.OK;
            }
        }

        /// <summary>Stands for ProjectCommentView (it needs a Module): the document read, the Editor written.</summary>
        private sealed class CommentView : IProjectCommentView
        {
            private readonly Editor editor;
            public CommentView(Editor editor) => this.editor = editor;
            public string Author => editor.Document.Author;
            public string Comment => editor.Document.Comment;
            public void Update(string author, string comment) => editor.SetDocumentComment(author, comment);
        }

        /// <summary>Module's CommandCreator (internal there).</summary>
        private sealed class Commands : ICommandCreator
        {
            public System.Windows.Input.ICommand MakeCommand(Action<object> execute, Func<object, bool> canExecute = null) =>
                new ViewModels.RelayCommand(execute, canExecute);
        }

        /// <summary>Module.FileNew's project from the catalogue and the Module constructor's Editor.</summary>
        private Editor NewProject(string version = "1.0")
        {
            string manifest = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, S.ManifestFileName);
            DatabaseService ds = new ManifestAction(manifest).CreateProject("DemoCtrl", ManifestAction.ParseVersion(version));
            var doc = new Document(10, ds.Data, ds.Data.MainChain) { Author = "Tester", Comment = "First" };
            doc.Pages.Add(new Page(doc, 800, 600, string.Format(S.PageDefaultName, 1)));
            return Over(doc);
        }

        private Editor Over(Document doc) => new Editor(doc, 32, dialogs, log, clipboard)
        {
            TextMeter = (text, font) => new Drawio.Rect(0, 0, text.Length * 6, 12),
            ActialBoundPosition = s => new Drawio.Rect(s.X, s.Y, s.Width, s.Height)
        };

        private static TemplTagType Type(Editor ed, string label) =>
            ed.DBService.Data.Template.TemplTagTypes.Single(t => t.Label == label);

        /// <summary>A rectangle drawn and selected, then Editor.CreateUnit (UnitViewModel.CreateUnitCommand).</summary>
        private static GenericTag Unit(Editor ed, string label, double x, double y)
        {
            RectShape shape = ed.DrawRectangle(x, y, 80, 60);
            ed.SelectShape(shape);
            string hint = "unset";
            Assert.True(ed.CreateUnit_CanExecute(Type(ed, label), h => hint = h));
            Assert.Null(hint);
            ed.CreateUnit(Type(ed, label));
            return Assert.IsType<GenericTag>(shape.Data);
        }

        private static Shape ShapeOf(Editor ed, object data) => ed.ActivePage.Shapes.Single(s => s.Data == data);

        private static Constant Const(Editor ed, GenericTag tag, string label) =>
            ed.Document.Chain.Constants.Single(p => p.Tag == tag && p.TemplProperty.Label == label);

        private static Parameter Param(Editor ed, GenericTag tag, string label) =>
            ed.Document.Chain.Parameters.Single(p => p.Tag == tag && p.TemplProperty.Label == label);

        private static string Text(object value) => Convert.ToString(value);

        /// <summary>The unit selected and Editor.AddInput/AddOutput, as a pin checked in the unit panel.</summary>
        private static JackShape Pin(Editor ed, GenericTag tag, string label, bool input)
        {
            ed.SelectShape(ShapeOf(ed, tag));
            ConnectionPoint cp = (input ? ed.GetInputs(tag) : ed.GetOutput(tag)).Single(c => c.TemplProperty.Label == label);
            return input ? ed.AddInput(cp) : ed.AddOutput(cp);
        }

        /// <summary>Module.EditPaste: the clipboard's fragment placed at the selection (or 0,0) plus its offset.</summary>
        private void ModulePaste(Editor ed)
        {
            Drawio.Rect at = ed.Selected.Any() ? PageFragment.CalcBound(ed.Selected.ToList()) : new Drawio.Rect(0, 0, 0, 0);
            PageFragment item = clipboard.Pull(ed.Document.GridStep);
            ed.PasteWithOffset(item, clipboard.Offset + (int)(at.X - item.Bound.X), clipboard.Offset + (int)(at.Y - item.Bound.Y));
            ed.Paste(item);
        }

        private string Save(Editor ed, string name)
        {
            string fn = Path.Combine(dir, name + TypeStoragePresentation.DIADEM_EXTENSION);
            using JsonStorage storage = JsonStorage.CreateNew(fn, dialogs, TypeStoragePresentation.GetStoragePresentation(fn));
            ed.Document.UpdateVersion();
            storage.Save(ed.Document);
            storage.Close();
            return fn;
        }

        private Document Open(string fn)
        {
            using JsonStorage storage = JsonStorage.CreateExisting(fn, dialogs, TypeStoragePresentation.GetStoragePresentation(fn));
            return storage.Open();
        }

        [Fact]
        public void ProjectInfo_AuthorAndComment_AppliedUndoneRedone()
        {
            Editor ed = NewProject();
            var info = new HomeInfoViewModel();
            info.BindProjectCommentView(new CommentView(ed));
            Assert.Equal(("Tester", "First"), (info.Author, info.Comment));

            info.Author = "Ivanov";
            info.Comment = "Boiler room";
            info.ApplyCommand.Execute(null);
            Assert.Equal(("Ivanov", "Boiler room"), (ed.Document.Author, ed.Document.Comment));
            Assert.True(ed.IsModified);
            // The same text again adds no step.
            info.ApplyCommand.Execute(null);
            Assert.Equal(1, ed.CommandStack.Size);

            ed.Undo();
            Assert.Equal(("Tester", "First", false), (ed.Document.Author, ed.Document.Comment, ed.IsModified));
            ed.Redo();
            Assert.Equal(("Ivanov", "Boiler room"), (ed.Document.Author, ed.Document.Comment));
        }

        [Fact]
        public void Pages_AddRenamePropertiesDelete_Undone()
        {
            Editor ed = NewProject();
            Page first = ed.ActivePage;
            var renamed = new List<Page>();
            ed.OnPageRenamed += (s, e) => renamed.Add(e.Page);

            // DocViewModel.AddPageCommand: the first page's size, the next default name.
            Page page = ed.AddPage(first.Width, first.Height, string.Format(S.PageDefaultName, ed.drawing.Pages.Count + 1));
            Assert.Same(page, ed.ActivePage);
            ed.RenameActivePage("Inputs");
            Assert.Equal(("Inputs", page), (page.Name, renamed.Single()));
            // Module.EditPage hands the PagePropertiesDialog's values to ChangePageProperties.
            ed.ChangePageProperties("Inputs", 1000, 700, 20);
            Assert.Equal((1000, 700, 20), (page.Width, page.Height, ed.Document.GridStep));
            Assert.True(ed.DeletePageCanExecute);
            ed.DeletePage(page);
            Assert.Equal(new[] { first }, ed.Document.Pages);

            ed.Undo();
            Assert.Same(page, ed.ActivePage);
            ed.Undo();
            Assert.Equal((800, 600, 10), (page.Width, page.Height, ed.Document.GridStep));
            ed.Undo();
            Assert.Equal((string.Format(S.PageDefaultName, 2), 2), (page.Name, renamed.Count));
            ed.Undo();
            Assert.Equal(new[] { first }, ed.Document.Pages);
            Assert.False(ed.IsModified);
        }

        [Fact]
        public void CutCopyPasteBetweenProjects_DeleteSelectAllGroup_UndoRedoSeveral()
        {
            Editor src = NewProject();
            GenericTag task = Unit(src, "Task", 20, 20);
            GenericTag a = Unit(src, "Pid", 150, 20);
            GenericTag b = Unit(src, "Pid", 300, 20);
            ConnShape wire = src.DrawConnector(Pin(src, a, "Out", false), Pin(src, b, "In", true), null);
            var ass = (Association)wire.Data;
            Constant gain = Const(src, a, "Gain");
            src.UpdateProperty(gain.TemplProperty, gain, "33");

            // Module.EditCopy of both Pid units and their wire, pasted into a project that has its
            // task and system units: the pasted units get that project's next ids.
            src.SelectShapes(ShapeOf(src, a), ShapeOf(src, b), wire);
            Assert.True(src.CopyCanExecute);
            clipboard.Push(src.Copy());
            Editor dst = NewProject();
            GenericTag dstTask = Unit(dst, "Task", 20, 20);
            Unit(dst, "SystemCnfg", 150, 20);
            dst.Unselect();
            ModulePaste(dst);
            LogicChain chain = dst.Document.Chain;
            Assert.Equal(new ushort[] { 1, 2, 3, 4 }, chain.Tags.Select(t => t.ID));
            Assert.Equal(new[] { "Pid", "Pid" }, chain.Tags.Skip(2).Select(t => t.UnitType.Label));
            Association pasted = Assert.Single(chain.Associations);
            Assert.NotSame(ass, pasted);
            Assert.Equal((chain.Tags[2], "Out", chain.Tags[3], "In"), (pasted.Source, pasted.SrcOut.Label, pasted.Destination, pasted.DstIn.Label));
            Assert.Equal("33", Text(Const(dst, chain.Tags[2], "Gain").Value));
            Assert.Equal(3, dst.Selected.Count());

            // Module.EditCut of one unit: its wire goes with it; pasted again in the other project.
            src.SelectShape(ShapeOf(src, b));
            Assert.True(src.CutCanExecute);
            clipboard.Push(src.Cut());
            Assert.Equal((false, 0), (src.Document.Chain.Tags.Contains(b), src.Document.Chain.Associations.Count));
            ModulePaste(dst);
            Assert.Equal(5, chain.Tags.Max(t => t.ID));

            // Delete, group and ungroup plain shapes (units do not group), select all; then undo and
            // redo all those steps at once, as from the History panel.
            int steps = dst.CommandStack.Current;
            dst.SelectShape(ShapeOf(dst, chain.Tags.Single(t => t.ID == 5)));
            dst.Delete();
            Assert.Equal(4, chain.Tags.Count);
            RectShape r1 = dst.DrawRectangle(500, 400, 40, 40);
            RectShape r2 = dst.DrawRectangle(600, 400, 40, 40);
            dst.SelectShapes(r1, r2);
            GroupShape group = dst.GroupSelected();
            dst.SelectShapes(ShapeOf(dst, dstTask), group);
            Assert.False(dst.GroupSelectedCanExecute);
            dst.SelectShape(group);
            dst.UngroupSelected();
            dst.SelectAll();
            Assert.Equal(dst.ActivePage.Shapes.Count(s => s.Selectable && s.Parent == null), dst.Selected.Count());

            int done = dst.CommandStack.Current - steps;
            dst.Undo(done);
            Assert.Equal((5, false), (chain.Tags.Count, dst.ActivePage.Shapes.Contains(r1)));
            Assert.True(dst.CanRedo(done));
            dst.Redo(done);
            Assert.Equal((4, true, null), (chain.Tags.Count, dst.ActivePage.Shapes.Contains(r1), r1.Group));

            src.Undo();
            Assert.Equal(new[] { task, a, b }, src.Document.Chain.Tags);
            Assert.Same(ass, Assert.Single(src.Document.Chain.Associations));
        }

        private static PropertyViewModel Prop(IEnumerable<PropertyViewModel> list, string label) =>
            list.Single(p => p.TemplProperty.Label == label);

        [Fact]
        public void UnitPanel_UnitPropertiesPinsWireOrder_EachUndone()
        {
            Editor ed = NewProject();
            LogicChain chain = ed.Document.Chain;
            GenericTag task = Unit(ed, "Task", 20, 20);
            // The unit panel as the Module makes it; a type picked in its tree for the selected shape.
            var units = new UnitViewModel(ed, new Communicator(), new Commands());
            ed.SelectShape(ed.DrawRectangle(150, 20, 80, 60));
            units.UnitTreeTypes[0].Nodes.Cast<TagTypeNodeViewModel>().Single(n => n.TagType.Label == "Pid").IsSelected = true;
            Assert.True(units.CreateUnitCommand.CanExecute(null));
            units.CreateUnitCommand.Execute(null);
            GenericTag pid = units.SelectedUnit.Tag;
            Assert.Equal(("Pid", (ushort)2, "2"), (pid.UnitType.Label, pid.ID, units.Order));
            // The template's defaults come with it.
            Constant gain = Const(ed, pid, "Gain");
            Parameter set = Param(ed, pid, "Set");
            Assert.Equal(("1", "50"), ((string)Prop(units.Constants, "Gain").Value, (string)Prop(units.Parameters, "Set").Value));

            int steps = ed.CommandStack.Current;
            Prop(units.Constants, "Gain").Value = "25";
            Prop(units.Parameters, "Set").Value = "75";
            Assert.Equal(("25", "75"), (Text(gain.Value), Text(set.Value)));
            // Outside the template's min/max: refused with its message, nothing pushed. The enum's
            // list offers only its values; another value given to the Editor is refused too.
            int before = ed.CommandStack.Current;
            Prop(units.Constants, "Gain").Value = "101";
            Prop(units.Parameters, "Set").Value = "-1";
            Parameter dir = Param(ed, pid, "Dir");
            Assert.Equal(new[] { "0", "1" }, ((ParameterViewModel)Prop(units.Parameters, "Dir")).Items.Select(i => i.enumItem.Value));
            ed.UpdateProperty(dir.TemplProperty, dir, "5");
            Assert.Equal(before, ed.CommandStack.Current);
            Assert.Equal(new[] { string.Format(DS.ValueMaximumError, "101", "100"), string.Format(DS.ValueMinimumError, "-1", "0"),
                string.Format(DS.ValueEnumError, "5") }, log.Errors);
            Assert.Equal(("25", "75", "0"), (Text(gain.Value), Text(set.Value), Text(dir.Value)));

            // Pins checked in the panel; a wire drawn (ConnTool) from an input to an output.
            units.Outputs.Single(o => o.Label == "Out").Checked = true;
            JackShape output = ShapeOf(ed, pid).Childs.OfType<JackShape>().Single();
            GenericTag pid2 = Unit(ed, "Pid", 300, 20);
            units.Inputs.Single(i => i.Label == "In").Checked = true;
            JackShape input = ShapeOf(ed, pid2).Childs.OfType<JackShape>().Single();
            Assert.True(ed.CanConnect(output, input));
            ConnShape wire = ed.DrawConnector(input, output, null);
            Association ass = Assert.Single(chain.Associations);
            Assert.Same(ass, wire.Data);
            Assert.Equal((pid, "Out", pid2, "In"), (ass.Source, ass.SrcOut.Label, ass.Destination, ass.DstIn.Label));
            // The wire's panel: inversion and a quality bit checked.
            ed.SelectShape(wire);
            Assert.Same(ass, units.AssViewModel.SelectedConn);
            units.AssViewModel.PrepFlagsCheckList[0].Checked = true;
            units.AssViewModel.QualityMaskCheckList[3].Checked = true;
            Assert.Equal((1, 0x08, "0x01", "0x0008"), (ass.PrepFlags, ass.QualityMask, units.AssViewModel.PrepFlags, units.AssViewModel.QualityMask));
            Assert.True(ed.Document.GetConnectorInversion(wire));
            // A second wire into the same input is refused, and so is a wire between two inputs.
            Assert.False(ed.CanConnect(Pin(ed, pid, "Alarm", false), input));
            Assert.False(ed.DBService.CanJackConnect(chain, ed.GetInputs(pid).Single(c => c.TemplProperty.Label == "In"), (ConnectionPoint)input.Data));

            // Tag order typed in the panel; past the last it is clamped with a warning.
            ed.SelectShape(ShapeOf(ed, pid2));
            units.Order = "1";
            Assert.Equal(1, pid2.Order);
            ed.SelectShape(ShapeOf(ed, pid));
            units.Order = "40";
            Assert.Equal((3, "3"), (pid.Order, units.Order));
            Assert.Contains(('W', string.Format(S.MessageWarningChangeTagOrder, 3)), log.Lines);

            // Each step undone in turn.
            ed.Undo(2);
            Assert.Equal((1, 2, 3), (task.Order, pid.Order, pid2.Order));
            ed.Undo(3);
            Assert.Equal((0, 0), (ass.PrepFlags, ass.QualityMask));
            ed.Undo();
            Assert.Equal((0, false), (chain.Associations.Count, ed.ActivePage.Shapes.Contains(wire)));
            ed.Undo(4);
            Assert.Equal(2, chain.Tags.Count);
            ed.Undo(2);
            Assert.Equal(("1", "50", steps), (Text(gain.Value), Text(set.Value), ed.CommandStack.Current));
            ed.Undo(2);
            Assert.Equal(new[] { task }, chain.Tags);
        }

        [Fact]
        public void Jumps_SourceAndDestinationOnTwoPages_Listed()
        {
            Editor ed = NewProject();
            // The Module constructor builds the jumps panel's view model before any editing.
            var jumps = new Jumps.JumpsViewModel(ed);
            Page first = ed.ActivePage;
            Unit(ed, "Task", 20, 20);
            GenericTag pid = Unit(ed, "Pid", 150, 20);
            // ConnTool: a drag from an output pin onto free space places a jump source.
            JumpSrcShape src = ed.AddJumpSource(400, 100, Pin(ed, pid, "Out", false));
            string caption = string.Format(S.SourceJmpFormat, "Pid", pid.ID, "Out");
            Assert.Equal(caption, src.Caption);

            Page second = ed.AddPage(800, 600, string.Format(S.PageDefaultName, 2));
            GenericTag pid2 = Unit(ed, "Pid", 300, 200);
            JackShape input = Pin(ed, pid2, "In", true);
            // Drawbox.DragDrop: the source dragged from the jumps tree onto this page, then wired.
            JumpDstShape dst = ed.AddJumpDestination(100, 200, src);
            ConnShape wire = ed.DrawConnector(dst.Childs.OfType<JackShape>().Single(), input, null);
            Association ass = Assert.Single(ed.Document.Chain.Associations);
            Assert.Equal(((object)ass, pid, "Out", pid2, "In"), (wire.Data, ass.Source, ass.SrcOut.Label, ass.Destination, ass.DstIn.Label));

            Assert.Equal(new[] { first.Name, second.Name }, jumps.ItemNodes.Select(n => n.Name));
            Jumps.Node srcNode = Assert.Single(jumps.ItemNodes[0].Nodes);
            Assert.Equal((caption, (object)src), (srcNode.Name, srcNode.Source));
            Jumps.Node dstNode = Assert.Single(srcNode.Nodes);
            Assert.Equal((string.Format(S.TargetJmpFormat, "Pid", pid2.ID, "In"), (object)dst), (dstNode.Name, dstNode.Source));
            Assert.Null(jumps.ItemNodes[1].Nodes);

            // Picking the source in the tree goes to it on its page.
            srcNode.IsSelected = true;
            Assert.Same(first, ed.ActivePage);
            Assert.Equal(new Shape[] { src }, ed.Selected);
            // A source that has a destination is not deleted.
            Assert.False(new ShapeDeleteStrategy().Choice(ed, ed.Document.Chain, new List<Shape> { src }, false, null).Single(o => o.shape == src).allow);
        }

        [Fact]
        public void Library_BooksAndStencils_ImportFromAnotherProject_Undone()
        {
            Editor ed = NewProject();
            Unit(ed, "Task", 20, 20);
            GenericTag a = Unit(ed, "Pid", 150, 20);
            GenericTag b = Unit(ed, "Pid", 300, 20);
            ConnShape wire = ed.DrawConnector(Pin(ed, a, "Out", false), Pin(ed, b, "In", true), null);
            var books = new List<BookViewModel>();

            // LibraryViewModel.NewBookCommand: the dialog's name, a command whose handler keeps the list.
            ed.PushCommand(LibraryCmdCreator.AddLibraryBook(ed, string.Format(S.CmdAddBook, "Valves"), "Valves", (s, e) =>
            {
                if (e.Executed) books.Add(new BookViewModel(ed, e.CurrentMacroBook, st => new object(), null));
                else books.RemoveAll(v => v.Book == e.CurrentMacroBook);
            }));
            BookViewModel book = Assert.Single(books);
            Assert.Equal("Valves", Assert.Single(ed.GetLibraryBooks()).Title);

            // Module.EditMoveToLibrary: the selection copied into the selected book as a stencil.
            ed.SelectShapes(ShapeOf(ed, a), ShapeOf(ed, b), wire);
            Assert.True(ed.CopyCanExecute);
            book.AddStencil("Pair");
            StencilData pair = Assert.Single(book.Stencils);
            Assert.Contains(pair.Stencil.Page.Shapes, sh => sh.Data is PackedAssociation);

            // LibView: the stencil's title edited in place, then the stencil deleted; the book renamed.
            book.Current = pair;
            pair.SetTitleEditMode(true);
            pair.NewTitle = "Pair of Pid";
            book.RenameStencil();
            Assert.Equal(("Pair of Pid", false), (pair.Title, pair.IsStencilNameEditing));
            book.DeleteStencil(pair);
            Assert.Empty(book.Book.stencils);
            ed.PushCommand(LibraryCmdCreator.RenameBook(ed, string.Format(S.CmdRenameBook, "Valves", "Pumps"), book, "Pumps", null));
            Assert.Equal("Pumps", book.Title);
            ed.Undo(2);
            Assert.Equal(("Valves", pair), (book.Title, book.Stencils.Single()));
            ed.Undo();
            Assert.Equal("Pair", pair.Title);
            ed.Redo();

            // Dropped on a page (DocView → Editor.AddStencil): new units with new ids, wired.
            ed.AddStencil(pair.Stencil, new _Point(100, 300));
            Assert.Equal(new ushort[] { 1, 2, 3, 4, 5 }, ed.Document.Chain.Tags.Select(t => t.ID));
            Assert.Equal(2, ed.Document.Chain.Associations.Count);
            ed.Undo();

            // LibraryViewModel.ImportBookCommand: the saved project opened, its book imported into
            // a project of the other template version.
            Document opened = Open(Save(ed, "Library"));
            // Right after a save the import still marks the project modified.
            Editor other = NewProject("1.1");
            Unit(other, "Task", 20, 20);
            other.Save();
            other.ImportBookLibrary(opened, Assert.Single(other.GetBooksImportLibrary(opened)));
            Assert.True(other.IsModified);
            MacroBook copy = Assert.IsType<MacroBook>(Assert.Single(other.GetLibraryBooks()));
            Assert.Equal(("Valves", "Pair of Pid"), (copy.Title, copy.stencils.Single().Title));
            Assert.All(copy.stencils[0].Page.Shapes.Select(sh => sh.Data).OfType<PackedTag>(),
                t => Assert.Contains(t.UnitType, other.Document.Data.Template.TemplTagTypes));

            // LibraryViewModel.DelBookCommand, undone.
            ed.PushCommand(LibraryCmdCreator.DelLibraryBook(ed, string.Format(S.CmdDelBook, book.Title), book, 0, null));
            Assert.Empty(ed.GetLibraryBooks());
            ed.Undo();
            Assert.Same(book.Book, Assert.Single(ed.GetLibraryBooks()));
        }

        /// <summary>What CreateMacroTemplCommand does (it takes and makes a Module).</summary>
        private static Document NewMacroTemplate(Editor main)
        {
            DatabaseService ds = main.DBService;
            TemplMacroTagType type = ds.BuildMacroTemplate();
            var defaults = new ListDefaults();
            List<TemplConstant> constants = ds.BuildMacroTemplateConstants(type);
            ds.BuildMacroTemplateDefaults(defaults, constants.Select(c => (CustomTemplProperty)c).ToList());
            type.TemplConstants.AddRange(constants);
            type.TemplInputs.AddRange(ds.BuildMacroTemplateInputs(type));
            type.TemplOutputs.AddRange(ds.BuildMacroTemplateOutputs(type));
            LogicChain chain = DatabaseService.CreateLogicChain();
            Document doc = main.Document.NewMacroDocument(main.Document.FullName, type, chain);
            doc.Pages.Add(new Page(doc, main.Document.Pages[0].Width, main.Document.Pages[0].Height, string.Format(S.PageDefaultName, 1)));
            ds.Data.Template.TemplTagTypes.Add(type);
            ds.Data.Template.Defaults.AddRange(defaults);
            ds.Data.MacroGroups.Add(chain);
            main.Document.CreateMacroTemplDocuments();
            main.Document.MacroTemplDocuments.Add(doc);
            return doc;
        }

        /// <summary>
        /// Module.ComputePasswordHash itself: private and reads no state, so it is called through a
        /// delegate closed over no instance (a Module cannot be made here).
        /// </summary>
        private static readonly Func<string, string> PasswordHash = (Func<string, string>)Delegate.CreateDelegate(typeof(Func<string, string>), null,
            typeof(Module).GetMethod("ComputePasswordHash", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic));

        [Fact]
        public void MacroTemplate_UsedLockedSavedReopenedImported()
        {
            Editor main = NewProject();
            Unit(main, "Task", 20, 20);
            Document macroDoc = NewMacroTemplate(main);
            var type = (TemplMacroTagType)macroDoc.Chain.MacroTagType;
            Assert.Equal((103, (byte)1, string.Format(DS.MacroLabelDefault, 1)), (type.Num, type.UserType, type.Label));
            Assert.Equal(new[] { type }, main.GetMacroTagTypes());

            // The template's module: an Editor over its document; a Pid placed inside, not the template itself.
            Editor tmpl = Over(macroDoc);
            Assert.False(tmpl.IsMainDoc);
            GenericTag inner = Unit(tmpl, "Pid", 100, 100);
            Assert.Same(inner, Assert.Single(macroDoc.Chain.Tags));
            Assert.DoesNotContain(inner, main.Document.Chain.Tags);
            tmpl.SelectShape(tmpl.DrawRectangle(300, 100, 60, 40));
            string hint = null;
            Assert.False(tmpl.CreateUnit_CanExecute(type, h => hint = h));
            Assert.Equal(string.Format(DS.DocumPartUsedError, type.Label), hint);

            // A unit of the template's type in the main project; its task constants are read-only in templates.
            GenericTag macroUnit = Unit(main, type.Label, 150, 20);
            Assert.True(main.IsMacroTypeUsed(type));
            Assert.Same(type, main.MacroTagSelected());
            Assert.Equal((true, false), (tmpl.CheckReadOnlyProperty(type.TemplConstants[0]), main.CheckReadOnlyProperty(type.TemplConstants[0])));

            // Module.SetLockPassword on the template's module, right after a save: only the hash is
            // kept, and no step; the project is marked modified.
            // SHA-256 of the length-prefixed UTF-8 (0x06 "s3cret"), hex pairs joined by '-'.
            string hash = PasswordHash("s3cret");
            Assert.Equal("24-1A-B3-A7-AB-C4-A0-2D-E0-8E-1D-D7-A4-0E-06-C5-D6-51-13-5F-59-7D-50-0C-89-CA-7D-AB-74-95-DA-B8", hash);
            int steps = tmpl.CommandStack.Size;
            tmpl.Save();
            tmpl.SetDocumentLockPassword(hash);
            Assert.Equal((true, steps), (tmpl.IsModified, tmpl.CommandStack.Size));

            // A stencil of the macro unit, so that importing its book brings the template along.
            main.PushCommand(LibraryCmdCreator.AddLibraryBook(main, "Macros", "Macros", null));
            main.SelectShape(ShapeOf(main, macroUnit));
            new BookViewModel(main, (MacroBook)main.GetLibraryBooks()[0], st => new object(), null).AddStencil("Block");

            // Module.FileSave writes the main document with its templates; opened again.
            Document back = Open(Save(main, "Macro"));
            Document backMacro = Assert.Single(back.MacroTemplDocuments);
            Assert.Same(back.Data.MacroGroups.Single(), backMacro.Chain);
            Assert.Equal((type.Label, 1), (backMacro.Chain.MacroTagType.Label, backMacro.Chain.Tags.Count));
            // Module.CheckAccessToMacroDoc compares hashes ordinally: a wrong password is refused, the right one opens.
            Assert.Equal(hash, backMacro.LockPassword);
            Assert.NotEqual(PasswordHash("S3cret"), backMacro.LockPassword);
            Assert.Equal(PasswordHash("s3cret"), backMacro.LockPassword);
            Assert.True(string.IsNullOrEmpty(back.LockPassword));

            // Another project imports the book: the template comes with its units and its lock.
            Editor other = NewProject();
            other.ImportBookLibrary(back, other.GetBooksImportLibrary(back).Single());
            var otherType = Assert.IsType<TemplMacroTagType>(other.Document.Data.Template.TemplTagTypes.Single(t => t.Label == type.Label));
            Document otherMacro = Assert.Single(other.Document.MacroTemplDocuments);
            Assert.Equal((otherType, hash), (otherMacro.Chain.MacroTagType, otherMacro.LockPassword));
            Assert.Equal(new[] { "Pid" }, otherMacro.Chain.Tags.Select(t => t.UnitType.Label));
            Assert.Same(otherType, ((PackedTag)other.GetLibraryBooks()[0].stencils[0].Page.Shapes.Single(sh => sh.Data is PackedTag).Data).UnitType);

            // Module.ResetLockPassword: the empty string means no lock.
            tmpl.SetDocumentLockPassword(string.Empty);
            Assert.True(string.IsNullOrEmpty(macroDoc.LockPassword));
        }

        [Fact]
        public void SaveMarksUnmodified_SaveAsGivesNewUniqueId_TheCopyOpens()
        {
            Editor ed = NewProject();
            GenericTag task = Unit(ed, "Task", 20, 20);
            string fn = Path.Combine(dir, "Main" + TypeStoragePresentation.DIADEM_EXTENSION);
            ed.Document.FullName = fn;
            using JsonStorage storage = JsonStorage.CreateNew(fn, dialogs, TypeStoragePresentation.GetStoragePresentation(fn));
            // Module.FileSave: a new version written, then Editor.Save records the saved step.
            ed.Document.UpdateVersion();
            storage.Save(ed.Document);
            ed.Save();
            Assert.False(ed.IsModified);
            ed.DrawRectangle(300, 300, 20, 20);
            Assert.True(ed.IsModified);
            ed.Undo();
            Assert.False(ed.IsModified);
            ed.Redo();
            Assert.True(ed.IsModified);
            (Guid id, uint version) = (ed.Document.UniqueId, ed.Document.VersionId);

            // Module.FileSaveAs after its dialog: written with an empty UniqueId and a new version,
            // then the open project's identity put back.
            string copy = Path.Combine(dir, "Copy" + TypeStoragePresentation.DIADEM_EXTENSION);
            using (JsonStorage other = JsonStorage.CreateNew(copy, null, TypeStoragePresentation.GetStoragePresentation(copy)))
            {
                ed.Document.UniqueId = Guid.Empty;
                ed.Document.UpdateVersion();
                other.SaveAs(ed.Document, copy);
                ed.Document.UniqueId = id;
                ed.Document.VersionId = version;
            }

            Document opened = Open(copy);
            Assert.NotEqual(id, opened.UniqueId);
            Assert.Equal((1u, copy), (opened.VersionId, opened.FullName));
            Assert.Equal(new[] { (task.ID, "Task") }, opened.Chain.Tags.Select(t => (t.ID, t.UnitType.Label)));
            Assert.Equal(2, opened.Pages[0].Shapes.Count);
            // The project itself stays locked by its own storage.
            Assert.Throws<IOException>(() => Open(fn));
        }

        [Fact]
        public void Rules_UnitCreationDeletionAndPaste()
        {
            Editor ed = NewProject();
            RectShape r1 = ed.DrawRectangle(20, 20, 80, 60);
            string hint = null;
            // Any unit but a task needs the task first: the message comes and nothing is made.
            ed.SelectShape(r1);
            int steps = ed.CommandStack.Size;
            ed.CreateUnit(Type(ed, "Pid"));
            Assert.Equal(new[] { S.MessageErrorTaskNotFind }, dialogs.Shown);
            Assert.Equal(((object)null, steps), (r1.Data, ed.CommandStack.Size));

            ed.CreateUnit(Type(ed, "Task"));
            var task = (GenericTag)r1.Data;
            Assert.False(ed.CreateUnit_CanExecute(Type(ed, "Pid"), h => hint = h));
            Assert.Equal(S.ShapeHasDataMessage, hint);
            // Task numbers follow on; the system unit is a singleton.
            GenericTag task2 = Unit(ed, "Task", 300, 20);
            Assert.Equal("1", Text(Const(ed, task2, "NumTask").Value));
            Unit(ed, "SystemCnfg", 450, 20);
            ed.SelectShape(ed.DrawRectangle(600, 20, 80, 60));
            Assert.False(ed.CreateUnit_CanExecute(Type(ed, "SystemCnfg"), h => hint = h));
            Assert.Equal(string.Format(DS.TagSingletonError, "SystemCnfg"), hint);

            // A wired unit deleted alone asks first: No keeps it, Yes takes its wire too. The wire's
            // input excludes the unit's setpoint, which comes back with its default.
            GenericTag a = Unit(ed, "Pid", 20, 200);
            GenericTag b = Unit(ed, "Pid", 200, 200);
            TemplParam set = Param(ed, b, "Set").TemplProperty as TemplParam;
            TemplInput input = Type(ed, "Pid").TemplInputs.Single(i => i.Label == "In");
            ed.Document.Data.Template.ViewCtrls.Single(v => v.OwnerTempl == input).CtrlString += "|X:[P:" + set.Num + "]";
            ConnShape wire = ed.DrawConnector(Pin(ed, a, "Out", false), Pin(ed, b, "In", true), null);
            Assert.DoesNotContain(ed.Document.Chain.Parameters, p => p.Tag == b && p.TemplProperty == set);
            ed.SelectShape(ShapeOf(ed, a));
            dialogs.Answers.Enqueue(ShowMessageResult.No);
            ed.Delete();
            Assert.Contains(a, ed.Document.Chain.Tags);
            dialogs.Answers.Enqueue(ShowMessageResult.Yes);
            ed.Delete();
            Assert.Equal(S.MessageWarningOperation, dialogs.Shown.Last());
            Assert.Equal((false, 0, false), (ed.Document.Chain.Tags.Contains(a), ed.Document.Chain.Associations.Count, ed.ActivePage.Shapes.Contains(wire)));
            Assert.Equal("50", Text(Param(ed, b, "Set").Value));
            ed.Undo();
            Assert.Same(wire.Data, Assert.Single(ed.Document.Chain.Associations));

            // The last task cannot go while other units remain.
            ed.SelectShape(ShapeOf(ed, task2));
            ed.Delete();
            ed.SelectShape(ShapeOf(ed, task));
            steps = ed.CommandStack.Current;
            ed.Delete();
            Assert.Equal((true, steps), (ed.Document.Chain.Tags.Contains(task), ed.CommandStack.Current));
            Assert.Equal(S.MessageErrorCannotDeleteTask, log.Errors.Last());

            // A fragment without a task is not pasted into a project that has none.
            ed.SelectShapes(ShapeOf(ed, a), ShapeOf(ed, b), wire);
            clipboard.Push(ed.Copy());
            Editor empty = NewProject();
            ModulePaste(empty);
            Assert.Equal((0, 0), (empty.Document.Chain.Tags.Count, empty.CommandStack.Size));
            Assert.Equal(('W', S.MessageWarningPasteCancel), log.Lines.Last());
            // Once it has its task, the fragment comes in with the units' constants.
            Unit(empty, "Task", 20, 20);
            empty.Unselect();
            ModulePaste(empty);
            Assert.Equal(new ushort[] { 1, 2, 3 }, empty.Document.Chain.Tags.Select(t => t.ID));
            Assert.Equal(ed.Document.Chain.Constants.Count(c => c.Tag == a), empty.Document.Chain.Constants.Count(c => c.Tag.ID == 2));
        }

        [Fact]
        public void Rules_PropertiesOrderPagesAndHistory()
        {
            Editor ed = NewProject();
            GenericTag task = Unit(ed, "Task", 20, 20);
            GenericTag pid = Unit(ed, "Pid", 150, 20);
            LogicChain chain = ed.Document.Chain;
            Constant mode = Const(ed, pid, "Mode");
            Constant gain = Const(ed, pid, "Gain");
            int steps = ed.CommandStack.Size;
            // An enum constant takes only listed values; an unchanged value or bad text is no step.
            ed.UpdateProperty(mode.TemplProperty, mode, "7");
            ed.UpdateProperty(gain.TemplProperty, gain, "1");
            ed.UpdateProperty(gain.TemplProperty, gain, "abc");
            Assert.Equal(steps, ed.CommandStack.Size);
            Assert.Equal(2, log.Errors.Count);
            Assert.Equal(string.Format(DS.ValueEnumError, "7"), log.Errors[0]);
            ed.UpdateProperty(mode.TemplProperty, mode, "1");
            Assert.Equal("1", Text(mode.Value));
            // A constant deleted (0 is within its limits) and put back by undo.
            ed.DeleteProperty(gain.TemplProperty, gain);
            Assert.DoesNotContain(gain, chain.Constants);
            ed.Undo();
            Assert.Contains(gain, chain.Constants);

            // Tag order: zero, text and the same order are no steps.
            steps = ed.CommandStack.Size;
            ed.ChangeTagOrder(pid, "0");
            ed.ChangeTagOrder(pid, "x");
            ed.ChangeTagOrder(pid, " 2 ");
            Assert.Equal(steps, ed.CommandStack.Size);
            Assert.Equal(S.NullTagOrderError, log.Errors[2]);

            // Pages: no blank or repeated name; a page holding units is not deleted.
            ed.RenameActivePage("  ");
            ed.RenameActivePage(ed.ActivePage.Name);
            Assert.Equal(steps, ed.CommandStack.Size);
            Assert.Equal(new[] { S.RenamePageEmptyError, string.Format(S.RemanePageDoubleError, ed.ActivePage.Name) }, log.Errors.Skip(4));
            ed.AddPage(800, 600, "Second");
            ed.ActivePage = ed.Document.Pages[0];
            Assert.False(ed.DeletePageCanExecute);

            // History: plain steps redo in a project whose first commands made its system unit;
            // an undo reaching back past a deleted system unit while another exists is refused.
            Editor h = NewProject();
            RectShape forSystem = h.DrawRectangle(20, 20, 80, 60);
            h.SelectShape(h.DrawRectangle(150, 20, 80, 60));
            h.CreateUnit(Type(h, "Task"));
            h.SelectShape(forSystem);
            h.CreateUnit(Type(h, "SystemCnfg"));
            for (int i = 0; i < 8; i++)
                h.DrawRectangle(300 + i * 30, 20, 20, 20);
            h.Undo(4);
            Assert.True(h.CanRedo(4));
            h.Redo(4);
            Assert.False(h.CanRedo(1));
            h.SelectShape(forSystem);
            h.Delete();
            Unit(h, "SystemCnfg", 450, 20);
            Assert.True(h.CanUndo(2));
            Assert.False(h.CanUndo(3));
        }
    }
}
