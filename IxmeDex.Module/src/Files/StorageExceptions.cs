/*
 * Two exceptions for storage files, each building its message by formatting the given file name
 * into a text from the Strings resource.
 */
using System;
using IxmeDex.DOM.Culture;

namespace IxmeDex.Files
{
    public class StorageFileNotExistsException : Exception
    {
        public StorageFileNotExistsException(string filename) 
            : base(string.Format(Strings.FileNotExists, filename))
        { }
    }

    public class StorageFileNotLockedExeption : Exception
    {
        public StorageFileNotLockedExeption(string filename) 
            : base(string.Format(Strings.FileNotExists, filename))
        { }
    }
}
