/*
 * Builds Revit elements from a GREXModel read from an exchange file. Import first prepares the
 * document (storage table, grids, project info) and drops ignored objects. It then lets the user
 * confirm family mappings and saves levels and materials. Finally it creates every remaining
 * object in one transaction through ImportElement, in the order set by a priority queue.
 * ImportElement turns one object into an element through RevitFactoryObject, copies its
 * parameters, and records it in the storage table and in the import log, which Import may report
 * at the end.
 */
using System;
using System.Collections.Generic;
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows.Forms;
using Autodesk.FamilyMapping;
using Autodesk.IndexingService;
using BIMConnect.Utils;
using BIMConnect.Objects;
using BIMConnect.ExtensibleStorage;
using System.Linq;

namespace BIMConnect
{
   public class BIMConnectImporter
   {
      /// <summary>
      /// Filled by GetIgnoreIds as an out value on each Import, replacing the previous map. It is
      /// static, so all importer instances share it.
      /// </summary>
      static private Dictionary<int, Autodesk.AdvanceSteel.Geometry.Point3d> _pointsOnCreatedObjectsMap;
      public static Dictionary<int, Autodesk.AdvanceSteel.Geometry.Point3d> PointsOnCreatedObjectsMap {
         get { return _pointsOnCreatedObjectsMap; }
         set { _pointsOnCreatedObjectsMap = value; }
      }
      bool _buildLog;
      RevitImportLog _importLog;
      public BIMConnectImporter(bool buildLog) {
         _buildLog = buildLog;
         _importLog = new RevitImportLog();
      }

      public bool Import(GREXModel model, string fileName) {
         if (model == null)
            return false;

         UIApplication uiApp = RevitLinkUtils.App;
         Document doc = RevitLinkUtils.getActiveDocument(uiApp);            
         StorageTableUtils.Create(doc, true);
         RevitGrid.Clear();
         RevitLinkUtils.ImportProjectInfo(model);
         List<IGREXObject> objects = new List<IGREXObject>(model.Objects.Cast<IGREXObject>());
         Service ser = new Service(RevitLinkUtils.GetOrCreateUserApplicationPath());
         List<int> ignoreIds = RevitLinkUtils.GetIgnoreIds(objects, out _pointsOnCreatedObjectsMap, model);
         // Objects whose IDs GetIgnoreIds returned are removed before descriptors are resolved, so
         // they get no mapping and no element.
         objects.RemoveAll(x => { return ignoreIds.Contains(x.ID); });
         FamilyDescriptorArray descriptors = FamilyMappingUtils.Instance.ResolveDescriptors(ser, new ProfileDataProvider(), doc, RevitLinkUtils.GetDescriptors(objects));
         // If there are descriptors and the mapping dialog is cancelled, Import returns true
         // without saving levels or materials and without creating any element.
         if (descriptors.Any() && new BIMConnectImportMappingDlg(descriptors, uiApp).ShowDialog() == DialogResult.Cancel) {
            return true;
         }

         RevitLevels.SetFromGTC(objects);
         RevitMaterials.SetFromGTC(objects);
         RevitLevels.SaveToRevit(uiApp);
         RevitMaterials.SaveToRevit(uiApp);

         GREXObjectEvaluator evaluator = new GREXObjectEvaluator();
         // Each object is enqueued with the evaluator's priority, so the dequeue order, not the
         // file order, decides the order in which elements are created.
         PriorityQueue<double, IGREXObject> queue = new PriorityQueue<double, IGREXObject>();
         foreach (IGREXObject obj in objects)
            queue.Enqueue(obj, evaluator);

         RevitLinkUtils.ExecuteAllTasks(doc);
         // All elements are created inside a single transaction named from resource R113. Cutback
         // adjustment and storage saving run only after it commits.
         TransactionManager.StartAndCommit(doc, BIMConnectResManager.GetString("R113"), () =>
         {
            while (queue.HasItems)
               ImportElement(queue.Dequeue(), uiApp);
            return true;
            });

         RevitPolyBeam.AdjustCutBack(doc);

         StorageTableUtils.Save();

         if (_buildLog) {
            _importLog.DoReport(doc, fileName);
         }
         return true;
      }

      public Element ImportElement(IGREXObject obj, UIApplication app, bool isFromSync = false) {
         if (obj == null)
            return null;
         Element newElem = null;
         // A null wrapper means the object has no Revit counterpart, so nothing is created or
         // logged. A wrapper whose CreateToRevit returns null is still logged, with a null
         // element.
         var gtcObject = RevitFactoryObject.GetObject(obj);
         if (gtcObject != null) {
            newElem = gtcObject.CreateToRevit(app);
            if (newElem != null) {
               RevitPhases.ImportParameters(newElem, obj, app);
               StorageTableUtils.Insert(newElem, obj);
               if (newElem is Wall) {
                  RevitWallFoundationLink.AddLink((Wall)newElem);
               }
            }
            _importLog.LogImportedElement(obj, newElem, gtcObject.SyncType);
         }
         return newElem;
      }     
   }
}
