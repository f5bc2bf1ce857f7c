/*
 * Imports a connections file with two section mappings and checks that the joint and its bolt,
 * anchor and weld patterns arrive tied to the right host members. Steel objects are found by
 * passing each element the collector gives through GetFilerObject, and Joined turns a pattern's
 * connected steel objects back into host element ids, so every comparison is made in host terms.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.CADLink.Database;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.AdvanceSteel.Runtime;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Steel;
using Autodesk.Revit.DB.Structure;
using BIMConnect.Objects;
using Xunit;

namespace BIMConnect.Tests
{
    /// <summary>Joints, bolt, anchor and weld patterns, as the import brings them in.</summary>
    public class ConnectionsTests
    {
        /// <summary>The host elements of the steel objects a pattern is connected to.</summary>
        private static ElementId[] Joined(Document doc, AtomicElement pattern)
        {
            // Ids are gathered over every value of the location enum; an object connected at two
            // locations is added twice, and the duplicate would show in the compared arrays.
            var ids = new List<ObjectId>();
            foreach (AtomicElement.eAssemblyLocation location in System.Enum.GetValues(typeof(AtomicElement.eAssemblyLocation)))
            {
                IEnumerable<ObjectId> connected = null;
                // Any other pattern kind leaves connected null, which the null check turns into no
                // connections.
                if (pattern is ScrewBoltPattern bolts)
                    bolts.GetConnectedObjects(out connected, location);
                else if (pattern is WeldPattern weld)
                    weld.GetConnectedObjects(out connected, location);
                ids.AddRange(connected ?? Enumerable.Empty<ObjectId>());
            }
            // Sorting by integer value makes the result independent of the order in which the
            // pattern reports its objects.
            return ids.Select(DatabaseManager.Open).Select(o => SteelElementProperties.GetReference(doc, o.GetUniqueId()).ElementId).OrderBy(i => i.IntegerValue).ToArray();
        }

        [Fact]
        public void AJointItsPatternsAndTheWeldComeInTiedToTheirMembers()
        {
            var doc = ImportTests.Import(ImportTests.StartWithFamilies(), ImportExportFormat.kSMLX, ImportTests.Data("connections.smlx"), dlg =>
            {
                ImportTests.Map(dlg, "W310X60", "M_W-Wide Flange", "W310X60");
                ImportTests.Map(dlg, "W250X73", "M_W-Wide Flange-Column", "W250X73");
                dlg.Controls.Find("buttonOK", true).OfType<System.Windows.Forms.Button>().Single().PerformClick();
            });
            var members = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().ToArray();
            var beam = members.Single(m => m.Symbol.Name == "W310X60").Id;
            var column = members.Single(m => m.Symbol.Name == "W250X73").Id;

            var joint = new FilteredElementCollector(doc).OfClass(typeof(StructuralConnectionHandler)).Cast<StructuralConnectionHandler>().Single();
            // Assert.Equal compares sequences, so the handler must list the column before the
            // beam.
            Assert.Equal(new[] { column, beam }, joint.GetConnectedElementIds());

            // Elements without a linked steel object give null and are dropped.
            var steel = new FilteredElementCollector(doc).Select(e => doc.GetFilerObject(new Reference(e))).Where(o => o != null).ToArray();
            var basePlate = steel.OfType<Plate>().Single();
            // The plate and bolts the joint made are in the file but not imported: the joint makes them.
            Assert.Equal(new[] { beam, column }.OrderBy(i => i.IntegerValue), Joined(doc, steel.OfType<ScrewBoltPattern>().Single(p => !(p is AnchorPattern))));
            Assert.Equal(new[] { beam, column }.OrderBy(i => i.IntegerValue), Joined(doc, steel.OfType<WeldPattern>().Single()));
            // The anchor pattern is tied only to the base plate, not to a member.
            Assert.Equal(new[] { SteelElementProperties.GetReference(doc, basePlate.GetUniqueId()).ElementId }, Joined(doc, steel.OfType<AnchorPattern>().Single()));
        }
    }
}
