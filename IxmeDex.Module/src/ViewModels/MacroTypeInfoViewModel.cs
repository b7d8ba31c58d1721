/*
 * Builds a read-only list of every place a given macro template type is used, for an info window
 * titled with that type's label. The constructor scans three sources in order (the main document's
 * pages, the pages of each macro template document, and the stencils of each library book) and
 * adds one row per matching shape. A single counter numbers the rows across all three sources.
 */
using Microsoft.Win32;

using System;
using System.Collections.ObjectModel;

using IxmeDex.DbAccess;
using Drawio;
using Drawio.Stencils;
using IxmeDex.Culture;

namespace IxmeDex.ViewModels
{
    /// <summary>
    /// Plain row data with no change notification; the values are set once when a row is created.
    /// </summary>
    public class MacroTypeRefViewModel
    {
        public uint Num { get; set; }

        public string DocumentName { get; set; }
        public string PageName { get; set; }
        public string ElementLabel { get; set; }
    }

    public class MacroTypeInfoViewModel : ViewModel
	{
        private readonly TemplMacroTagType templMacro;

        public string WindowTitle => string.Format(Strings.MacroTypeInfoTitleWindow, templMacro.Label);

        public ObservableCollection<MacroTypeRefViewModel> MacroReferences { get; } = new ObservableCollection<MacroTypeRefViewModel>();

        public MacroTypeInfoViewModel(Module module, TemplMacroTagType templMacro)
        {
            this.templMacro = templMacro ?? throw new ArgumentNullException(nameof(templMacro));
            // Row numbers start at 1 and continue across sources; for example, two hits in the
            // main document and one in the library give Num 1, 2 and 3.
            uint i = 1;
            // Просмотреть основной документ, проверить использование типа
            foreach (Page page in module.Document.Pages)
            {
                foreach (Shape shape in page.Shapes)
                {
                    // A shape matches when its Data is a GenericTag whose UnitType equals the
                    // inspected type; the element text combines that type's label and the tag ID.
                    if (shape.Data != null && shape.Data is GenericTag && (shape.Data as GenericTag).UnitType.Equals(this.templMacro))
                    {
                        MacroReferences.Add(new MacroTypeRefViewModel()
                        {
                            Num = i++,
                            DocumentName = Strings.MainText,
                            PageName = page.Name,
                            ElementLabel = string.Format(Strings.ElementFormat,
                                                                (shape.Data as GenericTag).UnitType.Label,
                                                                (shape.Data as GenericTag).ID),
                        });
                    }
                }
            }
            // Просмотреть документы макрошаблонов, проверить использование типа
            foreach (DOM.Document document in module.Document.MacroTemplDocuments)
            {
                foreach (Page page in document.Pages)
                {
                    foreach (Shape shape in page.Shapes)
                    {
                        if (shape.Data != null && shape.Data is GenericTag && (shape.Data as GenericTag).UnitType.Equals(this.templMacro))
                        {
                            // For macro template documents, the document name is formatted from
                            // the label of document.Chain.MacroTagType.
                            MacroReferences.Add(new MacroTypeRefViewModel()
                            {
                                Num = i++,
                                DocumentName = string.Format(Strings.MacroTemplateText, document.Chain.MacroTagType.Label),
                                PageName = page.Name,
                                ElementLabel = string.Format(Strings.ElementFormat,
                                                                   (shape.Data as GenericTag).UnitType.Label,
                                                                   (shape.Data as GenericTag).ID),
                            });
                        }
                    }
                }
            }
            // Просмотреть библиотеку, проверить использование типа
            foreach (Book book in module.Document.Library.books)
            {
                foreach (Stencil stencil in book.stencils)
                {
                    foreach (Shape shape in stencil.Page.Shapes)
                    {
                        // Library stencils are matched on DOM.PackedTag instead of GenericTag; in
                        // these rows PageName holds the book title and ElementLabel holds the
                        // stencil title.
                        if (shape.Data != null && shape.Data is DOM.PackedTag && (shape.Data as DOM.PackedTag).UnitType.Equals(this.templMacro))
                        {
                            MacroReferences.Add(new MacroTypeRefViewModel()
                            {
                                Num = i++,
                                DocumentName = Strings.LibraryText,
                                PageName = book.Title,
                                ElementLabel = stencil.Title,
                            });
                        }
                    }
                }
            }
        }

    }
}
