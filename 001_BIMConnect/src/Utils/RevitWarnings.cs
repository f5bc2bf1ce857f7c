using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BIMConnect.Utils;

namespace BIMConnect.Addin.Utils
{
    /// <summary>
    /// The warnings the add-in posts to the host. The host accepts failure definitions only while the add-in
    /// starts, so Register runs from the application's start-up.
    /// </summary>
    public static class RevitWarnings
    {
        public static readonly FailureDefinitionId BackgroundCalculationsInProgress =
            new FailureDefinitionId(new Guid("{6B0C6E0A-4D0B-4F7E-9C64-3A0F2D9E1B21}"));

        public static readonly FailureDefinitionId ElementCouldNotBeExportedWarning =
            new FailureDefinitionId(new Guid("{0E5F3B47-8C2A-4F1D-A9D6-5B7C21E4F830}"));

        public static void Register()
        {
            FailureDefinition.CreateFailureDefinition(BackgroundCalculationsInProgress, FailureSeverity.Warning,
                                                      BIMConnectResManager.GetString("R118"));
            FailureDefinition.CreateFailureDefinition(ElementCouldNotBeExportedWarning, FailureSeverity.Warning,
                                                      BIMConnectResManager.GetString("R121"));
        }

        /// <summary>Posts the warning in the document, in its own transaction unless one is open.</summary>
        public static void PostWarning(FailureDefinitionId warning, Document doc)
        {
            TransactionManager.StartAndCommit(doc, BIMConnectResManager.GetString("R119"), () =>
            {
                doc.PostFailure(new FailureMessage(warning));
                return true;
            });
        }

        /// <summary>Posts the warning about the elements, when there are any, as PostWarning does.</summary>
        public static void PostWarnings(FailureDefinitionId warning, Document doc, ICollection<ElementId> elementIds)
        {
            if (elementIds == null || elementIds.Count == 0)
                return;
            TransactionManager.StartAndCommit(doc, BIMConnectResManager.GetString("R119"), () =>
            {
                FailureMessage message = new FailureMessage(warning);
                message.SetFailingElements(elementIds);
                doc.PostFailure(message);
                return true;
            });
        }
    }
}
