// Stand-in for the steel modeler's geometry library (Autodesk.AdvanceSteel.Geometry): the description of the
// segment that leaves a polyline vertex (straight, or an arc with center, radius and normal), with real math.
using System;

namespace Autodesk.AdvanceSteel.Geometry
{
    /// <summary>
    /// Describes the segment from a polyline vertex to the next one. An arc runs counter-clockwise
    /// around its own normal. The bulge of an arc is tan(sweep / 4), negative when the arc runs
    /// clockwise around the reference normal.
    /// </summary>
    public class VertexInfo
    {
        public enum VertexInfoType
        {
            Line,
            Arc,
            ARC_DEFINE = Arc
        }

        /// <summary>
        /// The vertex types under their short names.
        /// </summary>
        public static class VertexType
        {
            public const VertexInfoType Line = VertexInfoType.Line;
        }

        /// <summary>
        /// A straight segment.
        /// </summary>
        public VertexInfo()
        {
            Type = VertexInfoType.Line;
            Center = new Point3d();
            Normal = new Vector3d();
        }

        /// <summary>
        /// An arc on the circle with the given radius and center, counter-clockwise around the normal.
        /// </summary>
        public VertexInfo(double radius, Point3d center, Vector3d normal)
        {
            Type = VertexInfoType.Arc;
            Radius = radius;
            Center = new Point3d(center);
            Normal = new Vector3d(normal).Normalize();
        }

        /// <summary>
        /// The arc from start to end with the given bulge around the normal; a bulge of (nearly)
        /// zero gives a straight segment.
        /// </summary>
        public VertexInfo(Point3d start, Point3d end, Vector3d normal, double bulge)
            : this(start, end, normal, bulge, 1e-9)
        {
        }

        public VertexInfo(Point3d start, Point3d end, Vector3d normal, double bulge, double absError)
            : this()
        {
            AbsError = absError;
            double chord = start.DistanceTo(end);
            if (Math.Abs(bulge) <= absError || chord <= absError)
            {
                return;
            }
            double sweep = 4.0 * Math.Atan(Math.Abs(bulge));
            Vector3d arcNormal = new Vector3d(normal).Normalize() * Math.Sign(bulge);
            Vector3d along = end.Subtract(start).Normalize();
            double radius = chord / (2.0 * Math.Sin(sweep / 2.0));
            Point3d middle = start + end.Subtract(start) * 0.5;
            Type = VertexInfoType.Arc;
            Radius = radius;
            Normal = arcNormal;
            // The center lies left of the chord (seen along the arc normal) for sweeps below a
            // half turn and right of it above.
            Center = middle + arcNormal.CrossProduct(along) * (radius * Math.Cos(sweep / 2.0));
        }

        internal VertexInfo(VertexInfo source)
        {
            Type = source.Type;
            Radius = source.Radius;
            Center = new Point3d(source.Center);
            Normal = new Vector3d(source.Normal);
            AbsError = source.AbsError;
        }

        public VertexInfoType Type { get; private set; }

        public Point3d Center { get; private set; }

        public double Radius { get; internal set; }

        public Vector3d Normal { get; private set; }

        public double AbsError { get; set; }

        internal bool IsArc => Type == VertexInfoType.Arc;

        /// <summary>
        /// The bulge of the segment from start to end around the reference normal; 0 for a straight segment.
        /// </summary>
        public double GetBulge(Point3d start, Point3d end, Vector3d normal)
        {
            if (!IsArc)
            {
                return 0.0;
            }
            double sweep = SweepBetween(start, end);
            double bulge = Math.Tan(sweep / 4.0);
            return Normal.DotProduct(normal) < 0.0 ? -bulge : bulge;
        }

        /// <summary>
        /// Sweep of the arc from start to end, in (0, 2π].
        /// </summary>
        internal double SweepBetween(Point3d start, Point3d end)
        {
            double sweep = start.Subtract(Center).GetAngleTo(end.Subtract(Center), Normal);
            return sweep <= 1e-12 ? 2.0 * Math.PI : sweep;
        }

        internal void TransformBy(Matrix3d matrix)
        {
            if (!IsArc)
            {
                return;
            }
            Vector3d inPlane = Normal.GetPerpVector();
            Vector3d other = Normal.CrossProduct(inPlane);
            Vector3d inPlaneMoved = new Vector3d(inPlane).TransformBy(matrix);
            Vector3d otherMoved = new Vector3d(other).TransformBy(matrix);
            Radius *= inPlaneMoved.GetLength();
            Center = new Point3d(Center).TransformBy(matrix);
            Normal = inPlaneMoved.CrossProduct(otherMoved).Normalize();
        }

        /// <summary>
        /// Moves the arc along the direction onto the plane (its center projected, its plane
        /// made the target plane).
        /// </summary>
        internal void ProjectOnto(Plane plane, Vector3d direction)
        {
            if (!IsArc)
            {
                return;
            }
            Center = Curve3d.ProjectPoint(Center, plane, direction);
            Normal = Normal.DotProduct(plane.Normal) < 0.0 ? -plane.Normal : plane.Normal;
        }

        internal CircArc3d ToArc(Point3d start, Point3d end)
        {
            return CircArc3d.FromEndPoints(Center, Normal, Radius, start, end);
        }
    }
}
