// Stand-in for the steel modeler's members (Autodesk.AdvanceSteel.Modelling): straight beams and unfolded beams.
// A plain stand-in: a member keeps its system line, orientation and profile; its coordinate systems are computed
// from them (the physical axis is the system line).
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Profiles;

namespace Autodesk.AdvanceSteel.Modelling
{
    /// <summary>
    /// A straight member from its start to its end point (millimeters). Its coordinate systems
    /// have X along the member, Z the given normal made square to it, and Y = Z × X.
    /// </summary>
    public class Beam : AtomicElement
    {
        public enum eEnd
        {
            kStart,
            kEnd,
            kEnd2,
            kStartEnd = kStart,
            kEndEnd = kEnd,
            _eStart = kStart,
            _eEnd = kEnd
        }

        private readonly Point3d start;
        private readonly Point3d end;
        private readonly Vector3d normal;
        private readonly ProfileType profile;

        internal Beam(Point3d start, Point3d end, Vector3d normal, ProfileType profile)
        {
            this.start = new Point3d(start);
            this.end = new Point3d(end);
            this.normal = new Vector3d(normal);
            this.profile = profile;
        }

        public bool IsCrossSectionMirrored { get; set; }

        public Matrix3d PhysCSStart => CSAt(start);

        public Matrix3d PhysCSEnd => CSAt(end);

        public Matrix3d SysCSStart => CSAt(start);

        public Point3d GetPointAtStart() => new Point3d(start);

        public Point3d GetPointAtEnd() => new Point3d(end);

        public ProfileType GetProfType() => profile;

        /// <summary>
        /// The system line as a segment from start to end.
        /// </summary>
        public void GetSystemlineCurve(ref Curve3d curve, bool physical, bool wholeLength)
        {
            curve = new LineSeg3d(start, end);
        }

        /// <summary>
        /// The member's coordinate system at the foot of the point on its axis.
        /// </summary>
        public Matrix3d GetCSAtPoint(Point3d point)
        {
            Vector3d x = Axis;
            return CSAt(start + x * point.Subtract(start).DotProduct(x));
        }

        private Vector3d Axis
        {
            get
            {
                Vector3d x = end.Subtract(start).Normalize();
                return x.IsZeroLength() ? Vector3d.kXAxis : x;
            }
        }

        private Matrix3d CSAt(Point3d origin)
        {
            Vector3d x = Axis;
            Vector3d z = normal - x * normal.DotProduct(x);
            if (z.IsZeroLength())
            {
                z = x.GetPerpVector();
            }
            z.Normalize();
            return new Matrix3d().SetCoordSystem(origin, x, z.CrossProduct(x), z);
        }
    }

    /// <summary>
    /// A member whose profile is a bent plate: the cross-section outline (in the section plane,
    /// millimeters), its thickness and the portioning of the thickness about the outline.
    /// </summary>
    public class UnfoldedStraightBeam : Beam
    {
        private readonly Polyline3d crossSection;

        public UnfoldedStraightBeam(Polyline3d crossSection, Point3d start, Point3d end, Vector3d normal, double thickness, double portioning)
            : base(start, end, normal, new ProfileType("Unfolded" + ProfileType.NameSeparator + thickness.ToString(System.Globalization.CultureInfo.InvariantCulture),
                crossSection, ProfileType.eProfType.kProfUnfolding1Simple))
        {
            this.crossSection = new Polyline3d(crossSection);
            Thickness = thickness;
            Portioning = portioning;
        }

        public double Thickness { get; }

        public double Portioning { get; }

        public void GetCrossSection(out Polyline3d polyline)
        {
            polyline = new Polyline3d(crossSection);
        }
    }
}
