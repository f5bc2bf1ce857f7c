// Stand-in for the steel modeler's document management (Autodesk.AdvanceSteel.DocumentManagement): one steel
// model per host document, each with its database of objects. A plain stand-in: the database keeps the objects
// written to it and finds them by id, handle and unique id.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.CADLink.Database;
using RvtDwgAddon;
using HostDocument = Autodesk.Revit.DB.Document;

namespace Autodesk.AdvanceSteel.DocumentManagement
{
    /// <summary>
    /// Keeps the steel model of each host document. The current one is the model of the host
    /// document a fabrication transaction was last opened on.
    /// </summary>
    public static class DocumentManager
    {
        private static readonly Dictionary<HostDocument, ModelDocument> documents = new Dictionary<HostDocument, ModelDocument>();
        private static ModelDocument current;

        /// <summary>
        /// Null until a fabrication transaction has been opened on a host document.
        /// </summary>
        public static ModelDocument GetCurrentDocument() => current;

        /// <summary>
        /// Makes the steel model of the host document current, creating it on first use.
        /// </summary>
        internal static ModelDocument Activate(HostDocument hostDocument)
        {
            if (!documents.TryGetValue(hostDocument, out ModelDocument document))
            {
                document = new ModelDocument(hostDocument);
                documents.Add(hostDocument, document);
            }
            current = document;
            return document;
        }

        internal static ModelDatabase CurrentDatabaseOrFail()
        {
            if (current == null)
            {
                throw new InvalidOperationException("There is no current steel document: open a fabrication transaction first.");
            }
            return current.CurrentDatabase;
        }
    }

    /// <summary>
    /// The steel model of one host document.
    /// </summary>
    public class ModelDocument
    {
        internal ModelDocument(HostDocument hostDocument)
        {
            HostDocument = hostDocument;
            CurrentDatabase = new ModelDatabase(this);
        }

        public ModelDatabase CurrentDatabase { get; }

        internal HostDocument HostDocument { get; }

        /// <summary>
        /// Open fabrication transactions, innermost last.
        /// </summary>
        internal List<FabricationTransaction> Transactions { get; } = new List<FabricationTransaction>();
    }

    /// <summary>
    /// The objects of a steel model, by id, handle and unique id.
    /// </summary>
    public class ModelDatabase
    {
        private readonly Dictionary<long, FilerObject> objects = new Dictionary<long, FilerObject>();
        private readonly UidDictionary uidDictionary;
        private long nextId = 0x100;

        internal ModelDatabase(ModelDocument document)
        {
            Document = document;
            uidDictionary = new UidDictionary(this);
        }

        internal ModelDocument Document { get; }

        internal IEnumerable<FilerObject> Objects => objects.Values;

        public UidDictionary getUidDictionary() => uidDictionary;

        internal ObjectId Add(FilerObject filerObject)
        {
            var id = new ObjectId(nextId++);
            objects.Add(id.Value, filerObject);
            Document.Transactions.LastOrDefault()?.RecordCreated(filerObject);
            return id;
        }

        internal void Remove(FilerObject filerObject)
        {
            objects.Remove(filerObject.ObjectIdValue.Value);
        }

        internal FilerObject Find(ObjectId id)
        {
            return objects.TryGetValue(id.Value, out FilerObject filerObject) && filerObject.Database == this ? filerObject : null;
        }

        internal FilerObject FindByHandle(string handle)
        {
            if (!long.TryParse(handle, System.Globalization.NumberStyles.HexNumber, null, out long value))
            {
                return null;
            }
            return Find(new ObjectId(value));
        }

        internal FilerObject FindByUniqueId(Guid uniqueId)
        {
            return objects.Values.FirstOrDefault(o => o.GetUniqueId() == uniqueId);
        }
    }

    /// <summary>
    /// Finds handles by unique id. A unique id that a host element received with its fabrication
    /// information, and that no steel object has yet, gets the steel object standing for that
    /// element here (a member for a beam or column placed along a curve or at a point).
    /// </summary>
    public class UidDictionary
    {
        private readonly ModelDatabase database;

        internal UidDictionary(ModelDatabase database)
        {
            this.database = database;
        }

        /// <summary>
        /// The handle of the object with the unique id; empty when there is none.
        /// </summary>
        public string GetHandle(Guid uniqueId)
        {
            if (uniqueId == Guid.Empty)
            {
                return string.Empty;
            }
            FilerObject filerObject = database.FindByUniqueId(uniqueId) ?? HostLink.CreateForHostElement(database.Document.HostDocument, uniqueId);
            return filerObject == null ? string.Empty : filerObject.Handle;
        }
    }
}
