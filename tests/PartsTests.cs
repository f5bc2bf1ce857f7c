/*
 * Checks that importing SMLX files into a test host builds the expected steel plates, folded
 * plates, floors, openings, walls, footings and features, and that parts which cannot be built
 * whole are left out. Each test starts the host with clearSettings set to false and imports a data
 * file through ImportTests.Import. It then reads elements back by class with Of, or reaches steel
 * objects by asking the document for the filer object behind every element. Positions are compared
 * as strings: steel points in millimetres through Mm, and Revit points converted from feet to
 * metres through M. The last test builds cut-outs and a round hole by hand and creates all three
 * on the imported wall inside one transaction.
 */
using System.IO;
using System.Linq;
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.Connection;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.AdvanceSteel.Runtime;
using Autodesk.Revit.DB;
using BIMConnect.Objects;
using BIMConnect.Objects.Features;
using BIMConnect.Utils;
using Xunit;

namespace BIMConnect.Tests
{
    /// <summary>Plates, slabs, walls and footings with their features, as the import brings them in.</summary>
    public class PartsTests
    {
        /// <summary>
        /// Uses invariant culture with at most one decimal, so a point at 250.0, 250.0, -10.0
        /// prints as "(250,250,-10)" on any machine locale.
        /// </summary>
        private static string Mm(Point3d p) => string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.#},{1:0.#},{2:0.#})", p.x, p.y, p.z);

        /// <summary>
        /// Revit lengths are in feet, and 0.3048 turns them into metres rounded to three decimals.
        /// For example, an X of 10 ft prints as 3.048.
        /// </summary>
        private static string M(XYZ p) => string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.###},{1:0.###},{2:0.###})", p.X * 0.3048, p.Y * 0.3048, p.Z * 0.3048);

        /// <summary>
        /// Takes the plate's outer contour through a fresh Matrix3d in the normal body context and
        /// joins its vertices in Mm form. This gives one space-separated string per plate that a
        /// test can compare whole.
        /// </summary>
        private static string Outline(Plate plate) =>
            string.Join(" ", plate.GetOuterContour(new Matrix3d(), false, false, Autodesk.AdvanceSteel.Modeler.BodyContext.eBodyContext.kNormal).Vertices.Select(Mm));

        /// <summary>
        /// OfClass already narrows the collector to elements of type T, so the Cast only restates
        /// the type.
        /// </summary>
        private static T[] Of<T>(Document doc) where T : Element => new FilteredElementCollector(doc).OfClass(typeof(T)).Cast<T>().ToArray();

        private static Document ImportParts() => ImportTests.Import(TestHost.Start(clearSettings: false), ImportExportFormat.kSMLX, ImportTests.Data("parts.smlx"));

        [Fact]
        public void PlatesSlabsWallsAndFootingsComeInWithTheirFeatures()
        {
            var doc = ImportParts();

            // OfType<Plate> keeps folded plates as well, so the plain plate has to be picked out
            // by excluding FoldedPlate.
            var steel = new FilteredElementCollector(doc).Select(e => doc.GetFilerObject(new Reference(e))).OfType<Plate>().ToArray();
            var plate = steel.Single(p => !(p is FoldedPlate));
            Assert.Equal(20, plate.Thickness);
            // The outline lies at the file's offset, half the thickness below the points.
            Assert.Equal("(0,0,-10) (1000,0,-10) (1000,500,-10) (0,500,-10)", Outline(plate));
            // Features come back as ids that are opened through DatabaseManager.Open. Single
            // requires exactly one connection hole on the plate.
            var hole = plate.GetFeatures(true).Select(DatabaseManager.Open).OfType<ConnectionHoleFeature>().Single();
            Assert.Equal(22, hole.Hole.Diameter);
            // The hole's origin lies on the same lowered plane as the outline, at z -10.
            Assert.Equal("(250,250,-10)", Mm(hole.CS.GetOrigin()));

            // The main fold lies flat, and the second fold rises 300 from their shared edge at y
            // 2500.
            var folds = steel.OfType<FoldedPlate>().Single().GetAllFolds();
            Assert.Equal(new[] { "(0,2000,0) (1000,2000,0) (1000,2500,0) (0,2500,0)", "(0,2500,0) (1000,2500,0) (1000,2500,300) (0,2500,300)" },
                         folds.Select(Outline));

            var floor = Of<Floor>(doc).Single();
            Assert.Equal("ASAC - 0.82 C30/37", floor.Name);
            var opening = Of<Opening>(doc).Single();
            Assert.Same(floor, opening.Host);
            // Each boundary curve is compared by its start point only. Together they give the
            // corners of a 1 m square at a height of 3 m.
            Assert.Equal(new[] { "(2,1,3)", "(3,1,3)", "(3,2,3)", "(2,2,3)" }, opening.BoundaryCurves.Cast<Curve>().Select(c => M(c.GetEndPoint(0))));

            var walls = Of<Wall>(doc);
            // Walls are indexed in collector order: the first has a straight location line and the
            // second an arc.
            var straight = ((LocationCurve)walls[0].Location).Curve;
            Assert.Equal("(0,6,0) (5,6,0)", M(straight.GetEndPoint(0)) + " " + M(straight.GetEndPoint(1)));
            var arc = (Arc)((LocationCurve)walls[1].Location).Curve;
            // The radius is converted from feet to metres and compared to six decimals.
            Assert.Equal(3, arc.Radius * 0.3048, 6);
            Assert.Equal("(10,3,0)", M(arc.Center));

            var footing = Of<FamilyInstance>(doc).Single();
            Assert.Equal("(8,8,-0.5)", M(((LocationPoint)footing.Location).Point));
            // The single wall foundation must hang on the straight wall.
            Assert.Equal(walls[0].Id, Of<WallFoundation>(doc).Single().WallId);
        }

        [Fact]
        public void ASlabTypeIsCopiedFromTheOnlyFloorTypeOfTheDocument()
        {
            var app = TestHost.Start(clearSettings: false);
            var doc = app.ActiveUIDocument.Document;
            // Deleting an element needs an open transaction, so the floor type is removed and
            // committed before the import runs.
            using (var t = new Transaction(doc, "Delete"))
            {
                t.Start();
                doc.Delete(Of<FloorType>(doc).First().Id);
                t.Commit();
            }
            ImportTests.Import(app, ImportExportFormat.kSMLX, ImportTests.Data("parts.smlx"));
            // The slab still gets its own named type, copied from whatever floor type the document
            // has left.
            Assert.Equal("ASAC - 0.82 C30/37", Of<Floor>(doc).Single().Name);
        }

        [Fact]
        public void ASlabWhoseTypeCannotBeMadeIsLeftOutWithNoHalfMadeType()
        {
            // slab-negative.smlx holds a slab whose type cannot be built.
            var doc = ImportTests.Import(TestHost.Start(clearSettings: false), ImportExportFormat.kSMLX, ImportTests.Data("slab-negative.smlx"));
            Assert.Empty(Of<Floor>(doc));
            // Besides the missing floor, no partly built type with the import's prefix may remain.
            Assert.DoesNotContain(Of<FloorType>(doc), t => t.Name.StartsWith("ASAC"));
        }

        [Fact]
        public void FootingsFindTheirWallAndWhatCannotComeInIsLeftOut()
        {
            // The wall comes after its footings in the file: walls are made first. The footing with no wall and the
            // special part, which makes no element, are left out.
            var doc = ImportTests.Import(TestHost.Start(clearSettings: false), ImportExportFormat.kSMLX, ImportTests.Data("footing.smlx"));
            var wall = Of<Wall>(doc).Single();
            var footing = Of<WallFoundation>(doc).Single();
            Assert.Equal(wall.Id, footing.WallId);
            // The wall's cut-out is placed by its coordinate system: an opening in the wall between its corners.
            var opening = Of<Opening>(doc).Single();
            Assert.Same(wall, opening.Host);
            // BoundaryRect gives two opposite corners in metres: the opening spans 1 m along the
            // wall at y 6 and runs from 0.5 m to 1.5 m up.
            Assert.Equal(new[] { "(1,6,0.5)", "(2,6,1.5)" }, opening.BoundaryRect.Select(M));
            // The import writes a log to the temp folder; the report must count one continuous
            // footing and name the id of the object that was left out.
            string report = System.IO.File.ReadAllText(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ASAC_Import_log "));
            Assert.Contains("Continuous footing : 1", report);
            Assert.Contains("GTC ID : 12 ", report);
        }

        [Fact]
        public void EachFoldIsJoinedToTheFoldThatDrivesIt()
        {
            // The main fold drives two folds; the second of them, not the first, drives the last.
            var doc = ImportTests.Import(TestHost.Start(clearSettings: false), ImportExportFormat.kSMLX, ImportTests.Data("folds.smlx"));
            var plate = new FilteredElementCollector(doc).Select(e => doc.GetFilerObject(new Reference(e))).OfType<FoldedPlate>().Single();
            var folds = plate.GetAllFolds();
            // Each relation is turned into the indices of its driver and driven plates in
            // GetAllFolds order, so "2>3" means the fold at index 2 drives the one at index 3. A
            // plate missing from the folds would give -1.
            Assert.Equal(new[] { "0>1", "0>2", "2>3" },
                         plate.GetAllFoldRelations().Select(r => System.Array.IndexOf(folds, r.DriverPlate) + ">" + System.Array.IndexOf(folds, r.DrivenPlate)));
        }

        [Fact]
        public void AFoldedPlateThatCannotBeReadWholeIsLeftOut()
        {
            // The relation names no driven fold: no plate with only its main fold comes in.
            var doc = ImportTests.Import(TestHost.Start(clearSettings: false), ImportExportFormat.kSMLX, ImportTests.Data("fold-unlinked.smlx"));
            // No plate of any kind may be made, not even a plain plate from the main fold alone.
            Assert.Empty(new FilteredElementCollector(doc).Select(e => doc.GetFilerObject(new Reference(e))).OfType<Plate>());
        }

        [Fact]
        public void ASlabsAnalyticalSurfaceIsProjectedOntoItsFace()
        {
            var floor = Of<Floor>(ImportParts()).Single();
            // The slab's points are its bottom face: the analytical surface lies at the bottom of the slab.
            Assert.Equal(-4, floor.GetAnalyticalModel().get_Parameter(BuiltInParameter.STRUCTURAL_ANALYTICAL_PROJECT_FLOOR_PLANE).AsElementId().IntegerValue);
        }

        [Fact]
        public void AFeatureMadeInTheModelKeepsWhatItWasGiven()
        {
            var app = TestHost.Start(clearSettings: false);
            var doc = ImportTests.Import(app, ImportExportFormat.kSMLX, ImportTests.Data("footing.smlx"));
            // The mass template that cut-outs made as extrusions start from.
            app.Application.FamilyTemplatePath = ImportTests.Data("");
            // Builds a closed contour from x,z pairs in metres, each point on the wall's plane at
            // y 6 and converted to feet. An odd count of values would read past the array's end.
            Polyline3d Contour(params double[] xz)
            {
                var contour = new Polyline3d();
                for (int i = 0; i < xz.Length; i += 2)
                    contour.Append(new Point3d(xz[i], 6, xz[i + 1]).MeterToFeet());
                contour.IsClosed = true;
                return contour;
            }
            // A rectangle changed into a trapezoid is made as an extrusion, not as a wall opening between its corners,
            // and a triangle beside it gets an opening family of its own.
            var cut = new RevitCutOut(Contour(1, 0.5, 2, 0.5, 2, 1.5, 1, 1.5)) { Id = 1 };
            // Setting Contour after construction turns the rectangle into a trapezoid by pulling
            // its top edge in from 1..2 to 1.2..1.8.
            cut.Contour = Contour(1, 0.5, 2, 0.5, 1.8, 1.5, 1.2, 1.5);
            var triangle = new RevitCutOut(Contour(3, 0.5, 4, 0.5, 3.5, 1.5)) { Id = 2 };
            // A round hole (its family put beside the add-in's templates) keeps its location relative to its system.
            string family = Path.Combine(Path.GetDirectoryName(typeof(RevitRoundHole).Assembly.Location), "Family Templates", "AS_EXT_ROUND_HOLE.rfa");
            // Overwrites any earlier copy. The finally block deletes it again so no later test
            // finds it.
            File.Copy(ImportTests.Data("AS_EXT_ROUND_HOLE.rfa"), family, true);
            // The location (1,1,0) is relative to a system moved by (6,3,10). The expected
            // placement is 7, 4 and 10.05, so creation lifts it 0.05 above the translated point.
            var hole = new RevitRoundHole { CS = Matrix3d.GetTranslation(new Vector3d(6, 3, 10)) };
            hole.Locations.Add(new Point3d(1, 1, 0));
            try
            {
                // All three features are created in one transaction, each on the same imported
                // wall.
                using (var t = new Transaction(doc, "Features"))
                {
                    t.Start();
                    cut.CreateToRevit(app, Of<Wall>(doc).Single());
                    triangle.CreateToRevit(app, Of<Wall>(doc).Single());
                    hole.CreateToRevit(app, Of<Wall>(doc).Single());
                    t.Commit();
                }
            }
            finally
            {
                File.Delete(family);
            }
            // The only Opening is the one from the import, so neither new cut-out became a wall
            // opening.
            Assert.Single(Of<Opening>(doc));
            // The trapezoid and the triangle each get a distinct family whose name starts with
            // "Opening_".
            Assert.Equal(2, Of<FamilyInstance>(doc).Where(i => i.Symbol.FamilyName.StartsWith("Opening_")).Select(i => i.Symbol.Family.Id).Distinct().Count());
            var placed = Of<FamilyInstance>(doc).Single(i => i.Symbol.FamilyName == "AS_EXT_ROUND_HOLE");
            Assert.True(((LocationPoint)placed.Location).Point.IsAlmostEqualTo(new XYZ(7, 4, 10.05)));
            // The hole's exchange object reports its location x of 1 ft as 0.3048 m.
            Assert.Equal(0.3048, ((GREXHole)hole.GetGTCObject(new GREXModelClass())).get_Location(0).x, 6);
        }
    }
}
