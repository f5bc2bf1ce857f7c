// Stand-in for the host application's structural loads (Autodesk.Revit.DB.Structure): load natures, load cases and
// point, line and area loads, kept as plain data: a plain stand-in of a host program.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Structure
{
    public enum LoadOrientTo
    {
        Project = 0,
        WorkPlane = 1,
        HostLocalCoordinateSystem = 2
    }

    public enum LoadCaseCategory
    {
        Dead = 0,
        Live = 1,
        Wind = 2,
        Snow = 3,
        Roof = 4,
        Accidental = 5,
        Temperature = 6,
        Seismic = 7
    }

    public class LoadNature : Element
    {
        public static LoadNature Create(Document document, string name)
        {
            if (string.IsNullOrEmpty(name) || document.Elements.OfType<LoadNature>().Any(n => n.Name == name))
                throw new Exceptions.ArgumentException("The load nature name is empty or already used: " + name);
            var nature = document.AddElement(new LoadNature());
            nature.Name = name;
            return nature;
        }
    }

    public class LoadCase : Element
    {
        internal ElementId NatureId { get; private set; } = ElementId.InvalidElementId;
        internal LoadCaseCategory CaseCategory { get; private set; }

        public static LoadCase Create(Document document, string name, ElementId natureId, LoadCaseCategory loadCaseCategory)
        {
            if (string.IsNullOrEmpty(name) || document.Elements.OfType<LoadCase>().Any(c => c.Name == name))
                throw new Exceptions.ArgumentException("The load case name is empty or already used: " + name);
            if (!(document.GetElement(natureId) is LoadNature))
                throw new Exceptions.ArgumentException("The load nature does not exist.");
            var loadCase = document.AddElement(new LoadCase { NatureId = natureId, CaseCategory = loadCaseCategory });
            loadCase.Name = name;
            return loadCase;
        }
    }

    /// <summary>A load: its case (LOAD_CASE_ID) and the system it is oriented to.</summary>
    public class LoadBase : Element
    {
        private LoadOrientTo _orientTo = LoadOrientTo.Project;

        internal LoadBase()
        {
        }

        public LoadOrientTo OrientTo
        {
            get { return _orientTo; }
            set
            {
                Document?.CheckModifiable();
                if (!IsOrientToPermitted(value))
                    throw new Exceptions.ArgumentException("The orientation is not permitted for this load.");
                _orientTo = value;
            }
        }

        internal ElementId HostElementId { get; set; } = ElementId.InvalidElementId;

        public string LoadCaseName => (Document?.GetElement(LoadCaseId) as LoadCase)?.Name ?? string.Empty;

        public string LoadNatureName => (Document?.GetElement((Document?.GetElement(LoadCaseId) as LoadCase)?.NatureId) as LoadNature)?.Name ?? string.Empty;

        internal ElementId LoadCaseId => get_Parameter(BuiltInParameter.LOAD_CASE_ID)?.AsElementId() ?? ElementId.InvalidElementId;

        /// <summary>The host's local system needs a host; loads that are not hosted take the project or work plane.</summary>
        public bool IsOrientToPermitted(LoadOrientTo orientTo) =>
            orientTo != LoadOrientTo.HostLocalCoordinateSystem || HostElementId != ElementId.InvalidElementId;

        internal T Register<T>(Document document) where T : LoadBase
        {
            document.AddElement(this);
            var loadCase = document.Elements.OfType<LoadCase>().FirstOrDefault();
            AddBuiltIn(BuiltInParameter.LOAD_CASE_ID, StorageType.ElementId, loadCase?.Id ?? ElementId.InvalidElementId);
            return (T)this;
        }
    }

    public class PointLoad : LoadBase
    {
        public XYZ Point => (Location as LocationPoint)?.Point;
        public XYZ ForceVector { get; private set; }
        public XYZ MomentVector { get; private set; }

        public static PointLoad Create(Document document, XYZ point, XYZ forceVector, XYZ momentVector, PointLoadType symbol, SketchPlane plane)
        {
            if (point == null || forceVector == null || momentVector == null)
                throw new Exceptions.ArgumentNullException(point == null ? "point" : forceVector == null ? "forceVector" : "momentVector");
            // The plane argument is ignored here, and a null symbol leaves the load with an
            // invalid type id. The host takes the plane as the load's work plane and uses the
            // default point load type for a null symbol.
            var load = new PointLoad { ForceVector = forceVector, MomentVector = momentVector, TypeId = symbol?.Id ?? ElementId.InvalidElementId };
            load.Register<PointLoad>(document);
            load.Location = new LocationPoint(point);
            return load;
        }
    }

    public class LineLoad : LoadBase
    {
        private XYZ _force2;
        private XYZ _moment2;

        public XYZ StartPoint => (Location as LocationCurve)?.Curve.GetEndPoint(0);
        public XYZ EndPoint => (Location as LocationCurve)?.Curve.GetEndPoint(1);
        public XYZ ForceVector1 { get; private set; }
        public XYZ MomentVector1 { get; private set; }

        public XYZ ForceVector2
        {
            get { return _force2; }
            set { Document?.CheckModifiable(); _force2 = value; }
        }

        public XYZ MomentVector2
        {
            get { return _moment2; }
            set { Document?.CheckModifiable(); _moment2 = value; }
        }

        /// <summary>A load along the segment, uniform (the same vectors at both ends) until the end vectors are set.</summary>
        public static LineLoad Create(Document document, XYZ startPoint, XYZ endPoint, XYZ forceVector, XYZ momentVector, LineLoadType symbol, SketchPlane plane)
        {
            if (forceVector == null || momentVector == null)
                throw new Exceptions.ArgumentNullException(forceVector == null ? "forceVector" : "momentVector");
            // As in PointLoad.Create, the plane argument is ignored and a null symbol gives an
            // invalid type id. The host uses the plane as the work plane and the default line load
            // type for a null symbol.
            var line = Line.CreateBound(startPoint, endPoint);
            var load = new LineLoad
            {
                ForceVector1 = forceVector, MomentVector1 = momentVector, _force2 = forceVector, _moment2 = momentVector,
                TypeId = symbol?.Id ?? ElementId.InvalidElementId
            };
            load.Register<LineLoad>(document);
            load.Location = new LocationCurve(line);
            return load;
        }
    }

    public class AreaLoad : LoadBase
    {
        private readonly List<CurveLoop> _loops = new List<CurveLoop>();
        private readonly List<XYZ> _forces = new List<XYZ>();

        public XYZ ForceVector1 => _forces.ElementAtOrDefault(0);
        public XYZ ForceVector2 => _forces.ElementAtOrDefault(1);
        public XYZ ForceVector3 => _forces.ElementAtOrDefault(2);

        public IList<CurveLoop> GetLoops() => _loops.ToList();

        /// <summary>A load on the area the loops bound, with a force at each reference point (one for a uniform load,
        /// three for a varying one).</summary>
        public static AreaLoad Create(Document document, IList<CurveLoop> loops, IList<XYZ> forceVectors, IList<int> refPointCurveIndexes,
                                      IList<int> refPointCurveEnds, AreaLoadType symbol)
        {
            if (loops == null || loops.Count == 0 || loops.Any(l => l.IsOpen()))
                throw new Exceptions.ArgumentException("The area load needs closed loops.");
            if (forceVectors == null || (forceVectors.Count != 1 && forceVectors.Count != 3))
                throw new Exceptions.ArgumentException("The area load needs one or three force vectors.");
            if (refPointCurveIndexes == null || refPointCurveEnds == null || refPointCurveIndexes.Count != forceVectors.Count || refPointCurveEnds.Count != forceVectors.Count)
                throw new Exceptions.ArgumentException("Each force vector needs a reference point.");
            // The reference point curve indexes and ends are only counted against the forces,
            // never kept, and a null symbol gives an invalid type id. The host places each force
            // at the given end of the given curve and uses the default area load type for a null
            // symbol.
            var load = new AreaLoad { TypeId = symbol?.Id ?? ElementId.InvalidElementId };
            load._loops.AddRange(loops);
            load._forces.AddRange(forceVectors);
            return load.Register<AreaLoad>(document);
        }

        internal override IEnumerable<XYZ> BoundingPoints() => _loops.SelectMany(l => l).SelectMany(c => c.Tessellate());
    }

    public class PointLoadType : ElementType
    {
    }

    public class LineLoadType : ElementType
    {
    }

    public class AreaLoadType : ElementType
    {
    }
}
