/*
 * Exercises synchronization between a Revit document and an exchange model. A session imports
 * sync-host.smlx with a mapping dialog, runs BIMConnectSyncCommand, and reads its private
 * _syncManager by reflection to reach the host-application link. It then builds the host model
 * from the document and loads a second SMLX file as the file's model. Changes go to
 * applyAllChanges as four parallel arrays: host object, file object, change type and changed
 * attribute names. They only take effect when the app raises Idling, and notifyDlgBarClosed ends
 * the session. RequestManager's ordering and locking are tested on their own.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ADVANCEEXCHANGEMODELLib16;
using AdvanceSyncGTCLib16;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.AdvanceSteel.Runtime;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BIMConnect.ExtensibleStorage;
using BIMConnect.Objects;
using BIMConnectSync;
using Xunit;

namespace BIMConnect.Tests
{
    /// <summary>Synchronize: the manager's part is done here, through the link's own methods and the command's Idling handler.</summary>
    public class SyncTests
    {
        [Fact]
        public void AcceptedChangesAreAppliedOnIdlingAndTheOthersLeftAlone()
        {
            var app = ImportTests.StartWithFamilies();
            var doc = ImportTests.Import(app, ImportExportFormat.kSMLX, ImportTests.Data("sync-host.smlx"), dlg =>
            {
                ImportTests.Map(dlg, "W310X60", "M_W-Wide Flange", "W310X60");
                // Mapping UB305X165X40 to W410X46.1 means a beam whose section changes to it ends
                // up as type W410X46.1.
                ImportTests.Map(dlg, "UB305X165X40", "M_W-Wide Flange", "W410X46.1");
                ImportTests.Map(dlg, "W250X73", "M_W-Wide Flange-Column", "W250X73");
                dlg.Controls.Find("buttonOK", true).OfType<System.Windows.Forms.Button>().Single().PerformClick();
            });
            var command = new BIMConnectSyncCommand();
            string message = "";
            Assert.Equal(Result.Succeeded, command.Execute(new ExternalCommandData(app), ref message, new ElementSet()));
            // The manager sits in a non-public instance field, so renaming that field breaks these
            // tests.
            var manager = (GRTCSyncGTCManager)typeof(BIMConnectSyncCommand).GetField("_syncManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(command);
            Assert.Equal(9, manager.TypeDescs.Count());
            var link = (BIMConnectHostApplicationLink)manager.HostAppLink;
            // Objects are keyed by exchange ID; a duplicate ID would make ToDictionary throw.
            var host = ((IGREXModel)link.getHostAppModel()).Objects.Cast<IGREXObject>().ToDictionary(o => o.ID);

            GREXModel fileModel = new GREXModelClass();
            Assert.True(new ExchangeFormatsManager(ImportExportFormat.kSMLX, false).Execute(ref fileModel, ImportTests.Data("sync-file.smlx")));
            // Pointing the link at the loaded file model makes it the other side of every
            // comparison.
            link.Model = fileModel;
            var file = ((IGREXModel)fileModel).Objects.Cast<IGREXObject>().ToDictionary(o => o.ID);
            var type = manager.TypeDescs.Single(t => t.GREXTypeName == "GREXBeam").Attributes.Single(a => a.InternalAttName == "Type");
            Assert.Equal("W310X60", link.evaluateAttribute(host[10], type));
            Assert.Equal("UB305X165X40", link.evaluateAttribute(file[10], type));
            // The two differing section names of the Type attribute are not reported as
            // incompatible.
            Assert.False(link.areAttValuesIncompatible("Type", "GREXBeam", "W310X60", "UB305X165X40"));

            // The new type of beam 10, the plate's thickness, column 14 created and column 13 removed are accepted;
            // beam 11's moved end is not.
            link.applyAllChanges(new object[] { host[10], host[20], null, host[13] }, new object[] { file[10], file[20], file[14], null },
                                 new[] { (int)ChangeType.ctModification, (int)ChangeType.ctModification, (int)ChangeType.ctCreation, (int)ChangeType.ctRemoval },
                                 new object[] { new[] { "Type" }, new[] { "Thickness" }, new string[0], new string[0] }, out object created, out object results);
            // Nothing is applied by applyAllChanges itself; the Idling handler does the work here.
            app.RaiseIdling();

            // Both beams come out as W410X46.1 while keeping their ends, which shows that the
            // rejected end move was not applied. Removing column 13 and creating column 14 leaves
            // two columns.
            var members = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Select(ImportTests.Describe).ToArray();
            Assert.Equal(new[]
            {
                "M_W-Wide Flange W410X46.1 Level 2 (0,0,3) (6,0,3)",
                "M_W-Wide Flange W410X46.1 Level 2 (0,6,3) (6,6,3)",
                "M_W-Wide Flange-Column W250X73 Level 1 (0,0,0) (0,0,3)",
                "M_W-Wide Flange-Column W250X73 Level 1 (0,6,0) (0,6,3)"
            }, members);
            var plate = new FilteredElementCollector(doc).Select(e => doc.GetFilerObject(new Reference(e))).OfType<Plate>().Single();
            Assert.Equal(30, plate.Thickness);
            // The newly created column is the last family instance, and the storage table ties its
            // UniqueId to exchange ID 14.
            var newColumn = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Last();
            Assert.Equal(14, StorageTableUtils.GetValue(newColumn.UniqueId));
            // The host model, rebuilt after the changes, reflects both the creation and the
            // removal.
            var rebuilt = ((IGREXModel)link.getHostAppModel()).Objects.Cast<IGREXObject>().Select(o => o.ID).ToArray();
            Assert.Contains(14, rebuilt);
            Assert.DoesNotContain(13, rebuilt);
            link.notifyDlgBarClosed();
        }

        /// <summary>A session on sync-host.smlx, with sync-changes.smlx as the file's model.</summary>
        private static BIMConnectHostApplicationLink StartSession(UIApplication app, out Dictionary<int, IGREXObject> host, out Dictionary<int, IGREXObject> file)
        {
            // Uses the same mappings as the first test, so every session starts from identical
            // members.
            ImportTests.Import(app, ImportExportFormat.kSMLX, ImportTests.Data("sync-host.smlx"), dlg =>
            {
                ImportTests.Map(dlg, "W310X60", "M_W-Wide Flange", "W310X60");
                ImportTests.Map(dlg, "UB305X165X40", "M_W-Wide Flange", "W410X46.1");
                ImportTests.Map(dlg, "W250X73", "M_W-Wide Flange-Column", "W250X73");
                dlg.Controls.Find("buttonOK", true).OfType<System.Windows.Forms.Button>().Single().PerformClick();
            });
            var command = new BIMConnectSyncCommand();
            string message = "";
            Assert.Equal(Result.Succeeded, command.Execute(new ExternalCommandData(app), ref message, new ElementSet()));
            var link = (BIMConnectHostApplicationLink)((GRTCSyncGTCManager)typeof(BIMConnectSyncCommand).GetField("_syncManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(command)).HostAppLink;
            host = ((IGREXModel)link.getHostAppModel()).Objects.Cast<IGREXObject>().ToDictionary(o => o.ID);
            GREXModel fileModel = new GREXModelClass();
            Assert.True(new ExchangeFormatsManager(ImportExportFormat.kSMLX, false).Execute(ref fileModel, ImportTests.Data("sync-changes.smlx")));
            link.Model = fileModel;
            file = ((IGREXModel)fileModel).Objects.Cast<IGREXObject>().ToDictionary(o => o.ID);
            return link;
        }

        [Fact]
        public void AColumnMovedOntoASlantedAxisIsMadeEndPointDriven()
        {
            var app = ImportTests.StartWithFamilies();
            var link = StartSession(app, out var host, out var file);
            var column = app.ActiveUIDocument.Document.GetElement(StorageTableUtils.GetReferences(13).Single());
            // applyObjectModifications returns a string: empty here on success, and null when the
            // change cannot be applied.
            string applied = link.applyObjectModifications(host[13], file[13], new[] { "Position" }, false);
            link.notifyDlgBarClosed();
            Assert.Equal("", applied);
            Assert.Equal(2, column.get_Parameter(BuiltInParameter.SLANTED_COLUMN_TYPE_PARAM).AsInteger());
        }

        [Fact]
        public void AModificationThatCannotBeAppliedIsReportedAsFailed()
        {
            var app = ImportTests.StartWithFamilies();
            var link = StartSession(app, out var host, out var file);
            // No family type is known for beam 10's new section, HEA200.
            string applied = link.applyObjectModifications(host[10], file[10], new[] { "Type" }, false);
            link.notifyDlgBarClosed();
            Assert.Null(applied);
        }

        [Fact]
        public void TheHostModelRebuiltAfterTheChangesHasTheOpeningOfACreatedSlab()
        {
            var app = ImportTests.StartWithFamilies();
            var link = StartSession(app, out var host, out var file);
            // Queues a single creation of file object 31, with no host counterpart and no
            // attribute names.
            link.applyAllChanges(new object[] { null }, new object[] { file[31] }, new[] { (int)ChangeType.ctCreation }, new object[] { new string[0] }, out object created, out object results);
            app.RaiseIdling();
            link.notifyDlgBarClosed();
            // The rebuilt model's only slab carries the cut-out that came with the created slab.
            Assert.Equal(1, ((IGREXModel)link.getHostAppModel()).Objects.OfType<GREXSlab>().Single().NbOfCutOuts);
        }

        [Fact]
        public void RequestsComeOutStorageFirstThenByObjectAndTheUpdateLastWhileUnlocked()
        {
            var manager = new RequestManager();
            manager.Push(RequestId.SyncUpdate);
            // Requests are pushed in the reverse of the order in which they are expected to come
            // out.
            manager.Push(RequestId.Create, null, new GREXJointClass(), null);
            manager.Push(RequestId.Update, new GREXBeamClass(), null, null);
            manager.Push(RequestId.Resolve, new object[0]);
            manager.Push(RequestId.PrepareStorage);
            manager.Lock();
            // While the manager is locked, Pop yields null even with five requests waiting.
            Assert.Null(manager.Pop());
            manager.Unlock();
            Assert.Equal(new[] { RequestId.PrepareStorage, RequestId.Resolve, RequestId.Update, RequestId.Create, RequestId.SyncUpdate },
                         Enumerable.Range(0, 5).Select(i => manager.Pop().Id).ToArray());
            // An empty manager returns null rather than throwing.
            Assert.Null(manager.Pop());
        }

        [Fact]
        public void AnotherDocumentBecomingActiveEndsTheSessionBeforeAnythingIsApplied()
        {
            var app = ImportRuleTests.StartWithFamilyW();
            var doc = app.ActiveUIDocument.Document;
            ImportTests.Import(app, ImportExportFormat.kSMLX, ImportTests.Data("refused.smlx"));
            var command = new BIMConnectSyncCommand();
            string message = "";
            Assert.Equal(Result.Succeeded, command.Execute(new ExternalCommandData(app), ref message, new ElementSet()));
            var link = (BIMConnectHostApplicationLink)((GRTCSyncGTCManager)typeof(BIMConnectSyncCommand).GetField("_syncManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(command)).HostAppLink;
            var column = ((IGREXModel)link.getHostAppModel()).Objects.OfType<GREXColumn>().Single();
            // The removal of the only column is queued but not yet applied.
            link.applyAllChanges(new object[] { column }, new object[] { null }, new[] { (int)ChangeType.ctRemoval }, new object[] { new string[0] }, out object created, out object results);

            // The first Idling fires while another document is active, which ends the session.
            // Switching back and idling again must not apply the dropped removal.
            app.ActiveUIDocument = new UIDocument(new Document(app.Application, "Other"));
            app.RaiseIdling();
            app.ActiveUIDocument = new UIDocument(doc);
            app.RaiseIdling();
            // The column is still there, so nothing queued before the switch was applied.
            Assert.Single(new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)));
        }
    }
}
