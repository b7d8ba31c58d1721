using Drawio;
using Drawio.Stencils;

namespace IxmeDex.ViewModels
{
    /// <summary>
    /// Книга-заместитель "Все книги" в списке импорта: её выбор означает импорт всей библиотеки.
    /// </summary>
    public class VirtualBook : Book
    {
        public VirtualBook() : base(new Drawing(0) { Name = Culture.Strings.AllBooksCaption })
        {
        }
    }
}
