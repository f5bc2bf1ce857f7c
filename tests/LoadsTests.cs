/*
 * Checks that an SMLX import brings point, line and area loads into the document with their load
 * cases, natures and force values. ImportLoads loads the framing families, may create the DL1 case
 * beforehand, and imports loads.smlx with one beam section mapped; the tests then read loads,
 * cases and natures back from the document. A file whose line load cannot take its case checks
 * that the load is left out and named in the import report.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BIMConnect.Objects;
using Xunit;

namespace BIMConnect.Tests
{
    /// <summary>Point, line and area loads with their cases and natures, as the import brings them in.</summary>
    public class LoadsTests
    {
        /// <summary>
        /// Scales each component by factor and writes one decimal in the invariant culture, so
        /// vectors compare as text.
        /// </summary>
        private static string N(XYZ v, double factor) => string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.#},{1:0.#},{2:0.#})", v.X * factor, v.Y * factor, v.Z * factor);

        /// <summary>
        /// withDeadCase creates DL1 with a Dead nature before the import, to test that existing
        /// cases are reused.
        /// </summary>
        private static Document ImportLoads(bool withDeadCase)
        {
            var app = ImportTests.StartWithFamilies();
            var doc = app.ActiveUIDocument.Document;
            if (withDeadCase)
            {
                using (var t = new Transaction(doc, "Cases"))
                {
                    t.Start();
                    // The nature must exist first, as the case is created with its id.
                    LoadCase.Create(doc, "DL1", LoadNature.Create(doc, "Dead").Id, LoadCaseCategory.Dead);
                    t.Commit();
                }
            }
            return ImportTests.Import(app, ImportExportFormat.kSMLX, ImportTests.Data("loads.smlx"), dlg =>
            {
                ImportTests.Map(dlg, "W310X60", "M_W-Wide Flange", "W310X60");
                dlg.Controls.Find("buttonOK", true).OfType<System.Windows.Forms.Button>().Single().PerformClick();
            });
        }

        [Fact]
        public void LoadsComeInWithTheirCasesNaturesAndForces()
        {
            var doc = ImportLoads(false);
            var loads = new FilteredElementCollector(doc).OfClass(typeof(LoadBase)).Cast<LoadBase>().ToArray();
            // The load with two points and one torsor is no kind the import takes: it is left out.
            Assert.Equal(3, loads.Length);
            var point = loads.OfType<PointLoad>().Single();
            Assert.Equal("DL1 Dead", point.LoadCaseName + " " + point.LoadNatureName);
            // Newtons back from the host's kg·ft/s², newton-metres from kg·ft²/s².
            Assert.Equal("(0,0,-10000)", N(point.ForceVector, 0.3048));
            // Moments carry feet squared, so the factor is 0.3048 twice.
            Assert.Equal("(0,500,0)", N(point.MomentVector, 0.3048 * 0.3048));
            var line = loads.OfType<LineLoad>().Single();
            // Line forces are compared unscaled, with a factor of 1.
            Assert.Equal("(0,0,-2000) (0,0,-4000)", N(line.ForceVector1, 1) + " " + N(line.ForceVector2, 1));
            var area = loads.OfType<AreaLoad>().Single();
            Assert.Equal("SNOW1 Snow", area.LoadCaseName + " " + area.LoadNatureName);
            // Area forces are divided by 0.3048.
            Assert.Equal("(0,0,-1500)", N(area.ForceVector1, 1 / 0.3048));
            // Cases named in the file are created once each.
            Assert.Equal(new[] { "DL1", "SNOW1" }, new FilteredElementCollector(doc).OfClass(typeof(LoadCase)).Select(c => c.Name).OrderBy(n => n));
        }

        [Fact]
        public void AnExistingCaseIsReusedAndOnlyTheNewOnesAreCreated()
        {
            var doc = ImportLoads(true);
            // DL1 already existed, so only SNOW1 is added; duplicate case names would show here.
            Assert.Equal(new[] { "DL1", "SNOW1" }, new FilteredElementCollector(doc).OfClass(typeof(LoadCase)).Select(c => c.Name).OrderBy(n => n));
            // Each nature exists once, the existing Dead included.
            Assert.Equal(new[] { "Dead", "Snow" }, new FilteredElementCollector(doc).OfClass(typeof(LoadNature)).Select(c => c.Name).OrderBy(n => n));
        }

        [Fact]
        public void ALineLoadWhoseCaseCannotBeSetIsReportedAsFailedAndNotLeftInTheDocument()
        {
            var doc = ImportTests.Import(TestHost.Start(clearSettings: false), ImportExportFormat.kSMLX, ImportTests.Data("load-nocase.smlx"));
            Assert.Empty(new FilteredElementCollector(doc).OfClass(typeof(LineLoad)));
            string report = System.IO.File.ReadAllText(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ASAC_Import_log "));
            // The report names the failed object by its id, 31.
            Assert.Contains("GTC ID : 31 ", report);
        }
    }
}
