// Stand-in for the steel modeler's geometry library (Autodesk.AdvanceSteel.Geometry): infinite plane with real math.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.AdvanceSteel.Geometry
{
    /// <summary>
    /// Infinite plane through an origin with a unit normal.
    /// </summary>
    public class Plane
    {
        private Point3d origin;
        private Vector3d normal;

        /// <summary>
        /// The XY plane.
        /// </summary>
        public Plane()
            : this(new Point3d(), Vector3d.kZAxis)
        {
        }

        public Plane(Point3d origin, Vector3d normal)
        {
            this.origin = new Point3d(origin);
            this.normal = new Vector3d(normal).Normalize();
        }

        /// <summary>
        /// The plane through the point spanned by the two vectors; its normal is u × v.
        /// </summary>
        public Plane(Point3d origin, Vector3d u, Vector3d v)
            : this(origin, u.CrossProduct(v))
        {
        }

        public Point3d Origin => new Point3d(origin);

        public Vector3d Normal => new Vector3d(normal);

        public Plane TransformBy(Matrix3d matrix)
        {
            Vector3d u = normal.GetPerpVector();
            Vector3d v = normal.CrossProduct(u);
            origin.TransformBy(matrix);
            normal = u.TransformBy(matrix).CrossProduct(v.TransformBy(matrix)).Normalize();
            return this;
        }

        /// <summary>
        /// Signed distance, positive on the side the normal points to.
        /// </summary>
        public double DistanceTo(Point3d point)
        {
            return point.Subtract(origin).DotProduct(normal);
        }

        public Point3d GetClosestPointTo(Point3d point)
        {
            return point - normal * DistanceTo(point);
        }

        public bool IsOn(Point3d point, Tol tolerance)
        {
            return Math.Abs(DistanceTo(point)) <= tolerance.EqualPoint;
        }

        /// <summary>
        /// True when the whole line lies in the plane.
        /// </summary>
        public bool IsOn(Line3d line, Tol tolerance)
        {
            return IsOn(line.PointOnLine, tolerance) && line.Direction.IsPerpendicularTo(normal, tolerance);
        }

        /// <summary>
        /// The point where the line crosses the plane; false when the line is parallel to it.
        /// </summary>
        public bool IntersectWith(Line3d line, out Point3d intersectionPoint, Tol tolerance)
        {
            intersectionPoint = CrossingOfLine(line.PointOnLine, line.Direction, tolerance);
            return intersectionPoint != null;
        }

        /// <summary>
        /// The points where the curve crosses the plane (none for a curve lying in it).
        /// </summary>
        public bool IntersectWith(Curve3d curve, ref Point3d[] intersectionPoints, Tol tolerance)
        {
            intersectionPoints = Curve3d.Distinct(Crossings(curve, tolerance), tolerance).ToArray();
            return intersectionPoints.Length > 0;
        }

        private IEnumerable<Point3d> Crossings(Curve3d curve, Tol tolerance)
        {
            var result = new List<Point3d>();
            switch (curve.GetType())
            {
                case Curve3d.EntityType.kLine3d:
                case Curve3d.EntityType.kLineSeg3d:
                case Curve3d.EntityType.kRay3d:
                    curve.GetLineData(out Point3d linePoint, out Vector3d lineDirection);
                    Point3d crossing = CrossingOfLine(linePoint, lineDirection, tolerance);
                    if (crossing != null)
                    {
                        result.Add(crossing);
                    }
                    break;
                case Curve3d.EntityType.kCompositeCurve3d:
                    foreach (Curve3d piece in ((CompositeCurve3d)curve).Pieces)
                    {
                        result.AddRange(Crossings(piece, tolerance));
                    }
                    return result;
                default:
                    // Arcs and elliptical arcs: center + a·cos t + b·sin t, so the signed distance
                    // is d0 + (a·n) cos t + (b·n) sin t.
                    Point3d center = curve.PointAt(0.0) + curve.PointAt(Math.PI).Subtract(curve.PointAt(0.0)) * 0.5;
                    Vector3d a = curve.PointAt(0.0).Subtract(center);
                    Vector3d b = curve.PointAt(Math.PI / 2.0).Subtract(center);
                    double ca = a.DotProduct(normal);
                    double cb = b.DotProduct(normal);
                    double d0 = DistanceTo(center);
                    double amplitude = Math.Sqrt(ca * ca + cb * cb);
                    if (amplitude < 1e-12 || Math.Abs(d0) > amplitude)
                    {
                        break;
                    }
                    double phase = Math.Atan2(cb, ca);
                    double delta = Math.Acos(Math.Max(-1.0, Math.Min(1.0, -d0 / amplitude)));
                    foreach (double t in new[] { phase + delta, phase - delta })
                    {
                        result.Add(curve.PointAt(t));
                    }
                    break;
            }
            return result.Where(p => curve.IsOn(p, tolerance));
        }

        private Point3d CrossingOfLine(Point3d point, Vector3d direction, Tol tolerance)
        {
            Vector3d u = new Vector3d(direction).Normalize();
            double along = u.DotProduct(normal);
            if (Math.Abs(along) <= 1e-12 || u.IsPerpendicularTo(normal, tolerance))
            {
                return null;
            }
            return point - u * (DistanceTo(point) / along);
        }
    }
}
