using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using BIMConnect.Addin.Utils;

namespace BIMConnect
{
   /// <summary>
   /// The add-in's application, named in the manifest: the host starts it before any command runs.
   /// </summary>
   [Regeneration(RegenerationOption.Manual)]
   public class BIMConnectApplication : IExternalApplication
   {
      /// <summary>
      /// Loads the texts for the host's language and the user settings, and registers the add-in's warnings.
      /// </summary>
      public Result OnStartup(UIControlledApplication application)
      {
         BIMConnectResManager.Init(application.ControlledApplication.Language);
         if (!BIMConnectSettings.Init(application.ControlledApplication))
            return Result.Failed;
         RevitWarnings.Register();
         return Result.Succeeded;
      }

      public Result OnShutdown(UIControlledApplication application)
      {
         return Result.Succeeded;
      }
   }
}
