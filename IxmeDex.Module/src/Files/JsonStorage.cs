/*
 * Saves a DOM.Document as indented JSON through an IStoragePresentation and reads it back. After a
 * successful Save or Open, it holds an exclusive FileStream on the path until Close or Dispose.
 * Save, SaveAs and Open each build the same converter list and serializer settings, so any file
 * written here can be parsed again by Open. Open checks the document's stored hash before it takes
 * the lock. The static helpers read and write the repository, manifest and English dictionary
 * files in JSON under ManifestPath, and none of them touch instance state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using IxmeDex.Core;
using IxmeDex.DbAccess;
using IxmeDex.DOM.Culture;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace IxmeDex.Files
{
    /// <summary>
    /// Provides data storage in a JSON text file.
    /// </summary>
    public class JsonStorage : IStorage, IDisposable
    {
        // Maintains an exclusive lock on the file until saved (or process closed)
        private FileStream file = null;
        /// <summary>
        /// Optional: the constructor accepts null here, and Open only uses it through a
        /// null-conditional call, so a hash failure still throws even when no dialog can be shown.
        /// </summary>
        private IDialogService dialogService;
        /// <summary>
        /// Required: it does the actual reading and writing of the text for FileName, and the
        /// constructor throws ArgumentNullException if it is null.
        /// </summary>
        private readonly IStoragePresentation storagePresentation;

        
        /// <summary>
        /// The full path of the file this storage is using for data storage. Can be changed at runtime with SaveAs.
        /// </summary>
        public string FileName { get; private set; }
        /// <summary>
        /// The name of the file this storage is using, without the directory path.
        /// </summary>
        public string Title { get { return Path.GetFileName(this.FileName); } }
        /// <summary>
        /// Creates a new JsonStorage file handler that creates a new file.
        /// </summary>
        /// <param name="filename">The full path of the file to create and use for storage.</param>
        /// <returns>A new JsonStorage instance.</returns>
        /// <exception cref="System.ArgumentException"></exception>
        public static JsonStorage CreateNew(string filename, IDialogService dialogService, IStoragePresentation storagePresentation)
        {
            // ArgumentNullException derives from ArgumentException, so callers catching
            // ArgumentException see both the empty-name case and the file-exists case.
            if (string.IsNullOrEmpty(filename)) throw new ArgumentNullException("filename");
            if (File.Exists(filename)) throw new ArgumentException(string.Format(Strings.FileExists, filename));
            return new JsonStorage(filename, dialogService, storagePresentation);
        }
        /// <summary>
        /// Creates a new JsonStorage file handler that uses an existing file.
        /// </summary>
        /// <param name="filename">The full path of the file to use for storage. Must already exist.</param>
        /// <returns>A new JsonStorage instance.</returns>
        /// <exception cref="IxmeDex.Files.StorageFileNotExistsException"></exception>
        public static JsonStorage CreateExisting(string filename, IDialogService dialogService, IStoragePresentation storagePresentation)
        {
            // Open later reads this same path, so requiring the file here makes the missing-file
            // failure a StorageFileNotExistsException instead of a read error.
            if (string.IsNullOrEmpty(filename)) throw new ArgumentNullException("filename");
            if (!File.Exists(filename)) throw new StorageFileNotExistsException(filename);
            return new JsonStorage(filename, dialogService, storagePresentation);
        }
        /// <summary>
        /// Both factories validate the path before calling this constructor. The constructor itself
        /// only stores the dependencies and does not touch the file system, so no lock exists until
        /// Save or Open.
        /// </summary>
        private JsonStorage(string filename, IDialogService dialogService, IStoragePresentation storagePresentation)
        {
            this.FileName = filename;
            this.storagePresentation = storagePresentation ?? throw new ArgumentNullException(nameof(storagePresentation));
            this.dialogService = dialogService;
        }
        /// <summary>
        /// Save the given DOM Document object to file, overwriting any existing content in the file.
        /// </summary>
        /// <param name="document">The DOM Document object to save.</param>
        public void Save(DOM.Document document)
        {
            // set signature
            document.Save();

            // Both Templ converters share one new TemplDatabaseService per call. Open builds the
            // identical list, so values written by these converters are read back by their
            // matching counterparts.
            JsonConverterCollection converters = new JsonConverterCollection();
            TemplDatabaseService dbServ = new TemplDatabaseService();

            converters.Add(new DOM.TemplConstantTypeConverter(dbServ));
            converters.Add(new DOM.TemplValueTypeConverter(dbServ));
            converters.Add(new DOM.ConstantValueConverter());
            converters.Add(new DOM.DataValueConverter());

            // PreserveReferencesHandling.Objects writes $id/$ref markers, so an object reached
            // twice is stored once and restored as one shared instance. TypeNameHandling.Auto adds
            // $type only where the runtime type differs from the declared type. Null properties
            // are omitted from the output entirely.
            string serialized = Newtonsoft.Json.JsonConvert.SerializeObject(
                document,
                Newtonsoft.Json.Formatting.Indented,
                new Newtonsoft.Json.JsonSerializerSettings
                {
                    PreserveReferencesHandling = Newtonsoft.Json.PreserveReferencesHandling.Objects, 
                    TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Auto,
                    Converters = converters,
                    SerializationBinder = new TypesBinder(),
                    NullValueHandling = NullValueHandling.Ignore,
                    MaxDepth = 1000
                });


            // If existing FileStream instance open, close it
            if (this.file != null)
            {
                // The held stream was opened with FileShare.None, so it is released before the
                // path is written again. The field is not cleared, so later saves close an already
                // closed stream, which FileStream allows.
                Close();
            }

            // Write out the file
            storagePresentation.Write(FileName, serialized);
            // create new FileStream instance to keep file locked until next save or process closed
            try
            {
                // LockFile opens with FileMode.Open, so it succeeds only if the write above left a
                // file at FileName.
                LockFile();
            }
            catch
            {
                // Any failure to reopen the file is reported the same way, even though the content
                // has already been written at this point.
                throw new StorageFileNotLockedExeption(FileName);
            }
        }
        /// <summary>
        /// Saves the given DOM Document object to a new file, leaving the existing file untouched.
        /// </summary>
        /// <param name="document">The DOM Document object to save.</param>
        /// <param name="filename">The full path of the file to save the DOM Document to.</param>
        public void SaveAs(DOM.Document document, string filename)
        {
            // set new output file name
            FileName = filename;
            // FileName has already been switched above, so if serialization or the write below
            // throws, the instance still points at the new path. Unlike Save, this path neither
            // closes the current stream nor takes a new lock.
            JsonConverterCollection converters = new JsonConverterCollection();
            TemplDatabaseService dbServ = new TemplDatabaseService();

            converters.Add(new DOM.TemplConstantTypeConverter(dbServ));
            converters.Add(new DOM.TemplValueTypeConverter(dbServ));
            converters.Add(new DOM.ConstantValueConverter());
            converters.Add(new DOM.DataValueConverter());

            // These settings match Save's and Open's, so the new file can be reopened with Open.
            string serialized = Newtonsoft.Json.JsonConvert.SerializeObject(
                document,
                Newtonsoft.Json.Formatting.Indented,
                new Newtonsoft.Json.JsonSerializerSettings
                {
                    PreserveReferencesHandling = Newtonsoft.Json.PreserveReferencesHandling.Objects,
                    TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Auto,
                    Converters = converters,
                    SerializationBinder = new TypesBinder(),
                    NullValueHandling = NullValueHandling.Ignore,
                    MaxDepth = 1000
                });

            // Write out the file
            storagePresentation.Write(FileName, serialized);
        }
        /// <summary>
        /// Parses the DOM Document object from storage.
        /// </summary>
        /// <returns>A DOM Document object.</returns>
        /// <exception cref="System.Exception"></exception>
        public DOM.Document Open()
        {
            // Converters and settings mirror Save. Reading with different settings would leave the
            // $id/$ref and $type markers unresolved.
            JsonConverterCollection converters = new JsonConverterCollection();
            TemplDatabaseService dbServ = new TemplDatabaseService();

            converters.Add(new DOM.TemplConstantTypeConverter(dbServ));
            converters.Add(new DOM.TemplValueTypeConverter(dbServ));
            converters.Add(new DOM.ConstantValueConverter());
            converters.Add(new DOM.DataValueConverter());

            // MaxDepth makes the reader throw once nesting goes deeper than 1000 levels. The text
            // comes from storagePresentation, not from the locked FileStream.
            DOM.Document document = Newtonsoft.Json.JsonConvert.DeserializeObject<DOM.Document>(
                storagePresentation.Read(FileName),
                new Newtonsoft.Json.JsonSerializerSettings
                {
                    PreserveReferencesHandling = Newtonsoft.Json.PreserveReferencesHandling.Objects,
                    TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Auto,
                    Converters = converters,
                    SerializationBinder = new TypesBinder(),
                    NullValueHandling = NullValueHandling.Ignore,
                    MaxDepth = 1000
                });
            // The hash is recomputed from the loaded Template and DeviceInfo and compared with the
            // value stored in DeviceInfo.Hash. If Data or DeviceInfo is missing from the JSON,
            // this line fails before the comparison.
            string newHash = TemplStreamOperation.ComputeHash(document.Data.Template, document.Data.DeviceInfo);
            if (!newHash.Equals(document.Data.DeviceInfo.Hash))
            {
                string hashCorrupt = Strings.FileHashCorrupt;
                // The message is shown before the exception is thrown, and both use the same text.
                // When dialogService is null, only the exception surfaces.
                this.dialogService?.ShowMessage(hashCorrupt, ShowBoxButton.OK,ShowBoxImage.Stop);
                throw new Exception(hashCorrupt);
            }

            // The lock is taken only after the hash check passes, so a rejected file is left
            // unlocked. RestoreOnLoad then runs on a document whose file is already held.
            LockFile();
            document.RestoreOnLoad();
            // FullName is set from this storage's path, not from anything in the JSON, so a file
            // that was copied or renamed reports its current location.
            document.FullName = FileName;
            return document;
        }
        /// <summary>
        /// Locks the data file for exclusive access.
        /// </summary>
        private void LockFile()
        {
            // grab an exclusive lock on the output file.
            this.file = new FileStream(FileName, FileMode.Open,FileAccess.ReadWrite, FileShare.None);
        }
        /// <summary>
        /// Releases the exclusive lock on the data file without any other actions.
        /// </summary>
        public void Close()
        {
            // The field is left set, so Save's null check still triggers Close on later saves.
            // Open reassigns it in LockFile without closing the previous stream first.
            this.file?.Close();
        }

        /// <summary>
        /// The path is built as ManifestPath, delimiter, DeviceType, delimiter, Version plus
        /// ".cfg". For example, "m", "/", "X1", "2" gives "m/X1/2.cfg". The result is handed to
        /// databaseService rather than returned.
        /// </summary>
        public static void LoadRepository(TemplDatabaseService databaseService, string ManifestPath, DeviceInfoCfg DevCfg,string pathDelim)
        {
            JsonSerializer serializer = new JsonSerializer();
            using (StreamReader sr = new StreamReader(String.Format("{0}{1}{2}{3}{4}.cfg", ManifestPath, pathDelim, DevCfg.DeviceType, pathDelim, DevCfg.Version)))
            {
                using (JsonTextReader reader = new JsonTextReader(sr))
                {
                    serializer.PreserveReferencesHandling = PreserveReferencesHandling.Objects;
                    serializer.Converters.Add(new DOM.TemplConstantTypeConverter(databaseService));
                    serializer.Converters.Add(new DOM.TemplValueTypeConverter(databaseService));
                    // The two Templ converters are bound to the same databaseService that receives
                    // the result, so both the lookups during reading and the final repository use
                    // one service.
                    TemplDataRepository templData = (TemplDataRepository)serializer.Deserialize(sr, typeof(TemplDataRepository));
                    databaseService.SetTemplDataRepository(templData);
                }
            }
        }

        /// <summary>
        /// Writes to the same path pattern LoadRepository reads, with the same reference handling
        /// and converters. StreamWriter creates or overwrites the file.
        /// </summary>
        public static void SaveRepository(TemplDatabaseService databaseService, string ManifestPath,
            DeviceInfoCfg DeviceCfg, string pathDelim)
        {
            JsonSerializer serializer = new JsonSerializer();
            using (StreamWriter sw = new StreamWriter(String.Format("{0}{1}{2}{3}{4}.cfg", ManifestPath, pathDelim, DeviceCfg.DeviceType, pathDelim, DeviceCfg.Version)))
            {
                using (JsonTextWriter writer = new JsonTextWriter(sw))
                {
                    serializer.Formatting = Formatting.Indented;
                    serializer.PreserveReferencesHandling = PreserveReferencesHandling.Objects;
                    serializer.Converters.Add(new DOM.TemplConstantTypeConverter(databaseService));
                    serializer.Converters.Add(new DOM.TemplValueTypeConverter(databaseService));
                    serializer.Serialize(writer, databaseService.TemplData);
                }
            }
        }

        /// <summary>
        /// The manifest path is just ManifestPath, the delimiter and ManifestName. For example,
        /// "m", "/", "list.json" gives "m/list.json".
        /// </summary>
        public static List<DeviceInfoCfg> LoadManifest(string ManifestPath, string ManifestName, string pathDelim)
        {
            JsonSerializer serializer = new JsonSerializer();
            using (StreamReader sr = new StreamReader(String.Format("{0}{1}{2}", ManifestPath, pathDelim, ManifestName)))
            {
                using (JsonTextReader reader = new JsonTextReader(sr))
                {
                    serializer.PreserveReferencesHandling = PreserveReferencesHandling.Objects;
                    return (List<DeviceInfoCfg>)serializer.Deserialize(sr, typeof(List<DeviceInfoCfg>));
                }
            }
        }

        /// <summary>
        /// Uses the same path construction as LoadManifest and overwrites any existing manifest.
        /// </summary>
        public static void SaveManifest(List<DeviceInfoCfg> ListDevicesCfg, string ManifestPath, string ManifestName,
            string pathDelim)
        {
            JsonSerializer serializer = new JsonSerializer();
            using (StreamWriter sw = new StreamWriter(String.Format("{0}{1}{2}", ManifestPath, pathDelim, ManifestName)))
            {
                using (JsonTextWriter writer = new JsonTextWriter(sw))
                {
                    serializer.Formatting = Formatting.Indented;
                    serializer.PreserveReferencesHandling = PreserveReferencesHandling.Objects;
                    serializer.Serialize(writer, ListDevicesCfg);
                }
            }
        }

        /// <summary>
        /// Reads the source file as UTF-8, one line at a time. Each trimmed line that yields
        /// exactly one source;target pair becomes a TemplNameTranslate entry. All other lines are
        /// skipped without error.
        /// </summary>
        public static void SaveEnglishDictionary(DeviceInfoCfg deviceCfg, string ManifestPath, string sorceLangFile,
            string pathDelim)
        {
            TemplDataLanguage dataLanguage = new TemplDataLanguage();
            dataLanguage.Names = new List<TemplNameTranslate>();

            using (var streamReader = new StreamReader(sorceLangFile, Encoding.UTF8))
            {
                string line;
                while ((line = streamReader.ReadLine()) != null)
                {
                    line = line.Trim();
                    // Each side must be at least one character and may contain spaces but no tab,
                    // line-break character or semicolon. "Open;Offen" gives one match with source
                    // "Open" and target "Offen". "a;b<TAB>c;d" gives two matches and is skipped.
                    // "a;" gives none.
                    Regex regex = new Regex(@"(?<source>[^\f\n\r\t\v\;]+)\;{1}(?<target>[^\f\n\r\t\v\;]+)");
                    MatchCollection matchCollection = regex.Matches(line);

                    if (matchCollection.Count == 1)
                    {
                        if (matchCollection[0].Groups["source"] != null && matchCollection[0].Groups["target"] != null)
                        {
                            dataLanguage.Names.Add(new TemplNameTranslate()
                            { SourceName = matchCollection[0].Groups["source"].Value, 
                              TargetName = matchCollection[0].Groups["target"].Value });
                        }
                    }
                }
            }

            // The hash is computed after every line is read, so it is serialized along with the
            // names it covers.
            dataLanguage.Hash = TemplStreamOperation.ComputeLanguageHash(dataLanguage);

            JsonSerializer serializer = new JsonSerializer();
            // Same naming as the repository file but with an ".en" extension. For example, "m",
            // "/", "X1", "2" gives "m/X1/2.en".
            using (StreamWriter sw = new StreamWriter(String.Format("{0}{1}{2}{3}{4}.en", ManifestPath, pathDelim, deviceCfg.DeviceType, pathDelim, deviceCfg.Version)))
            {
                using (JsonTextWriter writer = new JsonTextWriter(sw))
                {
                    serializer.Formatting = Formatting.Indented;
                    serializer.PreserveReferencesHandling = PreserveReferencesHandling.Objects;
                    serializer.Serialize(writer, dataLanguage);
                }
            }
        }

        /// <summary>
        /// Reads the file written by SaveEnglishDictionary. The Hash field is returned as stored
        /// and is not recomputed here.
        /// </summary>
        public static TemplDataLanguage LoadEnglishDictionary(DeviceInfoCfg DevCfg, string ManifestPath, string pathDelim)
        {
            JsonSerializer serializer = new JsonSerializer();
            using (StreamReader sr = new StreamReader(String.Format("{0}{1}{2}{3}{4}.en", ManifestPath, pathDelim, DevCfg.DeviceType, pathDelim, DevCfg.Version)))
            {
                using (JsonTextReader reader = new JsonTextReader(sr))
                {
                    serializer.PreserveReferencesHandling = PreserveReferencesHandling.Objects;
                    return (TemplDataLanguage)serializer.Deserialize(sr, typeof(TemplDataLanguage));
                }
            }
        }

        #region IDisposable Support
        /// <summary>
        /// Guards against repeated Dispose calls, so a second call does nothing.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Only the managed FileStream is released, and only when called from Dispose(), so the
        /// disposing=false path has nothing to free.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Dispose Managed file lock
                    this.file?.Dispose();
                }

                disposed = true;
            }
        }

        public void Dispose()
        {
            // Releasing the stream here drops the exclusive lock, just as Close does.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }

}
