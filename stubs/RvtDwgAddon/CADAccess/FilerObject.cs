// Stand-in for the steel modeler's database access (Autodesk.AdvanceSteel.CADAccess): the base of every object
// kept in a steel model database. A plain stand-in: objects keep what they are given.
using System;
using Autodesk.AdvanceSteel.CADLink.Database;
using Autodesk.AdvanceSteel.DocumentManagement;

namespace Autodesk.AdvanceSteel.CADAccess
{
    /// <summary>
    /// An object of the steel model. It gets its unique id when it is made, and its id and
    /// handle when it is written to the database of the current document.
    /// </summary>
    public abstract class FilerObject
    {
        /// <summary>
        /// The kinds the project tells apart; every other object is kUnknown.
        /// </summary>
        public enum eObjectType
        {
            kUnknown,
            kBeamShortening,
            kBeamNotch2Ortho,
            kBeamNotch2Rotated,
            kBeamNotchEx,
            kBeamMultiContourNotch,
            kPlateContourNotch,
            kConnectionHoleBeam,
            kConnectionHolePlate
        }

        private Guid uniqueId = Guid.NewGuid();

        internal ObjectId ObjectIdValue { get; private set; } = ObjectId.kNull;

        internal ModelDatabase Database { get; private set; }

        /// <summary>
        /// The object whose rule drives this one; null for objects made on their own.
        /// </summary>
        internal FilerObject Driver { get; set; }

        /// <summary>
        /// Hexadecimal handle in the database; empty until written.
        /// </summary>
        public string Handle => ObjectIdValue == ObjectId.kNull ? string.Empty : ObjectIdValue.ToString();

        public Guid GetUniqueId() => uniqueId;

        internal void SetUniqueId(Guid value) => uniqueId = value;

        public virtual eObjectType Type() => eObjectType.kUnknown;

        internal bool IsInDatabase => Database != null;

        public FilerObject GetIndependentDriver() => Driver;

        /// <summary>
        /// Adds the object to the database of the current document (once).
        /// </summary>
        public void WriteToDb()
        {
            if (Database != null)
            {
                return;
            }
            ModelDatabase database = DocumentManager.CurrentDatabaseOrFail();
            ObjectIdValue = database.Add(this);
            Database = database;
            OnWrittenToDb();
        }

        /// <summary>
        /// Removes the object (and what it owns) from its database.
        /// </summary>
        public void DelFromDb()
        {
            if (Database == null)
            {
                return;
            }
            OnDeletingFromDb();
            Database.Remove(this);
            Database = null;
        }

        /// <summary>
        /// The object with the handle in the current document's database; null when none.
        /// </summary>
        public static FilerObject GetFilerObjectByHandle(string handle)
        {
            if (string.IsNullOrEmpty(handle))
            {
                return null;
            }
            return DocumentManager.GetCurrentDocument()?.CurrentDatabase?.FindByHandle(handle);
        }

        internal virtual void OnWrittenToDb()
        {
        }

        internal virtual void OnDeletingFromDb()
        {
        }

        /// <summary>
        /// Writes the object if it is not yet in the database (objects made inside others).
        /// </summary>
        internal void EnsureInDb()
        {
            if (Database == null && DocumentManager.GetCurrentDocument() != null)
            {
                WriteToDb();
            }
        }
    }

    /// <summary>
    /// Opens objects of the current document's database by id.
    /// </summary>
    public static class DatabaseManager
    {
        /// <summary>
        /// The object with the id; null for kNull, unknown ids or no current document.
        /// </summary>
        public static FilerObject Open(ObjectId id)
        {
            if (id == ObjectId.kNull)
            {
                return null;
            }
            return DocumentManager.GetCurrentDocument()?.CurrentDatabase?.Find(id);
        }
    }
}
