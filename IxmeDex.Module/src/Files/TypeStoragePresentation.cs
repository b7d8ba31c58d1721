/*
 * Maps a project file name to a file type by its extension, then picks the storage presentation
 * for that type.
 */
using System;
using System.IO;

namespace IxmeDex.Files
{
    public class TypeStoragePresentation
    {
        public static string DIADEM_EXTENSION = ".dlgx";
        public static string DIADEM_BAK_EXTENSION = ".~dlgx";
        /// <summary>
        /// Built once from DIADEM_EXTENSION when the type is initialized, so a later change to that
        /// field does not update this pattern.
        /// </summary>
        public static string DIADEM_FILE_TEMPLATE = "*" + DIADEM_EXTENSION;

        public static ProjectFilesType GetFileType(string fullProjectName)
        {
            // Path.GetExtension takes the text from the last dot, so "plan.~dlgx" gives ".~dlgx";
            // both comparisons ignore case.
            if (Path.GetExtension(fullProjectName).Equals(DIADEM_EXTENSION, StringComparison.OrdinalIgnoreCase))
                return ProjectFilesType.IxmeDex;
            
            if (Path.GetExtension(fullProjectName).Equals(DIADEM_BAK_EXTENSION, StringComparison.OrdinalIgnoreCase))
                return ProjectFilesType.IxmeDexBak;

            return ProjectFilesType.Unknown;
        }

        public static IStoragePresentation GetStoragePresentation(string fullProjectName)
        {
            // Both the main and the backup extension get the encrypted zip presentation, and any
            // other name gets null.
            if(GetFileType(fullProjectName) == ProjectFilesType.IxmeDex 
                || GetFileType(fullProjectName) == ProjectFilesType.IxmeDexBak)
                return new ZipCrStoragePresentation();

            return null;
        }
    }
}
