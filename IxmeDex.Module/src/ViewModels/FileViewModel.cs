/*
 * Wraps a project file path together with its author and comment for display in file lists. The
 * constructor reads the file's last write time once, storing it as a date-and-time string, or
 * stores a localized "not found" text and sets IsNotExists when the file is absent. Both
 * comparison methods turn that string back into a DateTime, so lists sort newest first and missing
 * files go to the end.
 */
using IxmeDex.Culture;
using System;
using System.Collections;
using System.IO;

namespace IxmeDex.ViewModels
{
    public class FileViewModel : IComparer, IComparable
	{
        /// <summary>
        /// Throws only for a null or empty path. The name and directory are split off with Path,
        /// and the timestamp is taken once here and never refreshed.
        /// </summary>
        public FileViewModel(string fileFullName, string author, string comment)
        {
            if (string.IsNullOrEmpty(fileFullName)) throw new ArgumentNullException(nameof(fileFullName));
            
            Source = fileFullName;
            ProjectName = Path.GetFileName(Source);
            ProjectPath = Path.GetDirectoryName(Source);
            ProjectAuthor = author;
            ProjectComment = comment;
            if (File.Exists(Source))
            {
                var fi = new FileInfo(Source);
                // The short date and long time are joined with one space in the current culture,
                // so that Convert.ToDateTime in SortDate can parse the text back in the same
                // culture.
                LastChange = string.Concat(fi.LastWriteTime.ToShortDateString(), " ", fi.LastWriteTime.ToLongTimeString());
                IsNotExists = false;
            }
            else 
            {
                LastChange = Strings.FileNotExistsInfo;
                IsNotExists = true;
            }

        }

        public string Source { get; }

        public string ProjectName { get; }

        public string ProjectPath { get; }

        public string LastChange { get; }

        public string ProjectAuthor { get; }

        public string ProjectComment { get; }

        public bool IsNotExists { get; }
        /// <summary>
        /// Arguments are reversed (y before x) to sort in descending order. A missing file
        /// sorts as the earliest date.
        /// </summary>
        public int Compare(object x, object y)
        {
            var y1 = y as FileViewModel;
            var x1 = x as FileViewModel;
            return SortDate(y1).CompareTo(SortDate(x1));
        }

        /// <summary>
        /// A missing file has no parseable LastChange, so it maps to DateTime.MinValue and compares
        /// as older than any real file.
        /// </summary>
        private static DateTime SortDate(FileViewModel file)
        {
            return file.IsNotExists ? DateTime.MinValue : Convert.ToDateTime(file.LastChange);
        }

        /// <summary>
        /// Puts the argument before this instance, so sorting with the default comparer also gives
        /// descending dates, the same order as Compare.
        /// </summary>
        public int CompareTo(object obj)
        {
            return SortDate(obj as FileViewModel).CompareTo(SortDate(this));
        }
    }
}
