/*
 * Runs the structural model import as a Revit external command. After the add-in is initialised, a
 * dialog picks the exchange format and a file dialog picks the source file. An
 * ExchangeFormatsManager for that format then reads the file into a GREXModel, and
 * BIMConnectImporter turns the model into Revit elements. The chosen format is stored in
 * RevitLinkUtils.FileFormat before PrepareOpenFileDialog runs, because the file filter is picked
 * from it. RevitCache is cleared before the import, and again on both the success path and the
 * exception path.
 */
using System;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ADVANCEEXCHANGEMODELLib16;
using BIMConnect.Utils;
using Autodesk.Revit.Attributes;
using Autodesk.FamilyMapping;
using Autodesk.IndexingService;

namespace BIMConnect
{
   [Transaction(TransactionMode.Manual)]
   [Regeneration(RegenerationOption.Manual)]
   [Journaling(JournalingMode.UsingCommandData)]
   public class BIMConnectImportCommand : IExternalCommand
   {
      public Result Execute(ExternalCommandData commandData,
     ref string message, ElementSet elements)
      {
         UIApplication uiApp = commandData.Application;

         try {
            if (RevitLinkUtils.InitApplication(uiApp, false) != Result.Succeeded)
               return Result.Failed;

            BIMConnectImportDlg importDlg = new BIMConnectImportDlg();
            // Cancelling either dialog returns Succeeded, so a user cancel is not reported to
            // Revit as an error.
            if (importDlg.ShowDialog() == DialogResult.Cancel)
               return Result.Succeeded;

            RevitCache.ClearAll();
            RevitLinkUtils.FileFormat = importDlg.GetExportFileFormat();

            OpenFileDialog ofd = new OpenFileDialog();
            PrepareOpenFileDialog(uiApp, ref ofd);
            string fileName = string.Empty;
            if (ofd.ShowDialog() == DialogResult.OK)
               fileName = ofd.FileName;
            else
               return Result.Succeeded;

            var waitCursor = new BIMConnectWaitCursor();
               
            GREXModel model = new GREXModelClass();

            BIMConnectImporter importer = new BIMConnectImporter(true);            
            ExchangeFormatsManager exchangeMgr = new ExchangeFormatsManager(RevitLinkUtils.FileFormat, true);
            // Execute fills the model from the file by ref. Import must come after it, since it
            // reads the objects this call put into the model.
            exchangeMgr.Execute(ref model, fileName);
            importer.Import(model, fileName);

            RevitCache.ClearAll();

            return Result.Succeeded;
         }
         catch (Exception ex) {
            // Any exception from reading or importing is dumped, and the command returns Failed
            // instead of letting the exception reach Revit.
            ExceptionDumper.DumpException(ex);
            RevitCache.ClearAll();

            return Result.Failed;
         }
      }
      void PrepareOpenFileDialog(UIApplication app, ref OpenFileDialog ofd) {
         // Formats not listed here leave Filter at its default value.
         switch (RevitLinkUtils.FileFormat) {
            case Objects.ImportExportFormat.kSDNF2:
            case Objects.ImportExportFormat.kSDNF3:
            case Objects.ImportExportFormat.kSDNF:
               ofd.Filter = BIMConnectResManager.GetString("R150");
               break;
            case Objects.ImportExportFormat.kSMLX:
               ofd.Filter = BIMConnectResManager.GetString("R151");
               break;
            case Objects.ImportExportFormat.kCIS2:
               ofd.Filter = BIMConnectResManager.GetString("R152");
               break;
            case Objects.ImportExportFormat.kPSS:
               ofd.Filter = BIMConnectResManager.GetString("R153");
               break;
         }
         ofd.FilterIndex = 1;
         ofd.FileName = "";
         // Suggests the active document's name without its extension. An unsaved document has an
         // empty PathName, so the name stays blank.
         string pathName = RevitLinkUtils.getActiveDocument(app).PathName;
         if (!string.IsNullOrEmpty(pathName)) {
            ofd.FileName = System.IO.Path.GetFileNameWithoutExtension(pathName);
         }
      }
   }
}
