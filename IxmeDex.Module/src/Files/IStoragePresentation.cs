/*
 * Contract for writing and reading whole text contents by file name.
 */
namespace IxmeDex.Files
{
    public interface IStoragePresentation
    {
        void Write(string fileName, string contents);
        string Read(string fileName);
    }
}
