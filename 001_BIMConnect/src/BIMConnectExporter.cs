using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.FamilyMapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BIMConnect.ExtensibleStorage;
using BIMConnect.Objects;
using BIMConnect.Utils;

namespace BIMConnect
{
    /// <summary>
    /// Exports the document into the exchange model. Analyser is the analysis-results reader the export loads for
    /// hubs; null while none is loaded or the document has no results.
    /// </summary>
    public class BIMConnectExporter
    {
        /// <summary>
        /// The analysis-results reader: an assembly of its own beside the add-in's, loaded on the first export.
        /// </summary>
        private const string AnalyserAssembly = "RalneVik.dll";
        private const string AnalyserType = "RalneVik.StructuralAnalysisResults";

        private static object _analyser;

        public static object Analyser { get; private set; }

        private readonly bool _buildLog;
        private RevitExportLog _exportLog;

        public BIMConnectExporter(bool buildLog)
        {
            _buildLog = buildLog;
        }

        /// <summary>
        /// Fills the model from the active document: project info, every element the object factory takes (members
        /// before the objects that link to them, nodes last), with ViewBasedExport only those the active view shows,
        /// the grids as one exchange grid when ExportGrids is set, then the levels, materials and sections they name.
        /// Each object keeps the id stored for its element; an element without one gets a new id, which is stored.
        /// Returns false when there is no model or no document.
        /// </summary>
        public bool Export(UIApplication app, GREXModel model, string fileName)
        {
            Document doc = app == null ? null : RevitLinkUtils.getActiveDocument(app);
            if (model == null || doc == null)
                return false;

            StorageTableUtils.Create(doc, true);
            RevitLevels.Clear();
            RevitMaterials.Clear();
            RevitSections.Clear();
            _exportLog = new RevitExportLog(doc);
            RevitLinkUtils.ExportProjectInfo(model);
            BuildAnalyser(doc);

            List<Element> elements = GetExportedElements(doc);
            foreach (Element element in elements.Where(e => !(e is Grid)).OrderBy(GetRank))
                ExportElement(doc, new Reference(element), model);

            if (BIMConnectSettings.ExportGrids)
                ExportGrids(doc, elements.OfType<Grid>().Select(g => new Reference(g)).ToList(), model);

            foreach (Level level in Utilities.GetElementsFromModel<Level>(doc))
                RevitLevels.ExportLevel(level);
            foreach (LevelStructure level in RevitLevels.LevelsTable.Values)
                AddWithId(level.RevitLevel, level.GTCLevel, model);
            foreach (MaterialStructure material in RevitMaterials.MaterialsTable)
                AddWithId(material.RevitMaterial, material.GTCMaterial, model);
            RevitSections.SaveToGTC(model);

            // Objects added without a stored id still advance the model's seed; the stored seed follows it.
            StorageTableUtils.Seed = model.Seed;
            StorageTableUtils.Save();

            if (_buildLog)
            {
                _exportLog.ShowFailingEntries(doc);
                _exportLog.DoReport(doc, this, fileName);
            }
            return true;
        }

        /// <summary>
        /// The model elements of the document (no types or views), or with ViewBasedExport those the active view shows.
        /// </summary>
        private static List<Element> GetExportedElements(Document doc)
        {
            View view = doc.ActiveView;
            FilteredElementCollector collector = BIMConnectSettings.ViewBasedExport && view != null
                ? new FilteredElementCollector(doc, view.Id)
                : new FilteredElementCollector(doc);
            // Model elements have a category; analytical nodes, loads and supports are taken by their class.
            return collector.Where(e => !(e is View) && !(e is ElementType)
                                        && (e.Category != null || e is Hub || e is LoadBase || e is BoundaryConditions)).ToList();
        }

        /// <summary>
        /// The export order: members, plates, walls and slabs first; then what reads the ids of those (continuous
        /// footings their wall, loads, patterns and welds their parts, joints their members); nodes last.
        /// </summary>
        private static int GetRank(Element element)
        {
            if (element is WallFoundation)
                return 1;
            if (element is LoadBase || element is BoundaryConditions)
                return 2;
            int category = element.Category?.Id.IntegerValue ?? 0;
            if (category == (int)BuiltInCategory.OST_StructConnectionWelds || category == (int)BuiltInCategory.OST_StructConnectionBolts
                || category == (int)BuiltInCategory.OST_StructConnectionAnchors)
                return 3;
            if (element is StructuralConnectionHandler)
                return 4;
            if (element is Hub)
                return 5;
            return 0;
        }

        /// <summary>
        /// Exports one element the factory takes; an element that fails to export is logged.
        /// </summary>
        private void ExportElement(Document doc, Reference reference, GREXModel model)
        {
            try
            {
                RevitObject revitObject = RevitFactoryObject.GetObject(doc, reference);
                if (revitObject == null)
                    return;
                IGREXObject grexObject = revitObject.GetGTCObject(model);
                if (grexObject == null)
                {
                    // A node without results is not exported; that is no failure.
                    if (!(revitObject is RevitNode))
                        LogFailure(reference);
                    return;
                }
                StorageTableUtils.SetGTCId(reference, grexObject, model);
                model.AddObject(grexObject);
            }
            catch (Exception)
            {
                LogFailure(reference);
            }
        }

        /// <summary>
        /// The grids as one exchange grid, with the id stored for one of them; every grid then keeps that id.
        /// </summary>
        private void ExportGrids(Document doc, List<Reference> grids, GREXModel model)
        {
            if (grids.Count == 0)
                return;
            var revitGrid = new RevitGrid();
            foreach (Reference grid in grids)
                revitGrid.SetFromRevit(doc, grid);
            IGREXObject grexGrid = revitGrid.GetGTCObject(model);
            if (grexGrid == null)
                return;
            Reference stored = grids.FirstOrDefault(g => StorageTableUtils.GetValue(g) > 0) ?? grids[0];
            StorageTableUtils.SetGTCId(stored, grexGrid, model);
            foreach (Reference grid in grids)
                grid.Insert(grexGrid.ID);
            model.AddObject(grexGrid);
        }

        private static void AddWithId(Element element, IGREXObject grexObject, GREXModel model)
        {
            if (grexObject == null)
                return;
            if (element != null)
                StorageTableUtils.SetGTCId(new Reference(element), grexObject, model);
            model.AddObject(grexObject);
        }

        private void LogFailure(Reference reference)
        {
            _exportLog.AddFailingEntry(reference);
            _exportLog.AddErrorEntry(reference);
        }

        /// <summary>
        /// Loads the analysis-results reader once and lets it read the document's results; Analyser stays null when
        /// the reader is missing or the document has none.
        /// </summary>
        private static void BuildAnalyser(Document doc)
        {
            Analyser = null;
            try
            {
                if (_analyser == null)
                {
                    string folder = Path.GetDirectoryName(typeof(BIMConnectExporter).Assembly.Location);
                    string path = Path.Combine(folder, AnalyserAssembly);
                    if (!File.Exists(path))
                        return;
                    _analyser = Assembly.LoadFrom(path).CreateInstance(AnalyserType);
                }
                MethodInfo build = _analyser?.GetType().GetMethod("BuildResultsAccess");
                if (build != null && (bool)build.Invoke(_analyser, new object[] { doc }))
                    Analyser = _analyser;
            }
            catch (Exception)
            {
                Analyser = null;
            }
        }
    }
}
