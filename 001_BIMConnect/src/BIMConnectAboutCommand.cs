/*
 * A host command that opens the about dialog modally, but only once RevitLinkUtils.InitApplication
 * succeeds for the running application; otherwise it reports Failed.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BIMConnect.Utils;

namespace BIMConnect
{
   [Transaction(TransactionMode.Manual)]
   [Regeneration(RegenerationOption.Manual)]
   public class BIMConnectAboutCommand : IExternalCommand
   {
      /// <summary>
      /// Opens the about dialog modally.
      /// </summary>
      public Result Execute(ExternalCommandData commandData,
        ref string message, ElementSet elements)
      {
         if (RevitLinkUtils.InitApplication(commandData.Application, true) != Result.Succeeded)
            return Result.Failed;
         BIMConnectAboutDlg aboutDlg = new BIMConnectAboutDlg();
         // Blocks until the dialog closes; its result is ignored.
         aboutDlg.ShowDialog();

         return Result.Succeeded;
      }
   }
}
