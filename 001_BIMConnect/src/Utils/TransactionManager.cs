using System;
using RevitDB = Autodesk.Revit.DB;
using Autodesk.Revit.DB.Steel;

namespace BIMConnect.Utils
{
    /// <summary>
    /// Wraps model changes so callers need not know whether a transaction is already open.
    /// </summary>
    public static class TransactionManager
    {
        /// <summary>
        /// Starts a new transaction and runs the method. If the transaction was started, it silently commits it.
        /// </summary>
        public static T StartAndCommit<T>(this RevitDB.Document doc, string name, Func<T> function, RevitDB.IFailuresPreprocessor preprocessor = null)
        {
            var result = default(T);

            RevitDB.Transaction trans = null;
            try
            {
                // A new transaction starts only when none is open and the document is editable.
                // Otherwise the function runs inside the caller's transaction, or directly on a
                // read-only document.
                if (!doc.IsModifiable && !doc.IsReadOnly)
                {
                    trans = new RevitDB.Transaction(doc, name);
                    trans.Start();
                }

                // Any exception from the function or the commit rolls back the transaction
                // started here and goes on to the caller.
                result = function();

                if (trans != null)
                {
                    // The preprocessor must be attached before Commit, because failures are
                    // gathered and processed at commit.
                    if (preprocessor != null)
                    {
                        var failureOptions = trans.GetFailureHandlingOptions();
                        failureOptions.SetFailuresPreprocessor(preprocessor);
                        trans.SetFailureHandlingOptions(failureOptions);
                    }

                    trans.Commit();
                    trans.Dispose();
                }
            }
            catch (Exception)
            {
                if (trans != null && trans.HasStarted())
                {
                    trans.RollBack();
                    trans.Dispose();
                }
                throw;
            }

            return result;
        }

        /// <summary>
        /// Gets a value that indicates whether any tasks are being executed.
        /// </summary>
        /// <param name="doc">The document instance.</param>
        /// <returns>true if a task is running; otherwise, false.</returns>
        public static bool IsAnyTaskInProgress(RevitDB.Document doc)
        {
            if (doc == null)
                return false;

            // With no model callback registered, no task is treated as running.
            var modelCallback = SteelModelManager.GetInstance().GetModelCallback();
            if (modelCallback != null)
                return modelCallback.IsAnyTaskInProgress(doc);

            return false;
        }
    }
}
