/*
 * Defines the serializable drawing document, which holds authoring details, a version identity, a
 * data repository, a logic chain and a macro library, along with thin macro subclasses of library,
 * book and stencil. NewMacroDocument builds child documents that share the parent's data
 * repository and library object.
 */
using IxmeDex.DbAccess;
using Drawio;
using Drawio.Shapes;
using IxmeDex.Core;
using IxmeDex.DOM.Culture;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Newtonsoft.Json;
using IxmeDex.DbAccess;
using Drawio.Shapes;
using Drawio;
using Drawio.Stencils;

namespace IxmeDex.DOM
{
    [DataContract]
    public class Document : Drawing
    {
        [DataMember] public string Author { get; set; }
        [DataMember] public string Comment { get; set; }
        [DataMember] public string LockPassword { get; set; }
        [DataMember] public Guid UniqueId { get; set; }
        [DataMember] public uint VersionId { get; set; }
        [DataMember] public DataRepository Data { get; private set; }
        [DataMember] public LogicChain Chain { get; private set; }
        /// <summary>
        /// Order 1000 places the library after the members that have no explicit order when
        /// serialized.
        /// </summary>
        [DataMember(Order = 1000)] public MacroLibrary Library { get; private set; }
        [DataMember] public List<Document> MacroTemplDocuments { get; private set; }
        /// <summary>
        /// Has no DataMember attribute, so data-contract serialization does not store it.
        /// </summary>
        public string FullName { get; set; }

        /// <summary>
        /// Leaves Data, Chain, Library and MacroTemplDocuments null unless a serializer fills them.
        /// </summary>
        public Document() { }

        public Document(int gridStep, DataRepository data, LogicChain chain) : base(gridStep)
        {
            Library = new MacroLibrary(Strings.LocalLibName);
            Data = data ?? throw new ArgumentNullException(nameof(data));
            Chain = chain ?? throw new ArgumentNullException(nameof(chain));
            MacroTemplDocuments = new List<Document>();
        }

        /// <summary>
        /// True only when the connector's data is an Association with bit 0 of PrepFlags set: flags
        /// 3 give true, flags 2 give false.
        /// </summary>
        public override bool GetConnectorInversion(ConnShape conn) => conn.Data is Association && (((conn.Data) as Association).PrepFlags & 1) != 0;

        public void CreateMacroTemplDocuments()
        {
            if (MacroTemplDocuments == null)
            {
                MacroTemplDocuments = new List<Document>();
            }
        }

        public Document NewMacroDocument(string mainDocumName, TemplMacroTagType templTagType, LogicChain logicChain)
        {
            if (templTagType == null) throw new ArgumentNullException(nameof(templTagType));
            
            DatabaseService dbService = new DatabaseService(Data);
            // The child reuses this grid step and data repository and takes its name from the tag
            // type label; a null logicChain throws in the constructor.
            Document macroDocument = new Document(GridStep, Data, logicChain) { FullName = templTagType.Label };
            macroDocument.Chain.MacroTagType = templTagType;
            // Assigns the same library object, so macros added through either document are seen by
            // both.
            macroDocument.Library = Library;
            return macroDocument;
        }

        public void UpdateVersion()
        {
            // An empty id marks a document that was never versioned: it gets a fresh id and
            // version 1; otherwise only the version number rises.
            if (UniqueId == Guid.Empty)
            {
                UniqueId = Guid.NewGuid();
                VersionId = 1;
            }
            else VersionId++;
        }
    }

    [DataContract]
    public class MacroLibrary : Library
    {
        public MacroLibrary() { }
        public MacroLibrary(string name) : base(name) { }
    }

    [DataContract]
    public class MacroBook : Book
    {
        public MacroBook() { }
        public MacroBook(Document document) : base(document) { }
    }

    [DataContract]
    public class MacroStencil : Stencil
    {
        public MacroStencil() { }
        public MacroStencil(MacroBook book, string name, PageFragment fragment) : base(book, name, fragment) { }
    }
}
