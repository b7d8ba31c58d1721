/*
 * Saves and loads a DOM.Document as XML through a DataContractSerializer tied to one file path.
 * Instances come only from CreateNew, which requires the file to be absent, or from
 * CreateExisting, which requires it to exist. Save and Open use the stored path, and SaveAs
 * replaces that path for later calls.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using IxmeDex.DOM.Culture;

namespace IxmeDex.Files
{
    class XmlStorage : IStorage
    {
        private string filename;
        public string FileName => filename; 

        private readonly DataContractSerializer serializer = new DataContractSerializer(typeof(DOM.Document));

        private XmlStorage(string filename)
        {
            this.filename = filename;
        }

        public string Title => Path.GetFileName(filename);

        public static XmlStorage CreateNew(string filename)
        {
            // Null and empty names both raise ArgumentNullException.
            if (string.IsNullOrEmpty(filename)) throw new ArgumentNullException(nameof(filename));
            if (File.Exists(filename))
                throw new ArgumentException(string.Format(Strings.FileExists, filename));

            return new XmlStorage(filename);
        }

        public static XmlStorage CreateExisting(string filename)
        {
            if (string.IsNullOrEmpty(filename)) throw new ArgumentNullException(nameof(filename));
            if (!File.Exists(filename))
                throw new ArgumentException(string.Format(Strings.FileNotExists, filename));

            return new XmlStorage(filename);
        }

        public void Save(DOM.Document document)
        {
            // The document's own Save step runs before serialization, and File.Create then
            // truncates any existing file.
            document.Save();
            using (Stream file = File.Create(filename))
                this.serializer.WriteObject(file, document);
        }

        public void SaveAs(DOM.Document document, string filename)
        {
            // The new path is kept without an existence check, so Title and later Save calls use
            // it.
            this.filename = filename;
            Save(document);
        }

        public DOM.Document Open()
        {
            using (Stream file = File.OpenRead(filename))
                return (DOM.Document)this.serializer.ReadObject(file);
        }

        /// <summary>
        /// Each method closes its own stream, so nothing stays open between calls.
        /// </summary>
        public void Close()
        {}
    }
}
