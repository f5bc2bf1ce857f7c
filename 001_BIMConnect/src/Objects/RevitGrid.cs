using System;
using System.Collections.Generic;
using System.Linq;
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.FamilyMapping;
using Autodesk.FamilyMapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BIMConnect.ExtensibleStorage;
using BIMConnect.Utils;

namespace BIMConnect.Objects
{
    /// <summary>
    /// The host grids made from the exchange model's grid lines: one host grid per line, named as the line, its
    /// curve also set in each structural plan where it shows.
    /// </summary>
    public class RevitGrid : RevitObject
    {
        /// <summary>
        /// A grid line as a host line in feet, with its name.
        /// </summary>
        public class GtcToRevitAxis
        {
            public GtcToRevitAxis(IGREXGridLine gridLine)
            {
                Name = gridLine.Name;
                Line = Line.CreateBound(gridLine.Start.ToXYZ().MeterToFeet(), gridLine.End.ToXYZ().MeterToFeet());
            }

            public string Name { get; }

            public Line Line { get; }

            /// <summary>
            /// The line moved to the elevation of the plan's level, where the plan shows it; the line as it was when
            /// the plan has no level.
            /// </summary>
            public static Line TryConvertToViewLine(Line line, View view)
            {
                Level level = (view as ViewPlan)?.GenLevel;
                if (level == null)
                    return line;
                XYZ start = line.GetEndPoint(0), end = line.GetEndPoint(1);
                return Line.CreateBound(new XYZ(start.X, start.Y, level.Elevation), new XYZ(end.X, end.Y, level.Elevation));
            }
        }

        private static List<ViewPlan> _structureViews;

        private readonly List<IGREXGridLine> _lines = new List<IGREXGridLine>();

        private IGREXObject _grid;

        public override SyncObjectType SyncType => SyncObjectType.Grid;

        public static void Clear()
        {
            _structureViews = null;
        }

        public override bool SetFromGTC(IGREXObject grexObject)
        {
            base.SetFromGTC(grexObject);
            IGREXGrid grid = (IGREXGrid)grexObject;
            _grid = grexObject;
            for (int i = 0; i < grid.NbOfXGridLines; i++)
                _lines.Add(grid.get_GridLineX(i) as IGREXGridLine);
            for (int i = 0; i < grid.NbOfYGridLines; i++)
                _lines.Add(grid.get_GridLineY(i) as IGREXGridLine);
            return _lines.Count > 0;
        }

        /// <summary>
        /// Adds the referenced host grid as a grid line, in metres; each call adds one, so one object collects the
        /// grids of the document.
        /// </summary>
        public override bool SetFromRevit(Document doc, Reference reference)
        {
            Grid grid = doc?.GetElement(reference) as Grid;
            if (grid?.Curve == null)
                return false;
            GREXGridLine line = new GREXGridLineClass();
            line.Name = grid.Name;
            line.Start = grid.Curve.GetEndPoint(0).FeetToMeter().ToGeometryPoint();
            line.End = grid.Curve.GetEndPoint(1).FeetToMeter().ToGeometryPoint();
            _lines.Add(line);
            return true;
        }

        /// <summary>
        /// The collected lines as one exchange grid, added to the model: a line that runs more along y than along x
        /// stands at an x position and is an x line, the others are y lines. Null without lines.
        /// </summary>
        public override IGREXObject GetGTCObject(GREXModel model)
        {
            if (model == null || _lines.Count == 0)
                return null;
            GREXGrid grid = new GREXGridClass();
            foreach (IGREXGridLine line in _lines)
            {
                XYZ direction = line.End.ToXYZ() - line.Start.ToXYZ();
                if (Math.Abs(direction.Y) >= Math.Abs(direction.X))
                    grid.AddGridLineX(line);
                else
                    grid.AddGridLineY(line);
            }
            model.AddObject(grid);
            return grid;
        }

        /// <summary>
        /// Creates a host grid for each line that can be one, in the order of the lines, and keeps each with the
        /// exchange grid's id; gives the first grid.
        /// </summary>
        public override Element CreateToRevit(UIApplication app, Element element)
        {
            Document doc = RevitLinkUtils.getActiveDocument(app);
            if (_structureViews == null)
                _structureViews = RevitStructureLevelViews.GetStructureViewsForLevels(doc);
            double width = 0, height = 0;
            Element first = null;
            foreach (IGREXGridLine line in RevitLinkUtils.OrderGridAxesList(_lines.Where(l => !ShouldIgnore(l, doc)).ToList()))
            {
                Element grid = CreateToRevit(app, new GtcToRevitAxis(line), ref width, ref height, ref _structureViews);
                StorageTableUtils.Insert(grid, _grid);
                first = first ?? grid;
            }
            return first;
        }

        /// <summary>
        /// Creates the host grid of one axis, sets its curve in each of the plans where it can show, and widens
        /// width and height to the axis's extent in x and y.
        /// </summary>
        public static Element CreateToRevit(UIApplication app, GtcToRevitAxis axis, ref double width, ref double height, ref List<ViewPlan> views)
        {
            Document doc = RevitLinkUtils.getActiveDocument(app);
            Grid grid = Grid.Create(doc, axis.Line);
            grid.Name = axis.Name;
            foreach (ViewPlan view in views.Where(v => grid.CanBeVisibleInView(v)))
            {
                grid.SetDatumExtentType(DatumEnds.End0, view, DatumExtentType.ViewSpecific);
                grid.SetDatumExtentType(DatumEnds.End1, view, DatumExtentType.ViewSpecific);
                grid.SetCurveInView(DatumExtentType.ViewSpecific, view, GtcToRevitAxis.TryConvertToViewLine(axis.Line, view));
            }
            XYZ direction = axis.Line.GetEndPoint(1) - axis.Line.GetEndPoint(0);
            width = Math.Max(width, Math.Abs(direction.X));
            height = Math.Max(height, Math.Abs(direction.Y));
            return grid;
        }

        /// <summary>
        /// Replaces a host grid by one made from the grid line, kept with the exchange grid's id.
        /// </summary>
        public static void ReCreateGridAxis(UIApplication app, IGREXGridLine gridLine, object hostObject, Grid grid)
        {
            Document doc = RevitLinkUtils.getActiveDocument(app);
            List<ViewPlan> views = RevitStructureLevelViews.GetStructureViewsForLevels(doc);
            doc.Delete(grid.Id);
            double width = 0, height = 0;
            StorageTableUtils.Insert(CreateToRevit(app, new GtcToRevitAxis(gridLine), ref width, ref height, ref views), hostObject as IGREXObject);
        }

        /// <summary>
        /// A grid line with no length in plan can't become a host grid. With a document, neither can one whose
        /// name a grid of the document already has, since the host keeps grid names unique.
        /// </summary>
        public static bool ShouldIgnore(IGREXGridLine gridLine, Document doc)
        {
            if (gridLine == null || gridLine.Start == null || gridLine.End == null)
            {
                return true;
            }
            var direction = gridLine.End.ToXYZ().Subtract(gridLine.Start.ToXYZ());
            if (new XYZ(direction.X, direction.Y, 0).IsZeroLength())
            {
                return true;
            }
            return doc != null && Utilities.GetElementsFromModel<Grid>(doc).Any(g => g.Name == gridLine.Name);
        }
    }
}
