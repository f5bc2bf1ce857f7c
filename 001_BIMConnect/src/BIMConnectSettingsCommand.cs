/*
 * Opens the settings dialog as a Revit command once the add-in has been initialised. The dialog's
 * result is not checked, so closing it in any way returns Succeeded.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BIMConnect.Utils;

namespace BIMConnect
{
   [Transaction(TransactionMode.Manual)]
   [Regeneration(RegenerationOption.Manual)]
   public class BIMConnectSettingsCommand : IExternalCommand
   {
      public Result Execute(ExternalCommandData commandData,
        ref string message, ElementSet elements)
      {
         if (RevitLinkUtils.InitApplication(commandData.Application, true) != Result.Succeeded)
            return Result.Failed;
         BIMConnectSettingsDlg settingsDlg = new BIMConnectSettingsDlg();
         settingsDlg.ShowDialog();

         return Result.Succeeded;
      }
   }
}
