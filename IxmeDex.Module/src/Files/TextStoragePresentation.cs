/*
 * Stores contents as a plain text file, overwriting any existing file, and reads the whole file
 * back as one string.
 */
using System.IO;

namespace IxmeDex.Files
{
    public class TextStoragePresentation : IStoragePresentation
    {
        public void Write(string fileName, string contents)
        {
            File.WriteAllText(fileName, contents);
        }

        public string Read(string fileName)
        {
            return File.ReadAllText(fileName);
        }
    }
}
