/*
 * Builds the exchange model as Synchronize does, by building the host application link's model and
 * reading its objects, after importing a test file into a host started with families.
 * ImportExportFile loads the W family, imports export.smlx and sets the global ExportGrids and
 * ViewBasedExport settings; tests that change another global setting restore it in a finally block
 * so later tests see the old value. The tests check kept file ids, new stored ids, sections, node
 * efforts, outlines and view filtering.
 */
using System.Linq;
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BIMConnect.ExtensibleStorage;
using BIMConnect.Objects;
using Autodesk.Revit.DB.ResultsBuilder;
using Autodesk.Revit.DB.Structure;
using BIMConnectSync;
using Xunit;

namespace BIMConnect.Tests
{
    /// <summary>The document exported into the exchange model, as Synchronize builds its host model.</summary>
    public class ExportTests
    {
        /// <summary>
        /// View based export is forced off so each element leaves the document whatever the active
        /// view shows.
        /// </summary>
        private static UIApplication ImportExportFile(bool exportGrids = true)
        {
            var app = ImportTests.StartWithFamilies();
            var doc = app.ActiveUIDocument.Document;
            using (var t = new Transaction(doc, "Load"))
            {
                t.Start();
                doc.LoadFamily(ImportTests.Data("W.rfa"), out Family family);
                t.Commit();
            }
            ImportTests.Import(app, ImportExportFormat.kSMLX, ImportTests.Data("export.smlx"));
            BIMConnectSettings.ExportGrids = exportGrids;
            BIMConnectSettings.ViewBasedExport = false;
            return app;
        }

        /// <summary>
        /// A new link is made on each call, so each call builds the model again from the document's
        /// current state.
        /// </summary>
        private static IGREXObject[] HostModel(UIApplication app)
        {
            var link = new BIMConnectHostApplicationLink(app);
            link.BuildAppHostModel();
            return ((IGREXModel)link.getHostAppModel()).Objects.Cast<IGREXObject>().ToArray();
        }

        [Fact]
        public void TheImportedDocumentComesBackWithTheFileIdsAndValues()
        {
            var objects = HostModel(ImportExportFile());

            var column = objects.OfType<GREXColumn>().Single();
            // Ids read from the file come back unchanged: column 20, plate 30, load 40.
            Assert.Equal(20, column.ID);
            Assert.Equal("W200X46", column.SectionStart.Name);
            Assert.Equal("S355", column.Material.Name);
            Assert.Equal("Level 1", column.Level.Name);
            // Lengths come out in meters, here a column end 3 m up and a plate 0.02 m thick.
            Assert.Equal(3.0, column.CADEnd.z, 6);
            var plate = objects.OfType<GREXPlate>().Single();
            Assert.Equal(30, plate.ID);
            Assert.Equal(0.02, plate.Thickness, 6);
            Assert.Equal(1, plate.NbOfHoles);
            Assert.Equal(40, objects.OfType<GREXLoad>().Single().ID);
            var grid = objects.OfType<GREXGrid>().Single();
            // One grid object carries both directions; the file's two lines may fall in either.
            Assert.Equal(2, grid.NbOfXGridLines + grid.NbOfYGridLines);
        }

        [Fact]
        public void AnElementAddedAfterTheImportGetsANewIdThatIsStored()
        {
            var app = ImportExportFile(exportGrids: false);
            var doc = app.ActiveUIDocument.Document;
            FamilyInstance added;
            using (var t = new Transaction(doc, "Add"))
            {
                t.Start();
                var symbol = new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>().First(s => s.Name == "W310X60");
                symbol.Activate();
                var level = new FilteredElementCollector(doc).OfClass(typeof(Level)).Cast<Level>().First();
                // The new beam is drawn in the document's feet, 10 ft up along X.
                added = doc.Create.NewFamilyInstance(Line.CreateBound(new XYZ(0, 0, 10), new XYZ(10, 0, 10)), symbol, level, Autodesk.Revit.DB.Structure.StructuralType.Beam);
                t.Commit();
            }
            var first = HostModel(app);
            // The grids setting is off: no grid leaves the document.
            Assert.Empty(first.OfType<GREXGrid>());
            int newId = first.OfType<GREXBeam>().Single().ID;
            // A new element gets an id above 100, past the ids the import brought in.
            Assert.True(newId > 100);
            // The id is stored under the element's unique id, so the second export below gives the
            // same number.
            Assert.Equal(newId, StorageTableUtils.GetValue(added.UniqueId));
            Assert.Equal(newId, HostModel(app).OfType<GREXBeam>().Single().ID);
            // Adding an element leaves the imported column's file id as it was.
            Assert.Equal(20, first.OfType<GREXColumn>().Single().ID);
        }

        [Fact]
        public void TheStoredSeedIsRaisedPastTheLargestStoredIdEvenWhenItEqualsTheSeedThatIdGives()
        {
            var app = TestHost.Start(clearSettings: false);
            var doc = ImportTests.Import(app, ImportExportFormat.kSMLX, ImportTests.Data("seed.smlx"));
            // After importing seed.smlx the seed is 100; Create with true raises it to 101, one
            // past the largest stored id even though that id already equals the seed.
            Assert.Equal(100, StorageTableUtils.Seed);
            StorageTableUtils.Create(doc, true);
            Assert.Equal(101, StorageTableUtils.Seed);
        }

        [Fact]
        public void AColdFormedCWithoutLipsGoesOutAsAUWithItsCentroidAsOffset()
        {
            var app = ImportExportFile(exportGrids: false);
            var doc = app.ActiveUIDocument.Document;
            // The mapping setting is saved so the finally block can put it back.
            bool allowMapping = BIMConnectSettings.AllowFamilyMapping;
            using (var t = new Transaction(doc, "Add"))
            {
                t.Start();
                doc.LoadFamily(ImportTests.Data("C.rfa"), out Family family);
                var symbol = (FamilySymbol)doc.GetElement(family.GetFamilySymbolIds().First());
                symbol.Activate();
                var level = new FilteredElementCollector(doc).OfClass(typeof(Level)).Cast<Level>().First();
                doc.Create.NewFamilyInstance(Line.CreateBound(new XYZ(0, 0, 10), new XYZ(10, 0, 10)), symbol, level, StructuralType.Beam);
                t.Commit();
            }
            BIMConnectSettings.AllowFamilyMapping = true;
            try
            {
                // The C family without lips is exported as a U section; H is expected as 0.2 m and
                // E, the centroid offset, as 0.025 m.
                var section = (IGREXSectionTypeU)HostModel(app).OfType<GREXBeam>().Single().SectionStart;
                Assert.Equal(0.2, section.H, 6);
                Assert.Equal(0.025, section.E, 6);
            }
            finally
            {
                BIMConnectSettings.AllowFamilyMapping = allowMapping;
            }
        }

        [Fact]
        public void AHubGivesANodeWithEachMembersForcesAndMomentsPerCombinationAtTheEndThatMeetsIt()
        {
            var app = ImportTests.StartWithFamilies();
            var doc = ImportTests.Import(app, ImportExportFormat.kSMLX, ImportTests.Data("frame.smlx"), dlg =>
            {
                ImportTests.Map(dlg, "W310X60", "M_W-Wide Flange", "W310X60");
                ImportTests.Map(dlg, "W250X73", "M_W-Wide Flange-Column", "W250X73");
                dlg.Controls.Find("buttonOK", true).OfType<System.Windows.Forms.Button>().Single().PerformClick();
            });
            var members = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().ToArray();
            var beam = members.Single(m => m.Symbol.Name == "W310X60");
            var column = members.Single(m => m.Symbol.Name == "W250X73");
            using (var t = new Transaction(doc, "Results"))
            {
                t.Start();
                // The beam starts and the column ends at the hub, 3 m up.
                Hub.Create(doc, new XYZ(0, 0, 3 / 0.3048), new[] { beam.Id, column.Id });
                var package = ResultsAccess.CreateResultsAccess(doc).CreateResultsPackage("Analysis results");
                var types = new[] { LinearResultType.Fx, LinearResultType.Fy, LinearResultType.Fz, LinearResultType.Mx, LinearResultType.My, LinearResultType.Mz };
                int combination = 0;
                foreach (var name in new[] { "ULS1", "ULS2" })
                {
                    var load = LoadCombination.Create(doc, name).Id;
                    // The counter is 1 for ULS1 and 2 for ULS2, feeding the values below.
                    combination++;
                    foreach (var member in members)
                        for (int i = 0; i < types.Length; i++)
                            // At the start 10*combination + i + 1, at the end 100 more.
                            package.SetLineGraph(member.Id, load, types[i], new[] { 0.0, 1.0 }, new[] { 10.0 * combination + i + 1, 10.0 * combination + i + 101 });
                }
                t.Commit();
            }

            var node = HostModel(app).OfType<GREXNode>().Single();
            // The node's efforts are read through reflection from the private field _efforts;
            // renaming that field breaks this test.
            var efforts = ((System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, GREXEffort>>)node.GetType()
                .GetField("_efforts", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(node)).Select(e => e.Value);
            string Torsor(GREXEffort e) => string.Join(",", e.Torsor.Fx, e.Torsor.Fy, e.Torsor.Fz, e.Torsor.Mx, e.Torsor.My, e.Torsor.Mz);
            // The beam's start values, with the analysis reader's signs for a beam: Fy and Mx turned.
            Assert.Equal(new[] { "ULS1 11,-12,13,-14,15,16", "ULS2 21,-22,23,-24,25,26" },
                         efforts.Where(e => e.Link is GREXBeam).Select(e => e.LoadCase + " " + Torsor(e)));
            // The column's end values, with the signs for a column: Fz and My turned.
            Assert.Equal(new[] { "ULS1 111,112,-113,114,-115,116", "ULS2 121,122,-123,124,-125,126" },
                         efforts.Where(e => e.Link is GREXColumn).Select(e => e.LoadCase + " " + Torsor(e)));
        }

        [Fact]
        public void WallsAndSlabsComeBackWithTheirOutlinesAndWhatTheFactoryDoesNotTakeStaysOut()
        {
            var app = TestHost.Start(clearSettings: false);
            ImportTests.Import(app, ImportExportFormat.kSMLX, ImportTests.Data("parts.smlx"));
            BIMConnectSettings.ViewBasedExport = false;
            var objects = HostModel(app);
            // Points are printed with the invariant culture and at most three decimals, so the
            // expected strings do not depend on the machine's culture.
            string Outline(IGREXSurface surface) => string.Join(" ", Enumerable.Range(0, surface.NbOfPoints).Select(i => surface.get_Point(i))
                .Select(p => string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.###},{1:0.###},{2:0.###})", p.x, p.y, p.z)));
            var wall = objects.OfType<GREXWall>().Single(w => w.ID == 40);
            Assert.Equal("(0,6,0) (5,6,0) (5,6,3) (0,6,3)", Outline(wall));
            Assert.Equal(0.2, wall.Thickness, 6);
            var slab = objects.OfType<GREXSlab>().Single();
            Assert.Equal("(0,0,3) (6,0,3) (6,4,3) (0,4,3)", Outline(slab));
            Assert.Equal(1, slab.NbOfCutOuts);
            // The slab's opening and sketch are no objects of their own.
            Assert.Equal(new[] { 10, 20, 30, 40, 50, 60, 70 }, objects.OfType<IGREXMember>().Where(o => !(o is GREXPlateFold)).Select(o => o.ID).OrderBy(i => i));
        }

        [Fact]
        public void AFrameGivesItsSweptProfileOrElseItsAnalyticalCurve()
        {
            var doc = ImportTests.StartWithFamilies().ActiveUIDocument.Document;
            FamilyInstance swept, plain;
            using (var t = new Transaction(doc, "Add"))
            {
                t.Start();
                var symbol = new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>().First(s => s.Name == "W310X60");
                symbol.Activate();
                var level = Level.Create(doc, 0);
                swept = doc.Create.NewFamilyInstance(Line.CreateBound(new XYZ(0, 0, 10), new XYZ(10, 0, 10)), symbol, level, StructuralType.Beam);
                plain = doc.Create.NewFamilyInstance(Line.CreateBound(new XYZ(0, 5, 10), new XYZ(10, 5, 10)), symbol, level, StructuralType.Beam);
                t.Commit();
            }
            // The profile is two opposite lines over the same segment, giving two curves.
            var profile = new Profile();
            profile.Curves.Append(Line.CreateBound(new XYZ(0, 0, 0), new XYZ(1, 0, 0)));
            profile.Curves.Append(Line.CreateBound(new XYZ(1, 0, 0), new XYZ(0, 0, 0)));
            swept.SweptProfile = new SweptProfile(profile);

            // A frame with a swept profile gives the profile's curves, two here.
            Assert.Equal(2, Utils.RevitLinkUtils.GetCurvesFromFrame(swept).Size);
            // The plain frame gives a single curve whose end lies at Y 5 ft, where it was drawn.
            Assert.Equal(5, Assert.Single(Utils.RevitLinkUtils.GetCurvesFromFrame(plain)).GetEndPoint(1).Y, 6);
        }

        [Fact]
        public void WithTheViewSettingOnlyWhatTheActiveViewShowsComesOut()
        {
            var app = ImportExportFile();
            var doc = app.ActiveUIDocument.Document;
            var column = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Single();
            using (var t = new Transaction(doc, "View"))
            {
                t.Start();
                var type = new FilteredElementCollector(doc).OfClass(typeof(ViewFamilyType)).First();
                var view = View3D.CreateIsometric(doc, type.Id);
                // Isolating the column permanently in a new 3D view leaves the plate and the load
                // out of what the view shows.
                view.IsolateElementTemporary(column.Id);
                view.ConvertTemporaryHideIsolateToPermanent();
                t.Commit();
            }
            // The setting is turned on only here and turned off again in the finally block
            // whatever the asserts do.
            BIMConnectSettings.ViewBasedExport = true;
            try
            {
                var objects = HostModel(app);
                Assert.Equal(20, objects.OfType<GREXColumn>().Single().ID);
                Assert.Empty(objects.OfType<GREXPlate>());
                Assert.Empty(objects.OfType<GREXLoad>());
            }
            finally
            {
                BIMConnectSettings.ViewBasedExport = false;
            }
        }
    }
}
