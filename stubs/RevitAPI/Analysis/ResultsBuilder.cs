// Stand-in for the host application's analysis results storage (Autodesk.Revit.DB.ResultsBuilder): a plain stand-in
// of a host program. A document's results come in named packages; a package keeps line graphs: the values of one
// result type along one member for one load or combination, as they were given.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Autodesk.Revit.DB
{
    public enum UnitsSystem
    {
        Metric = 0
    }
}

namespace Autodesk.Revit.DB.ResultsBuilder
{
    /// <summary>The forces and moments along a member.</summary>
    public enum LinearResultType
    {
        Fx = 0,
        Fy = 1,
        Fz = 2,
        Mx = 3,
        My = 4,
        Mz = 5
    }

    /// <summary>The results packages of one document.</summary>
    public class ResultsAccess
    {
        private static readonly ConditionalWeakTable<Document, ResultsAccess> _byDocument = new ConditionalWeakTable<Document, ResultsAccess>();
        private readonly List<ResultsPackage> _packages = new List<ResultsPackage>();

        private ResultsAccess()
        {
        }

        public static ResultsAccess CreateResultsAccess(Document document)
        {
            if (document == null)
                throw new Exceptions.ArgumentNullException("document");
            return _byDocument.GetValue(document, d => new ResultsAccess());
        }

        public IEnumerable<ResultsPackage> ResultsPackages => _packages.ToList();

        /// <summary>What an analysis writes its results into: a new package under the analysis' name.</summary>
        public ResultsPackage CreateResultsPackage(string analysisName)
        {
            var package = new ResultsPackage(analysisName ?? string.Empty);
            _packages.Add(package);
            return package;
        }
    }

    public class ResultsPackage
    {
        private readonly List<LineGraph> _lineGraphs = new List<LineGraph>();

        internal ResultsPackage(string analysisName) { AnalysisName = analysisName; }

        public string AnalysisName { get; }

        /// <summary>
        /// Keeps the values of one result type along the member for one load or combination: a value at each
        /// relative position (0 the member's start, 1 its end); it replaces what was kept for the same three.
        /// </summary>
        public void SetLineGraph(ElementId elementId, ElementId loadId, LinearResultType resultType, IList<double> positions, IList<double> values)
        {
            if (positions == null || values == null || positions.Count != values.Count || positions.Count == 0)
                throw new Exceptions.ArgumentException("A line graph needs one value per position.");
            _lineGraphs.RemoveAll(g => g.ElementId == elementId && g.LoadId == loadId && g.ResultType == resultType);
            _lineGraphs.Add(new LineGraph(elementId, loadId, resultType,
                positions.Select((u, i) => new LineGraphPoint(u, values[i])).OrderBy(p => p.U).ToList()));
        }

        /// <summary>The kept line graphs of the members, loads and result types asked for, in the order kept.</summary>
        public IList<LineGraph> GetLineGraphs(IList<ElementId> elementIds, IList<ElementId> loadIds, IList<LinearResultType> resultTypes, LineGraphParameters parameters)
        {
            return _lineGraphs.Where(g => elementIds.Contains(g.ElementId) && loadIds.Contains(g.LoadId) && resultTypes.Contains(g.ResultType)).ToList();
        }
    }

    /// <summary>How values are given; the stand-in keeps them in the units they were given in.</summary>
    public class LineGraphParameters
    {
        public LineGraphParameters(UnitsSystem unitsSystem) { UnitsSystem = unitsSystem; }

        internal UnitsSystem UnitsSystem { get; }
    }

    public class LineGraph
    {
        internal LineGraph(ElementId elementId, ElementId loadId, LinearResultType resultType, IList<LineGraphPoint> points)
        {
            ElementId = elementId;
            LoadId = loadId;
            ResultType = resultType;
            Points = points;
        }

        internal ElementId ElementId { get; }

        public ElementId LoadId { get; }

        public LinearResultType ResultType { get; }

        public IList<LineGraphPoint> Points { get; }
    }

    public class LineGraphPoint
    {
        internal LineGraphPoint(double u, double v)
        {
            U = u;
            V = v;
        }

        /// <summary>The relative position along the member.</summary>
        internal double U { get; }

        public double V { get; }
    }
}
