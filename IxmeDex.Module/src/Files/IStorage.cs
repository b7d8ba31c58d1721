/*
 * Contract for a document store that opens, saves, saves under a new name and closes.
 */
using IxmeDex.DOM;

namespace IxmeDex.Files
{
    public interface IStorage
    {
        string Title { get; }
        string FileName { get; }
        Document Open();
        void Save(Document document);
        void SaveAs(Document document, string filename);
        void Close();
    }
}
