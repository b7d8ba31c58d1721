/*
 * Stores text as a plain zip file with one entry named after the file, and reads the text of that
 * entry back.
 */
using System.IO;
using System.IO.Compression;

namespace IxmeDex.Files
{
    public class ZipStoragePresentation : IStoragePresentation
    {
        public void Write(string fileName, string contents)
        {
            // The using blocks close the writer, the archive and the file stream in that order, so
            // the entry is flushed before the archive writes its directory.
            using (FileStream fileStream = new FileStream(fileName, FileMode.Create))
            using (var archive = new ZipArchive(fileStream, ZipArchiveMode.Create))
            using (StreamWriter writer = new StreamWriter(archive.CreateEntry(Path.GetFileName(fileName)).Open()))
            {
                writer.Write(contents);
            }
        }

        public string Read(string fileName)
        {
            string result = string.Empty;
            using (FileStream fileStream = new FileStream(fileName, FileMode.Open))
            using (var archive = new ZipArchive(fileStream, ZipArchiveMode.Read))
            using (StreamReader reader = new StreamReader((archive.GetEntry(Path.GetFileName(fileName)) ?? archive.Entries[0]).Open()))
            {
                result = reader.ReadToEnd(); 
            }

            return result;
        }
    }
}
