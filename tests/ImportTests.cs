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
        private static readonly string TestDir = Path.GetDirectoryName(new Uri(typeof(ImportTests).Assembly.CodeBase).LocalPath);
        private static readonly string ContentDir = Path.Combine(TestDir, "..", "..", "..", "..", "stubs", "Host", "Content", "Libraries", "US Metric");

        static ImportTests()
        {
            // The mapping dialog stores the user's choices for later runs: each run starts without them.
            File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Autodesk", "FamilyMapping", "UserSectionMappings.xml"));
        }

        public static string Data(string name) => Path.Combine(TestDir, "Data", name);

        /// <summary>
        /// Does what the Import command does once its format and file dialogs are answered: reads the file, then
        /// imports it; the mapping dialog, when it shows, is handled by onMapping.
        /// </summary>
        public static Document Import(UIApplication app, ImportExportFormat format, string file, Action<BIMConnectImportMappingDlg> onMapping = null)
        {
            Assert.Equal(Result.Succeeded, RevitLinkUtils.InitApplication(app, false));
            RevitCache.ClearAll();
            RevitLinkUtils.FileFormat = format;
            GREXModel model = new GREXModelClass();
            new ExchangeFormatsManager(format, false).Execute(ref model, file);
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var dlg = Application.OpenForms.OfType<BIMConnectImportMappingDlg>().FirstOrDefault(f => f.Visible);
                if (dlg == null)
                    return;
                timer.Stop();
                onMapping(dlg);
            };
            timer.Start();
            Assert.True(new BIMConnectImporter(true).Import(model, file));
            timer.Stop();
            RevitCache.ClearAll();
            return app.ActiveUIDocument.Document;
        }

        /// <summary>A document holding the host's framing and column families, as a user's template would.</summary>
        public static UIApplication StartWithFamilies()
        {
            var app = TestHost.Start(clearSettings: false);
            var doc = app.ActiveUIDocument.Document;
            using (var t = new Transaction(doc, "Load"))
            {
                t.Start();
                doc.LoadFamily(Path.Combine(ContentDir, "Structural Framing", "M_W-Wide Flange.rfa"), out Family framing);
                doc.LoadFamily(Path.Combine(ContentDir, "Structural Columns", "M_W-Wide Flange-Column.rfa"), out Family columns);
                t.Commit();
            }
            return app;
        }

        private static void Map(BIMConnectImportMappingDlg dlg, string section, string family, string type)
        {
            var grid = (DataGridView)dlg.Controls.Find("m_dataGridView", true).Single();
            var row = grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[1].Value == section);
            row.Cells[3].Value = family;
            row.Cells[4].Value = type;
        }

        private static string Describe(FamilyInstance instance)
        {
            var curve = ((LocationCurve)instance.Location).Curve;
            return string.Join(" ", instance.Symbol.FamilyName, instance.Symbol.Name, instance.Document.GetElement(instance.LevelId)?.Name,
                               curve.GetEndPoint(0).MeterFromFeet(), curve.GetEndPoint(1).MeterFromFeet());
        }

        [Fact]
        public void SdnfImportMapsTheUnknownSectionsAndCreatesTheMembers()
        {
            var app = StartWithFamilies();
            var doc = Import(app, ImportExportFormat.kSDNF, Data("frame.sdnf"), dlg =>
            {
                Map(dlg, "W310X60", "M_W-Wide Flange", "W310X60");
                Map(dlg, "UB305X165X40", "M_W-Wide Flange", "W410X46.1");
                Map(dlg, "W250X73", "M_W-Wide Flange-Column", "W250X73");
                dlg.Controls.Find("buttonOK", true).OfType<Button>().Single().PerformClick();
            });

            // The file names no levels: the beams make one at their height, the columns one at their base.
            Assert.Equal(new[]
            {
                "M_W-Wide Flange W310X60 Level 1 (0,0,3) (6,0,3)",
                "M_W-Wide Flange W410X46.1 Level 1 (0,6,3) (6,6,3)",
                "M_W-Wide Flange-Column W250X73 Level 2 (0,0,0) (0,0,3)",
                "M_W-Wide Flange-Column W250X73 Level 2 (6,0,0) (6,0,3)"
            }, new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Select(Describe));
            string report = File.ReadAllText(Path.Combine(Path.GetTempPath(), "ASAC_Import_log "));
            Assert.Contains("Beam : 2", report);
            Assert.Contains("Column : 2", report);
        }
    }

    internal static class MetreText
    {
        public static string MeterFromFeet(this XYZ p) => string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.###},{1:0.###},{2:0.###})", p.X * 0.3048, p.Y * 0.3048, p.Z * 0.3048);
    }
}
