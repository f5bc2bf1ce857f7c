// Stand-in for the host's steel add-on (RvtDwgAddon): the transaction in which the project reads and changes the
// steel model of a host document. A plain stand-in: it keeps the objects written to the steel database while it
// is open, gives new plates, bolts, anchors and welds their host element when committed, and drops them when
// cancelled or disposed uncommitted.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.DocumentManagement;
using Autodesk.Revit.DB;

namespace RvtDwgAddon
{
    public class FabricationTransaction : IDisposable
    {
        private readonly Document document;
        private readonly ModelDocument model;
        private readonly List<FilerObject> created = new List<FilerObject>();
        private bool finished;

        /// <summary>
        /// Opens the transaction on the steel model of the document, which becomes the current one.
        /// The user-interface update and regeneration flags have no effect here: the stand-in has no
        /// display and regenerates nothing.
        /// </summary>
        public FabricationTransaction(Document doc, bool bUIUpdate, string strTransactionName)
            : this(doc, bUIUpdate, strTransactionName, false)
        {
        }

        public FabricationTransaction(Document doc, bool bUIUpdate, string strTransactionName, bool bRegenerate)
        {
            document = doc ?? throw new ArgumentNullException(nameof(doc));
            Name = strTransactionName ?? string.Empty;
            model = DocumentManager.Activate(doc);
            model.Transactions.Add(this);
        }

        internal string Name { get; }

        internal void RecordCreated(FilerObject filerObject)
        {
            created.Add(filerObject);
        }

        /// <summary>
        /// Keeps the changes. New plates, bolt and anchor patterns and weld points that are still
        /// in the database and not yet linked to a host element get one, in the host transaction
        /// that is open or in one of their own.
        /// </summary>
        public void Commit()
        {
            if (finished)
            {
                return;
            }
            List<FilerObject> standalone = created.Where(o => o.IsInDatabase && HostLink.NeedsHostElement(o)).ToList();
            if (standalone.Count > 0)
            {
                Transaction own = null;
                if (!document.IsModifiable)
                {
                    own = new Transaction(document, Name.Length > 0 ? Name : "Steel objects");
                    own.Start();
                }
                foreach (FilerObject filerObject in standalone)
                {
                    HostLink.CreateHostElement(document, filerObject);
                }
                own?.Commit();
            }
            Finish();
        }

        /// <summary>
        /// Drops the objects written to the steel database since the transaction was opened.
        /// </summary>
        public void CancelTransaction()
        {
            if (finished)
            {
                return;
            }
            for (int i = created.Count - 1; i >= 0; i--)
            {
                created[i].DelFromDb();
            }
            Finish();
        }

        /// <summary>
        /// A transaction that was neither committed nor cancelled is cancelled.
        /// </summary>
        public void Dispose()
        {
            CancelTransaction();
        }

        private void Finish()
        {
            finished = true;
            created.Clear();
            model.Transactions.Remove(this);
        }
    }
}
