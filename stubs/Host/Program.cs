// Host example: a stand-in for the host application's start. It reads the add-in manifest, creates the
// application with one document, starts the add-in's application class, runs the commands named on the command
// line in order (their dialogs are real windows), raises Idling after each, and prints the document's elements with
// the steel objects tied to them, the elements each pattern joins and each connection links.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.CADLink.Database;
using Autodesk.AdvanceSteel.Connection;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.AdvanceSteel.Runtime;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Steel;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

namespace Host
{
    public static class Program
    {
        /// <summary>Usage: Host.exe [manifest.addin] Command...; the language comes from HOST_LANGUAGE (default English_USA).</summary>
        [STAThread]
        public static int Main(string[] args)
        {
            string hostDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string manifest = args.FirstOrDefault(a => a.EndsWith(".addin", StringComparison.OrdinalIgnoreCase))
                              ?? Path.Combine(hostDir, "..", "..", "..", "..", "..", "001_BIMConnect", "bin", "Debug", "net48", "BIMConnect.addin");
            if (!File.Exists(manifest))
            {
                Console.Error.WriteLine("Add-in manifest not found: " + manifest);
                return 2;
            }
            string addinDir = Path.GetDirectoryName(Path.GetFullPath(manifest));
            var addins = XDocument.Load(manifest).Root.Elements("AddIn").ToList();

            LanguageType language;
            if (!Enum.TryParse(Environment.GetEnvironmentVariable("HOST_LANGUAGE") ?? "English_USA", out language))
                language = LanguageType.English_USA;
            var libraries = new Dictionary<string, string> { { "Metric Library", Path.Combine(hostDir, "Content", "Libraries", "US Metric") } };
            var application = new Application(language, "2020", libraries);
            var uiApplication = new UIApplication(application) { ActiveUIDocument = new UIDocument(new Document(application, "Project1")) };
            var controlled = new UIControlledApplication(application);
            Assembly.Load("RvtDwgAddon");

            var started = new List<IExternalApplication>();
            foreach (var addin in addins.Where(a => (string)a.Attribute("Type") == "Application"))
            {
                var app = (IExternalApplication)Create(addinDir, addin);
                Result result = app.OnStartup(controlled);
                Console.WriteLine("Application " + (string)addin.Element("FullClassName") + ": " + result);
                if (result == Result.Succeeded)
                    started.Add(app);
            }

            int exitCode = 0;
            foreach (string name in args.Where(a => !a.EndsWith(".addin", StringComparison.OrdinalIgnoreCase)))
            {
                var addin = addins.FirstOrDefault(a => (string)a.Attribute("Type") == "Command" &&
                                                       string.Equals((string)a.Element("Text"), name, StringComparison.OrdinalIgnoreCase));
                if (addin == null)
                {
                    Console.WriteLine("Command " + name + ": not in the manifest");
                    exitCode = 1;
                    continue;
                }
                try
                {
                    var command = (IExternalCommand)Create(addinDir, addin);
                    string message = string.Empty;
                    // The command may add elements to this set, but nothing here reads it
                    // afterwards, whereas the host application highlights those elements when a
                    // command fails.
                    Result result = command.Execute(new ExternalCommandData(uiApplication), ref message, new ElementSet());
                    Console.WriteLine("Command " + name + ": " + result + (string.IsNullOrEmpty(message) ? "" : " (" + message + ")"));
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Command " + name + ": cannot run: " + (ex.InnerException ?? ex).Message);
                    exitCode = 1;
                }
                // Idling is raised exactly once after each command, whether it succeeded, failed
                // or threw, whereas the host application raises it repeatedly while it is idle.
                uiApplication.RaiseIdling();
            }

            // OnShutdown runs right after the last command, before the document is printed, and
            // only for applications whose OnStartup succeeded, whereas the host application calls
            // it when its session closes.
            foreach (var app in started)
                app.OnShutdown(controlled);
            Print(uiApplication.ActiveUIDocument.Document);
            return exitCode;
        }

        private static object Create(string addinDir, XElement addin)
        {
            var assembly = Assembly.LoadFrom(Path.Combine(addinDir, (string)addin.Element("Assembly")));
            return Activator.CreateInstance(assembly.GetType((string)addin.Element("FullClassName"), true));
        }

        /// <summary>The steel object the steel add-on ties to the element, with its thickness and features.</summary>
        private static void PrintSteel(Document doc, Element element)
        {
            var steel = doc.GetFilerObject(new Reference(element)) as AtomicElement;
            if (steel == null)
                return;
            string thickness = steel is PlateBase plate ? " " + plate.Thickness + " mm" : "";
            if (steel is FoldedPlate folded)
                thickness += ", " + folded.GetAllFolds().Length + " folds";
            if (steel is Plate flat)
                thickness += ", outline" + string.Concat(flat.GetOuterContour(new Matrix3d(), false, false, Autodesk.AdvanceSteel.Modeler.BodyContext.eBodyContext.kNormal).Vertices.Select(v => " " + Text(v)));
            var features = steel.GetFeatures(true).Select(DatabaseManager.Open).Where(f => f != null)
                                .Select(f => f is ConnectionHoleFeature hole ? "hole " + hole.Hole.Diameter + " mm at " + Text(hole.CS.GetOrigin()) : f.GetType().Name);
            Console.WriteLine("    steel " + steel.GetType().Name + thickness + string.Concat(features.Select(f => "; " + f)) + Joined(doc, steel));
        }

        /// <summary>The elements a bolt, anchor or weld pattern joins, by the steel objects it is connected to.</summary>
        private static string Joined(Document doc, AtomicElement steel)
        {
            var joined = new List<ObjectId>();
            foreach (AtomicElement.eAssemblyLocation location in Enum.GetValues(typeof(AtomicElement.eAssemblyLocation)))
            {
                IEnumerable<ObjectId> ids = null;
                if (steel is ScrewBoltPattern bolts)
                    bolts.GetConnectedObjects(out ids, location);
                else if (steel is WeldPattern weld)
                    weld.GetConnectedObjects(out ids, location);
                joined.AddRange(ids ?? Enumerable.Empty<ObjectId>());
            }
            var elements = joined.Select(DatabaseManager.Open).Where(o => o != null)
                                 .Select(o => SteelElementProperties.GetReference(doc, o.GetUniqueId())?.ElementId.ToString() ?? "?");
            return joined.Count == 0 ? "" : "; joins " + string.Join(", ", elements);
        }

        private static string Text(Point3d p) => string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.#},{1:0.#},{2:0.#})", p.x, p.y, p.z);

        private static void Print(Document doc)
        {
            Console.WriteLine("Elements of " + doc.Title + ":");
            foreach (var element in new FilteredElementCollector(doc))
            {
                var type = doc.GetElement(element.GetTypeId()) as ElementType;
                var family = (type as FamilySymbol)?.Family?.Name ?? "";
                var level = doc.GetElement(element.LevelId)?.Name ?? "";
                string location = element.Location is LocationPoint point ? point.Point.ToString()
                                : element.Location is LocationCurve curve ? curve.Curve.GetEndPoint(0) + " - " + curve.Curve.GetEndPoint(1)
                                : element is Opening opening ? "in " + opening.Host?.Id + ": " + string.Join(" - ", opening.IsRectBoundary
                                      ? opening.BoundaryRect : opening.BoundaryCurves.Cast<Curve>().Select(c => c.GetEndPoint(0)))
                                : "";
                Console.WriteLine(string.Join(" | ", element.Id, element.Category?.Name ?? "", family, type?.Name ?? "", level, location,
                                              element.GetType().Name, element.Name));
                if (element is StructuralConnectionHandler connection)
                    Console.WriteLine("    links " + string.Join(", ", connection.GetConnectedElementIds()));
                if (element is LoadBase load)
                    Console.WriteLine("    load " + load.LoadCaseName + " (" + load.LoadNatureName + "): " + (load is PointLoad p ? "force " + p.ForceVector + ", moment " + p.MomentVector
                        : load is LineLoad l ? "forces " + l.ForceVector1 + " - " + l.ForceVector2 : load is AreaLoad a ? "force " + a.ForceVector1 : ""));
                PrintSteel(doc, element);
            }
            foreach (var failure in doc.Failures)
                Console.WriteLine("Warning: " + failure.GetDescriptionText());
        }
    }
}
