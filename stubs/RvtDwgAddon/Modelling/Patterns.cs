// Stand-in for the steel modeler's connection objects (Autodesk.AdvanceSteel.Modelling): bolt and anchor patterns
// and weld points, and what they connect. A plain stand-in: a pattern keeps its coordinate system, sizes and the
// objects it was connected to; its bolt positions are computed from its grid.
using System.Collections.Generic;
using System.Linq;
using Autodesk.AdvanceSteel.Arrangement;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.CADLink.Database;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.Geometry;

namespace Autodesk.AdvanceSteel.Modelling
{
    /// <summary>
    /// The objects a connection object joins, each with its assembly location.
    /// </summary>
    internal class ConnectedObjects
    {
        private readonly List<KeyValuePair<FilerObject, AtomicElement.eAssemblyLocation>> items = new List<KeyValuePair<FilerObject, AtomicElement.eAssemblyLocation>>();

        internal AtomicElement.eAssemblyLocation Location { get; private set; } = AtomicElement.eAssemblyLocation.kFactory;

        internal void Connect(IEnumerable<FilerObject> objects, AtomicElement.eAssemblyLocation location)
        {
            Location = location;
            foreach (FilerObject filerObject in objects.Where(o => o != null))
            {
                items.RemoveAll(i => ReferenceEquals(i.Key, filerObject));
                items.Add(new KeyValuePair<FilerObject, AtomicElement.eAssemblyLocation>(filerObject, location));
            }
        }

        internal IEnumerable<ObjectId> Get(AtomicElement.eAssemblyLocation location)
        {
            return items.Where(i => i.Value == location && i.Key.IsInDatabase).Select(i => i.Key.ObjectIdValue).ToList();
        }
    }

    /// <summary>
    /// A group of bolts placed by its coordinate system (millimeters).
    /// </summary>
    public abstract class ScrewBoltPattern : AtomicElement
    {
        private readonly ConnectedObjects connected = new ConnectedObjects();

        internal ScrewBoltPattern(Matrix3d cs)
        {
            CS = cs;
        }

        public Matrix3d CS { get; private set; }

        public string Standard { get; set; } = string.Empty;

        public string BoltAssembly { get; set; } = string.Empty;

        public string Grade { get; set; } = string.Empty;

        public double ScrewDiameter { get; set; }

        public double ScrewLength { get; set; }

        public eAssemblyLocation AssemblyLocation => connected.Location;

        /// <summary>
        /// The origin of the coordinate system.
        /// </summary>
        public Point3d CenterPoint => CS.GetOrigin();

        public void SetCS(Matrix3d cs)
        {
            CS = new Matrix3d(cs);
        }

        /// <summary>
        /// The bolt positions in world coordinates.
        /// </summary>
        public void GetMidpoints(out Point3d[] points)
        {
            points = LocalMidpoints().Select(p => new Point3d(p).TransformBy(CS)).ToArray();
        }

        internal abstract IEnumerable<Point3d> LocalMidpoints();

        /// <summary>
        /// Connects the objects with the assembly location, which becomes the pattern's.
        /// </summary>
        public void Connect(IEnumerable<FilerObject> objects, eAssemblyLocation location)
        {
            connected.Connect(objects, location);
        }

        public void GetConnectedObjects(out IEnumerable<ObjectId> objects, eAssemblyLocation location)
        {
            objects = connected.Get(location);
        }

        /// <summary>
        /// The coordinate system with its origin between the corners and the given axes.
        /// </summary>
        internal static Matrix3d CornerCS(Point3d corner1, Point3d corner2, Vector3d xAxis, Vector3d yAxis)
        {
            Vector3d x = new Vector3d(xAxis).Normalize();
            Vector3d y = new Vector3d(yAxis).Normalize();
            return new Matrix3d().SetCoordSystem(corner1 + corner2.Subtract(corner1) * 0.5, x, y, x.CrossProduct(y));
        }
    }

    /// <summary>
    /// Nx × Ny bolts spaced Dx and Dy, centered on the origin of the coordinate system.
    /// </summary>
    public abstract class CountableScrewBoltPattern : ScrewBoltPattern
    {
        internal CountableScrewBoltPattern(Point3d corner1, Point3d corner2, Vector3d xAxis, Vector3d yAxis)
            : base(CornerCS(corner1, corner2, xAxis, yAxis))
        {
            Vector3d diagonal = corner2.Subtract(corner1);
            Dx = System.Math.Abs(diagonal.DotProduct(new Vector3d(xAxis).Normalize()));
            Dy = System.Math.Abs(diagonal.DotProduct(new Vector3d(yAxis).Normalize()));
        }

        public int Nx { get; set; } = 1;

        public int Ny { get; set; } = 1;

        public double Dx { get; set; }

        public double Dy { get; set; }

        internal override IEnumerable<Point3d> LocalMidpoints() => RectangularArranger.Grid(Nx, Ny, Dx, Dy);
    }

    /// <summary>
    /// A rectangular bolt pattern between two corner points.
    /// </summary>
    public class FinitRectScrewBoltPattern : CountableScrewBoltPattern
    {
        public FinitRectScrewBoltPattern(Point3d corner1, Point3d corner2, Vector3d xAxis, Vector3d yAxis)
            : base(corner1, corner2, xAxis, yAxis)
        {
        }
    }

    /// <summary>
    /// Bolts evenly spaced on a circle around the origin of the coordinate system.
    /// </summary>
    public class CircleScrewBoltPattern : ScrewBoltPattern
    {
        private readonly double radius;
        private readonly int count;

        internal CircleScrewBoltPattern(Matrix3d cs, double radius, int count)
            : base(cs)
        {
            this.radius = radius;
            this.count = count;
        }

        internal override IEnumerable<Point3d> LocalMidpoints()
        {
            for (int i = 0; i < count; i++)
            {
                double angle = 2.0 * System.Math.PI * i / count;
                yield return new Point3d(radius * System.Math.Cos(angle), radius * System.Math.Sin(angle), 0.0);
            }
        }
    }

    /// <summary>
    /// Anchor bolts: a rectangular group between two corner points, with an arranger kind and
    /// the orientation of the anchor hooks.
    /// </summary>
    public class AnchorPattern : CountableScrewBoltPattern
    {
        public enum eOrientationType
        {
            kIndividual,
            kAllOpening,
            kHorizontal,
            kVertical,
            kOpeningRight,
            kOpeningLeft,
            kOpeningUp
        }

        public AnchorPattern(Point3d corner1, Point3d corner2, Vector3d xAxis, Vector3d yAxis)
            : base(corner1, corner2, xAxis, yAxis)
        {
        }

        public Arranger.eArrangerType ArrangerType { get; set; }

        public eOrientationType OrientationType { get; set; }

        /// <summary>
        /// The direction the hook at the bolt position opens to: away from the pattern center for
        /// kAllOpening, along the pattern's X axis for kHorizontal and kOpeningRight (against it for
        /// kOpeningLeft), along its Y axis for kVertical and kOpeningUp; for kIndividual the X axis.
        /// </summary>
        public Vector3d GetOrientationVector(Point3d midpoint)
        {
            switch (OrientationType)
            {
                case eOrientationType.kAllOpening:
                    Vector3d outwards = midpoint.Subtract(CenterPoint);
                    Vector3d z = CS.GetZ().Normalize();
                    outwards = outwards - z * outwards.DotProduct(z);
                    return outwards.IsZeroLength() ? CS.GetX().Normalize() : outwards.Normalize();
                case eOrientationType.kOpeningLeft:
                    return -CS.GetX().Normalize();
                case eOrientationType.kVertical:
                case eOrientationType.kOpeningUp:
                    return CS.GetY().Normalize();
                default:
                    return CS.GetX().Normalize();
            }
        }
    }

    /// <summary>
    /// A weld placed by its coordinate system (millimeters), with the weld type and face shape of
    /// each seam, and the objects it joins.
    /// </summary>
    public abstract class WeldPattern : AtomicElement
    {
        public enum eWeldType
        {
            kFullPenetration
        }

        /// <summary>
        /// The shape of a weld face. Its values are numbered as in the exchange model, where the face
        /// type is a number, and convert to and from that number.
        /// </summary>
        public struct eWeldSurface
        {
            private readonly int value;

            private eWeldSurface(int value)
            {
                this.value = value;
            }

            public static readonly eWeldSurface kNone = new eWeldSurface(0);

            public static implicit operator int(eWeldSurface surface) => surface.value;

            public static implicit operator eWeldSurface(int value) => new eWeldSurface(value);

            public override bool Equals(object obj) => obj is eWeldSurface && ((eWeldSurface)obj).value == value;

            public override int GetHashCode() => value;

            public static bool operator ==(eWeldSurface a, eWeldSurface b) => a.value == b.value;

            public static bool operator !=(eWeldSurface a, eWeldSurface b) => a.value != b.value;
        }

        public enum eSeamPosition
        {
            kPrincipal
        }

        private readonly ConnectedObjects connected = new ConnectedObjects();
        private readonly Dictionary<eSeamPosition, eWeldType> weldTypes = new Dictionary<eSeamPosition, eWeldType>();
        private readonly Dictionary<eSeamPosition, eWeldSurface> faceShapes = new Dictionary<eSeamPosition, eWeldSurface>();

        internal WeldPattern(Matrix3d cs)
        {
            CS = cs;
        }

        public Matrix3d CS { get; private set; }

        public string AdditionalData { get; set; } = string.Empty;

        public double Thickness { get; set; }

        public eAssemblyLocation AssemblyLocation => connected.Location;

        public Point3d CenterPoint => CS.GetOrigin();

        public void SetCS(Matrix3d cs)
        {
            CS = new Matrix3d(cs);
        }

        public void SetWeldType(eSeamPosition seam, eWeldType weldType) => weldTypes[seam] = weldType;

        public eWeldType GetWeldType(eSeamPosition seam) => weldTypes.TryGetValue(seam, out eWeldType weldType) ? weldType : eWeldType.kFullPenetration;

        public void SetFaceShape(eSeamPosition seam, eWeldSurface surface) => faceShapes[seam] = surface;

        public eWeldSurface GetFaceShape(eSeamPosition seam) => faceShapes.TryGetValue(seam, out eWeldSurface surface) ? surface : eWeldSurface.kNone;

        public void Connect(IEnumerable<FilerObject> objects, eAssemblyLocation location)
        {
            connected.Connect(objects, location);
        }

        public void GetConnectedObjects(out IEnumerable<ObjectId> objects, eAssemblyLocation location)
        {
            objects = connected.Get(location);
        }
    }

    /// <summary>
    /// A weld at a point, with the X and Y axes of its coordinate system.
    /// </summary>
    public class WeldPoint : WeldPattern
    {
        public WeldPoint(Point3d point, Vector3d xAxis, Vector3d yAxis)
            : base(ScrewBoltPattern.CornerCS(point, point, xAxis, yAxis))
        {
        }
    }
}
