/*
 * Holds the settings for creating a new file: a data repository, grid and page sizes, and the file
 * name, author and comment.
 */
using IxmeDex.DbAccess;

namespace IxmeDex.Files
{
    public class FileNewOptions
    {
        public DataRepository Data { get; set; }
        public int GridStep { get; set; }
        public int PageWidth { get; set; }
        public int PageHeight { get; set; }

        public string Filename { get; set; }
        public string Author { get; set; }
        public string Comment { get; set; }
    }
}
