/*
 * Drives the add-in's import through the same steps as its command: an exchange file is read into
 * a GREX model, then BIMConnectImporter turns it into family instances, levels, grids and loads in
 * the active document. While Import runs, a Windows Forms timer polls the open forms, and the
 * test's callback answers the section mapping dialog through Map and a button click.
 * StartWithFamilies and StartWithFamilyW load families in a transaction first, so sections have
 * types to resolve to. Describe renders each member as text with its ends in metres. Other tests
 * call readers, the queue, level lookup, family resolution, transactions and error reporting
 * directly.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BIMConnect.Objects;
using BIMConnect.Utils;
using Xunit;

namespace BIMConnect.Tests
{
    public class ImportTests
    {
        /// <summary>
        /// CodeBase is a URI, so its LocalPath is taken to get a file path before the directory is
        /// read.
        /// </summary>
        private static readonly string TestDir = Path.GetDirectoryName(new Uri(typeof(ImportTests).Assembly.CodeBase).LocalPath);
        /// <summary>
        /// Climbs four directories from the test output folder to reach the content library whose
        /// families the tests load.
        /// </summary>
        private static readonly string ContentDir = Path.Combine(TestDir, "..", "..", "..", "..", "stubs", "Host", "Content", "Libraries", "US Metric");

        /// <summary>
        /// Resolves a test input file in the Data folder beside the test assembly.
        /// </summary>
        public static string Data(string name) => Path.Combine(TestDir, "Data", name);

        /// <summary>
        /// Does what the Import command does once its format and file dialogs are answered: reads the file, then
        /// imports it; the mapping dialog, when it shows, is handled by onMapping.
        /// </summary>
        public static Document Import(UIApplication app, ImportExportFormat format, string file, Action<BIMConnectImportMappingDlg> onMapping = null)
        {
            // The link must initialise for this application before the cache is cleared and the
            // format is set.
            Assert.Equal(Result.Succeeded, RevitLinkUtils.InitApplication(app, false));
            // Cleared before and after the import so nothing cached from an earlier test's
            // document is reused.
            RevitCache.ClearAll();
            // FileFormat is static state, so it must be set before the importer runs.
            RevitLinkUtils.FileFormat = format;
            GREXModel model = new GREXModelClass();
            // The reader fills model through ref; its boolean result is not asserted here.
            new ExchangeFormatsManager(format, false).Execute(ref model, file);
            // A Windows Forms timer ticks on the UI thread's message loop, so it can fire while
            // the importer shows a dialog and waits on it.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // Only a visible dialog counts; until one appears, each tick returns and the next
                // tries again.
                var dlg = Application.OpenForms.OfType<BIMConnectImportMappingDlg>().FirstOrDefault(f => f.Visible);
                if (dlg == null)
                    return;
                // Stopped before the callback so a later tick cannot run it a second time while it
                // is still clicking the dialog.
                timer.Stop();
                onMapping(dlg);
            };
            timer.Start();
            // The import must report success even when the mapping is cancelled, as
            // AnEmptyFileOrACancelledMappingCreatesNothing relies on.
            Assert.True(new BIMConnectImporter(true).Import(model, file));
            // Stopped again for the case where no dialog appeared, so the timer does not run on
            // into the next test.
            timer.Stop();
            RevitCache.ClearAll();
            // The importer works on the active document, so that document is what the checks read.
            return app.ActiveUIDocument.Document;
        }

        /// <summary>A document holding the host's framing and column families, as a user's template would.</summary>
        public static UIApplication StartWithFamilies()
        {
            // Settings kept from earlier tests may still hold section mappings, which is why Map
            // allows a section to have no row.
            var app = TestHost.Start(clearSettings: false);
            var doc = app.ActiveUIDocument.Document;
            // Loading families changes the document, so it needs an open transaction.
            using (var t = new Transaction(doc, "Load"))
            {
                t.Start();
                // The family names here are the ones the tests pass to Map: M_W-Wide Flange for
                // beams and M_W-Wide Flange-Column for columns.
                doc.LoadFamily(Path.Combine(ContentDir, "Structural Framing", "M_W-Wide Flange.rfa"), out Family framing);
                doc.LoadFamily(Path.Combine(ContentDir, "Structural Columns", "M_W-Wide Flange-Column.rfa"), out Family columns);
                t.Commit();
            }
            return app;
        }

        /// <summary>Picks the family type for the section's row; a section mapped by an earlier test has no row.</summary>
        public static void Map(BIMConnectImportMappingDlg dlg, string section, string family, string type)
        {
            // Find searches nested controls; Single fails the test unless exactly one grid has
            // this name.
            var grid = (DataGridView)dlg.Controls.Find("m_dataGridView", true).Single();
            // Column 1 holds the section name, columns 3 and 4 take the family and type; every
            // matching row is set, and none matching leaves the grid as it was.
            foreach (var row in grid.Rows.Cast<DataGridViewRow>().Where(r => (string)r.Cells[1].Value == section))
            {
                row.Cells[3].Value = family;
                row.Cells[4].Value = type;
            }
        }

        /// <summary>
        /// Joins family, type, level name and both curve ends in metres, such as "M_W-Wide Flange
        /// W310X60 Level 1 (0,0,3) (6,0,3)"; a missing level gives null, which string.Join writes
        /// as empty.
        /// </summary>
        public static string Describe(FamilyInstance instance)
        {
            // The cast requires a curve-based location, as beams and columns have here.
            var curve = ((LocationCurve)instance.Location).Curve;
            return string.Join(" ", instance.Symbol.FamilyName, instance.Symbol.Name, instance.Document.GetElement(instance.LevelId)?.Name,
                               curve.GetEndPoint(0).MeterFromFeet(), curve.GetEndPoint(1).MeterFromFeet());
        }

        [Fact]
        public void SdnfImportMapsTheUnknownSectionsAndCreatesTheMembers()
        {
            var app = StartWithFamilies();
            // Records that the dialog appeared, since all three sections in this file need a
            // mapping.
            bool shown = false;
            var doc = Import(app, ImportExportFormat.kSDNF, Data("frame.sdnf"), dlg =>
            {
                shown = true;
                Map(dlg, "W310X60", "M_W-Wide Flange", "W310X60");
                // A section may be mapped to a type of another name; the created beam carries the
                // chosen type W410X46.1.
                Map(dlg, "UB254X146X31", "M_W-Wide Flange", "W410X46.1");
                Map(dlg, "W250X73", "M_W-Wide Flange-Column", "W250X73");
                dlg.Controls.Find("buttonOK", true).OfType<Button>().Single().PerformClick();
            });

            Assert.True(shown);
            // The file names no levels: the beams make one at their height, the columns one at their base.
            Assert.Equal(new[]
            {
                "M_W-Wide Flange W310X60 Level 1 (0,0,3) (6,0,3)",
                "M_W-Wide Flange W410X46.1 Level 1 (0,6,3) (6,6,3)",
                "M_W-Wide Flange-Column W250X73 Level 2 (0,0,0) (0,0,3)",
                "M_W-Wide Flange-Column W250X73 Level 2 (6,0,0) (6,0,3)"
            }, new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Select(Describe));
            // The importer's report in the temp folder counts the created objects by kind.
            string report = File.ReadAllText(Path.Combine(Path.GetTempPath(), "ASAC_Import_log "));
            // Two beams and two columns match the four instances checked above.
            Assert.Contains("Beam : 2", report);
            Assert.Contains("Column : 2", report);
        }
    }

    public class ImportFormatTests
    {
        [Fact]
        public void SmlxImportAddsTheGridLinesAndTheMembersOnTheFileLevels()
        {
            var app = ImportTests.StartWithFamilies();
            var doc = ImportTests.Import(app, ImportExportFormat.kSMLX, ImportTests.Data("frame.smlx"), dlg =>
            {
                ImportTests.Map(dlg, "W310X60", "M_W-Wide Flange", "W310X60");
                ImportTests.Map(dlg, "W250X73", "M_W-Wide Flange-Column", "W250X73");
                dlg.Controls.Find("buttonOK", true).OfType<Button>().Single().PerformClick();
            });
            // Grid names come from the file and are sorted so the check does not depend on
            // creation order.
            Assert.Equal(new[] { "1", "A", "B" }, new FilteredElementCollector(doc).OfClass(typeof(Grid)).Select(g => g.Name).OrderBy(n => n));
            // Unlike the SDNF case, the levels come from the file, so the beam sits on Level 2 and
            // the column on Level 1.
            Assert.Equal(new[]
            {
                "M_W-Wide Flange W310X60 Level 2 (0,0,3) (6,0,3)",
                "M_W-Wide Flange-Column W250X73 Level 1 (0,0,0) (0,0,3)"
            }, new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Select(ImportTests.Describe));
        }
    }

    public class ImportRuleTests
    {
        /// <summary>
        /// Loads W.rfa from Data; its family is named W, as the expected "W W200X46" shows.
        /// </summary>
        internal static UIApplication StartWithFamilyW()
        {
            var app = TestHost.Start(clearSettings: false);
            var doc = app.ActiveUIDocument.Document;
            using (var t = new Transaction(doc, "Load"))
            {
                t.Start();
                doc.LoadFamily(ImportTests.Data("W.rfa"), out Family family);
                t.Commit();
            }
            return app;
        }

        private static string[] Instances(Document doc) =>
            new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Select(ImportTests.Describe).ToArray();

        [Fact]
        public void SdnfLengthsReachTheModelInMetresWhateverTheFileUnitAndVersion()
        {
            GREXModel feet = new GREXModelClass(), mm = new GREXModelClass();
            // LastSDNFVersion is overwritten by each read, so it is checked straight after each
            // one.
            Assert.True(new ExchangeFormatsManager(ImportExportFormat.kSDNF, false).Execute(ref feet, ImportTests.Data("frame-feet.sdnf")));
            Assert.Equal("2.0", GREXFileReaders.LastSDNFVersion);
            Assert.True(new ExchangeFormatsManager(ImportExportFormat.kSDNF, false).Execute(ref mm, ImportTests.Data("frame.sdnf")));
            Assert.Equal("3.0", GREXFileReaders.LastSDNFVersion);

            var inFeet = ((IGREXModel)feet).Objects.OfType<GREXBeam>().Single();
            var inMM = ((IGREXModel)mm).Objects.OfType<GREXBeam>().First();
            // Feet become metres by 0.3048: 20 ft gives 6.096 m and 10 ft gives 3.048 m.
            Assert.Equal(6.096, inFeet.CADEnd.x, 6);
            Assert.Equal(3.048, inFeet.CADEnd.z, 6);
            // The same frame in millimetres gives 6000 mm as 6 m and 3000 mm as 3 m.
            Assert.Equal(6.0, inMM.CADEnd.x, 6);
            Assert.Equal(3.0, inMM.CADEnd.z, 6);
        }

        [Fact]
        public void Cis2AndUnreadableFilesLeaveTheModelEmpty()
        {
            GREXModel model = new GREXModelClass();
            // The CIS2 reader and the SMLX reader both refuse an SDNF file.
            Assert.False(new ExchangeFormatsManager(ImportExportFormat.kCIS2, false).Execute(ref model, ImportTests.Data("frame.sdnf")));
            Assert.False(new ExchangeFormatsManager(ImportExportFormat.kSMLX, false).Execute(ref model, ImportTests.Data("frame.sdnf")));
            // One model takes both failed reads and still holds no objects.
            Assert.Empty(((IGREXModel)model).Objects);
        }

        [Fact]
        public void QueueGivesLowestRankFirstAndEqualRanksInArrivalOrder()
        {
            // The evaluator ranks each object by kind; Dequeue returns the lowest rank first.
            var queue = new PriorityQueue<double, IGREXObject>();
            var evaluator = new GREXObjectEvaluator();
            IGREXObject joint = new GREXJointClass(), bolt = new GREXBoltPatternClass(), beam = new GREXBeamClass(), column = new GREXColumnClass(),
                footing = new GREXFootingCClass(), wall = new GREXWall(), grid = new GREXGridClass();
            foreach (var obj in new[] { joint, bolt, beam, footing, column, wall, grid })
                queue.Enqueue(obj, evaluator);
            var order = new System.Collections.Generic.List<IGREXObject>();
            while (queue.HasItems)
                order.Add(queue.Dequeue());
            // Footing is enqueued before column but comes out after it, so the two have different
            // ranks.
            Assert.Equal(new[] { grid, wall, beam, column, footing, bolt, joint }, order);
            // An empty queue returns null rather than throwing.
            Assert.Null(queue.Dequeue());
            // Every rank given lies within -0.5 to 99.5.
            Assert.All(order, o => Assert.InRange(evaluator.GetPriority(o), -0.5, 99.5));
        }

        [Fact]
        public void LevelForAHeightIsTheHighestAtOrBelowItOrANewOne()
        {
            var app = TestHost.Start(clearSettings: false);
            var doc = app.ActiveUIDocument.Document;
            using (var t = new Transaction(doc, "Levels"))
            {
                t.Start();
                // Elevations are in the host's internal units; levels are made inside the
                // transaction because lookup may create one.
                Level ground = Level.Create(doc, 0), first = Level.Create(doc, 10);
                Assert.Same(ground, RevitLevels.GetRevitLevel(app, 5));
                Assert.Same(first, RevitLevels.GetRevitLevel(app, 10.00001));
                // With a second height the call still returns an existing level: (8, 12) gives the
                // one at 10 and (5, 0) the one at 0.
                Assert.Same(first, RevitLevels.GetRevitLevel(app, 8, 12));
                Assert.Same(ground, RevitLevels.GetRevitLevel(app, 5, 0));
                // No level is at or below -3, so a new one is created at that height, making three
                // levels.
                Level below = RevitLevels.GetRevitLevel(app, -3);
                Assert.Equal(-3, below.Elevation, 6);
                Assert.Equal(3, new FilteredElementCollector(doc).OfClass(typeof(Level)).Count());
                t.Commit();
            }
        }

        [Fact]
        public void SectionsResolveByFamilyTypeAndTheOthersGoToTheDialog()
        {
            var app = StartWithFamilyW();
            var doc = app.ActiveUIDocument.Document;
            // Only the first is resolvable: W.rfa holds W200X46 as a column, HEA200 has no loaded
            // family, and the same W section as a beam does not match.
            var known = new Autodesk.FamilyMapping.FamilyDescriptor("W200X46", "W", "AISC", Autodesk.FamilyMapping.SyncObjectType.Column, false, false);
            var unknown = new Autodesk.FamilyMapping.FamilyDescriptor("HEA200", "HEA", "EURO", Autodesk.FamilyMapping.SyncObjectType.Column, false, false);
            var asBeam = new Autodesk.FamilyMapping.FamilyDescriptor("W200X46", "W", "AISC", Autodesk.FamilyMapping.SyncObjectType.Beam, false, false);
            var unresolved = Autodesk.FamilyMapping.FamilyMappingUtils.Instance.ResolveDescriptors(
                new Autodesk.IndexingService.Service(RevitLinkUtils.GetOrCreateUserApplicationPath()), new ProfileDataProvider(), doc,
                new Autodesk.FamilyMapping.FamilyDescriptorArray { known, unknown, asBeam });
            // Unresolved descriptors come back in input order; these are the ones the mapping
            // dialog would show.
            Assert.Equal(new[] { unknown, asBeam }, unresolved);
            // Resolving also records the symbol, so it can be looked up by standard, section and
            // object type.
            Assert.NotEqual(ElementId.InvalidElementId, Autodesk.FamilyMapping.FamilyMappingUtils.Instance.GetSymbolId("AISC", "W200X46", Autodesk.FamilyMapping.SyncObjectType.Column));
        }

        [Fact]
        public void ConcreteMembersSharingASectionAskForTheConcreteFamilyOnly()
        {
            GREXModel model = new GREXModelClass();
            Assert.True(new ExchangeFormatsManager(ImportExportFormat.kSMLX, false).Execute(ref model, ImportTests.Data("concrete.smlx")));
            // Several concrete members share one section, yet only a single beam descriptor is
            // asked for.
            var descriptors = RevitLinkUtils.GetDescriptors(((IGREXModel)model).Objects.Cast<IGREXObject>());
            Assert.Equal(new[] { "R300X500 Beam True" }, descriptors.Select(d => d.SectionName + " " + d.ObjectType + " " + d.IsConcrete));
        }

        [Fact]
        public void AnObjectItsWrapperRefusesIsLeftOutAndTheRestComesIn()
        {
            var app = StartWithFamilyW();
            // No callback is given: W200X46 resolves through the loaded W family, so the dialog
            // does not show.
            var doc = ImportTests.Import(app, ImportExportFormat.kSMLX, ImportTests.Data("refused.smlx"));
            Assert.Equal(new[] { "W W200X46 Level 1 (0,0,0) (0,0,3)" }, Instances(doc));
        }

        [Fact]
        public void APolyBeamComesInAsOneBeamPerSegmentWithoutJoins()
        {
            var app = ImportTests.StartWithFamilies();
            var doc = ImportTests.Import(app, ImportExportFormat.kSMLX, ImportTests.Data("polybeam.smlx"), dlg =>
            {
                ImportTests.Map(dlg, "W310X60", "M_W-Wide Flange", "W310X60");
                dlg.Controls.Find("buttonOK", true).OfType<Button>().Single().PerformClick();
            });
            var beams = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().ToArray();
            // The two segments share the point (3,0,3); each becomes its own beam.
            Assert.Equal(new[] { "M_W-Wide Flange W310X60 Level 1 (0,0,3) (3,0,3)", "M_W-Wide Flange W310X60 Level 1 (3,0,3) (6,2,3)" },
                         beams.Select(ImportTests.Describe));
            // Joins are turned off at both ends of every segment.
            Assert.All(beams, b => Assert.False(Autodesk.Revit.DB.Structure.StructuralFramingUtils.IsJoinAllowedAtEnd(b, 0) ||
                                                Autodesk.Revit.DB.Structure.StructuralFramingUtils.IsJoinAllowedAtEnd(b, 1)));
        }

        [Fact]
        public void AChangeThatFailsInsideTheImportTransactionIsRolledBackAndReachesTheCaller()
        {
            var doc = TestHost.Start().ActiveUIDocument.Document;
            Assert.ThrowsAny<Exception>(() => TransactionManager.StartAndCommit(doc, "Import", () =>
            {
                // The second material with the same name throws, and the first is rolled back with
                // the transaction, so no material remains.
                Material.Create(doc, "S355");
                return Material.Create(doc, "S355");
            }));
            Assert.Empty(new FilteredElementCollector(doc).OfClass(typeof(Material)));
        }

        [Fact]
        public void AnErrorIsStillShownWhenItsLogFileCannotBeWritten()
        {
            TestHost.Start();
            // DumpException writes to this file under the user's application data.
            string log = Path.Combine(RevitLinkUtils.GetOrCreateUserApplicationPath(), "BIMConnectLog.err");
            var timer = new Timer { Interval = 50 };
            bool shown = false;
            timer.Tick += (s, e) =>
            {
                // The message box is found by its title, the R176 resource string.
                var box = Application.OpenForms.Cast<System.Windows.Forms.Form>().FirstOrDefault(f => f.Visible && f.Text == BIMConnectResManager.GetString("R176"));
                if (box == null)
                    return;
                shown = true;
                box.Close();
            };
            // Another program holds the log open.
            using (new FileStream(log, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
            {
                // FileShare.None makes every other open of the log fail while this stream is held.
                timer.Start();
                // The message box must still show although the log cannot be written; the timer
                // closes it so the call can return.
                ExceptionDumper.DumpException(new InvalidOperationException("Failed"));
                timer.Stop();
            }
            Assert.True(shown);
        }

        [Fact]
        public void AnEmptyFileOrACancelledMappingCreatesNothing()
        {
            var app = ImportTests.StartWithFamilies();
            // An empty file gives no sections, so no dialog shows and no callback is needed.
            var doc = ImportTests.Import(app, ImportExportFormat.kSMLX, ImportTests.Data("empty.smlx"));
            Assert.Empty(Instances(doc));
            // Cancelling the mapping of the unknown sections leaves the document without
            // instances, though the import still reports success.
            doc = ImportTests.Import(app, ImportExportFormat.kSMLX, ImportTests.Data("unknown.smlx"),
                                     dlg => dlg.Controls.Find("buttonCancel", true).OfType<Button>().Single().PerformClick());
            Assert.Empty(Instances(doc));
        }
    }

    internal static class MetreText
    {
        /// <summary>
        /// Scales feet to metres by 0.3048 and writes up to three decimals in the invariant
        /// culture, so 9.8425 ft prints as "3".
        /// </summary>
        public static string MeterFromFeet(this XYZ p) => string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.###},{1:0.###},{2:0.###})", p.X * 0.3048, p.Y * 0.3048, p.Z * 0.3048);
    }
}
