// Stand-in for the steel modeler's part features (Autodesk.AdvanceSteel.Modelling): beam shortenings, beam notches
// and contour notches of beams and plates. A plain stand-in: a feature keeps what it is given; a shortening works
// out its end and length from its beam.
using System;
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.ConstructionHelper;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.Geometry;

namespace Autodesk.AdvanceSteel.Modelling
{
    /// <summary>
    /// A cut of a beam end by a plane. Set places the plane; the end is the beam end nearer to
    /// it and InsLength the distance along the beam from that end to the plane, positive when the
    /// plane lies inside the beam.
    /// </summary>
    public class BeamShortening : FeatureObject
    {
        private Point3d origin = new Point3d();
        private Vector3d normal = Vector3d.kZAxis;

        public BeamShortening()
        {
        }

        public override eObjectType Type() => eObjectType.kBeamShortening;

        public Beam GetBeam() => Owner as Beam;

        public Beam.eEnd End
        {
            get
            {
                Beam beam = GetBeam();
                if (beam == null)
                {
                    return Beam.eEnd.kStart;
                }
                return origin.DistanceTo(beam.GetPointAtStart()) <= origin.DistanceTo(beam.GetPointAtEnd()) ? Beam.eEnd.kStart : Beam.eEnd.kEnd;
            }
        }

        /// <summary>
        /// The cut plane: origin at the plane point, Z its normal.
        /// </summary>
        public Matrix3d CS
        {
            get
            {
                Vector3d x = normal.GetPerpVector();
                return new Matrix3d().SetCoordSystem(origin, x, normal.CrossProduct(x), normal);
            }
        }

        /// <summary>
        /// The cut plane as seen from the kept part: its Z axis points against the plane normal.
        /// </summary>
        public ShorteningRecipe Recipe
        {
            get
            {
                Vector3d z = -normal;
                Vector3d x = z.GetPerpVector();
                return new ShorteningRecipe(new Matrix3d().SetCoordSystem(origin, x, z.CrossProduct(x), z));
            }
        }

        public double InsLength
        {
            get
            {
                Beam beam = GetBeam();
                if (beam == null)
                {
                    return 0.0;
                }
                bool atStart = End == Beam.eEnd.kStart;
                Point3d endPoint = atStart ? beam.GetPointAtStart() : beam.GetPointAtEnd();
                Vector3d inwards = (atStart ? beam.GetPointAtEnd() : beam.GetPointAtStart()).Subtract(endPoint).Normalize();
                double along = inwards.DotProduct(normal);
                if (Math.Abs(along) < 1e-12)
                {
                    return origin.Subtract(endPoint).DotProduct(inwards);
                }
                return origin.Subtract(endPoint).DotProduct(normal) / along;
            }
        }

        /// <summary>
        /// Places the cut plane through the point with the normal.
        /// </summary>
        public void Set(Point3d point, Vector3d planeNormal)
        {
            origin = new Point3d(point);
            normal = new Vector3d(planeNormal).Normalize();
        }
    }

    /// <summary>
    /// The placement of a shortening's cut plane.
    /// </summary>
    public class ShorteningRecipe
    {
        internal ShorteningRecipe(Matrix3d mat2WCS)
        {
            Mat2WCS = mat2WCS;
        }

        public Matrix3d Mat2WCS { get; }
    }

    /// <summary>
    /// A notch (cope) of a beam, placed by its coordinate system, with an optional rounded corner.
    /// </summary>
    public abstract class BeamNotch : FeatureObject
    {
        public enum eBeamNotchCornerType
        {
            _eNone,
            _eStartOut,
            _eEndOut,
            kCornerTypeNotchTop = _eStartOut,
            kCornerTypeNotchBottom = _eEndOut
        }

        public Matrix3d CS { get; set; } = new Matrix3d();

        public eBeamNotchCornerType CornerType { get; private set; }

        public double CornerRadius { get; private set; }

        public void SetCorner(eBeamNotchCornerType cornerType, double radius)
        {
            CornerType = cornerType;
            CornerRadius = radius;
        }
    }

    public class BeamNotchEx : BeamNotch
    {
        public BeamNotchEx()
        {
        }

        public override eObjectType Type() => eObjectType.kBeamNotchEx;
    }

    /// <summary>
    /// A notch of a beam end cut out along a contour (millimeters), with optional upper and
    /// lower clips along the contour normal.
    /// </summary>
    public class BeamMultiContourNotch : FeatureObject
    {
        private readonly NotchContour notch;

        public BeamMultiContourNotch(Beam beam, Beam.eEnd end, Polyline3d contour, Vector3d normal, Vector3d xDirection)
        {
            notch = new NotchContour(contour, normal, xDirection);
            End = end;
            Owner = beam;
        }

        internal Beam.eEnd End { get; }

        public override eObjectType Type() => eObjectType.kBeamMultiContourNotch;

        public Vector3d Normal => new Vector3d(notch.Normal);

        public double Gap { get => notch.Gap; set => notch.Gap = value; }

        public bool UseGap => notch.Gap != 0.0;

        public eZClip ClipType => notch.ClipType;

        public Polyline3d GetPolygon() => new Polyline3d(notch.Polygon);

        public void AddUpperClip(double distance) => notch.UpperClip = distance;

        public void AddLowerClip(double distance) => notch.LowerClip = distance;

        public double GetUpperClip() => notch.UpperClip ?? 0.0;

        public double GetLowerClip() => notch.LowerClip ?? 0.0;
    }

    /// <summary>
    /// A cut of a plate along a contour (millimeters), with optional upper and lower clips
    /// along the contour normal.
    /// </summary>
    public class PlateContourNotch : FeatureObject
    {
        private readonly NotchContour notch;

        public PlateContourNotch(Plate plate, int loopIndex, Polyline3d contour, Vector3d normal, Vector3d xDirection)
        {
            notch = new NotchContour(contour, normal, xDirection);
            LoopIndex = loopIndex;
            Owner = plate;
        }

        internal int LoopIndex { get; }

        public override eObjectType Type() => eObjectType.kPlateContourNotch;

        public Vector3d Normal => new Vector3d(notch.Normal);

        public double Gap { get => notch.Gap; set => notch.Gap = value; }

        public bool UseGap => notch.Gap != 0.0;

        public eZClip ClipType => notch.ClipType;

        public Polyline3d GetPolygon() => new Polyline3d(notch.Polygon);

        public void AddUpperClip(double distance) => notch.UpperClip = distance;

        public void AddLowerClip(double distance) => notch.LowerClip = distance;

        public double GetUpperClip() => notch.UpperClip ?? 0.0;

        public double GetLowerClip() => notch.LowerClip ?? 0.0;
    }
}
