// Stand-in for the steel modeler's geometry library (Autodesk.AdvanceSteel.Geometry): base of the 3D curves,
// with real math (closest points, parameters, tangents, projection, intersection).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.AdvanceSteel.Geometry
{
    /// <summary>
    /// A parametric 3D curve. Lines, segments and rays are parametrized by length from their
    /// base point, arcs by angle, composite curves by the parameters of their pieces one after the
    /// other. Points passed to the point-based methods are first moved onto the curve (closest point).
    /// </summary>
    public abstract class Curve3d
    {
        public enum EntityType
        {
            kLine3d,
            kLineSeg3d,
            kRay3d,
            kCircArc3d,
            kEllipArc3d,
            kCompositeCurve3d
        }

        private const int Samples = 96;

        /// <summary>
        /// The kind of curve (hides object.GetType, as the callers switch on it).
        /// </summary>
        public new abstract EntityType GetType();

        internal abstract double StartParam { get; }

        internal abstract double EndParam { get; }

        internal bool IsBounded => !double.IsInfinity(StartParam) && !double.IsInfinity(EndParam);

        internal abstract Point3d PointAt(double param);

        /// <summary>
        /// Derivative of the point with respect to the parameter.
        /// </summary>
        internal virtual Vector3d DerivativeAt(double param)
        {
            double h = 1e-6 * Math.Max(1.0, Math.Abs(param));
            return (PointAt(param + h) - PointAt(param - h)) / (2.0 * h);
        }

        /// <summary>
        /// Parameter of the point of the curve closest to the point. The default searches the
        /// bounded parameter range numerically.
        /// </summary>
        internal virtual double ClosestParam(Point3d point)
        {
            return MinimizeOverRange(t => PointAt(t).DistanceTo(point)).First();
        }

        /// <summary>
        /// Points where the curve meets the infinite line through the point along the unit
        /// direction. The default works numerically on the bounded parameter range.
        /// </summary>
        internal virtual List<Point3d> IntersectInfiniteLine(Point3d origin, Vector3d direction, Tol tol)
        {
            var line = new Line3d(origin, direction);
            return IntersectNumerically(line, tol);
        }

        /// <summary>
        /// The curve projected along the direction onto the plane.
        /// </summary>
        internal abstract Curve3d ProjectOnto(Plane plane, Vector3d direction);

        /// <summary>
        /// A copy moved by the vector.
        /// </summary>
        internal abstract Curve3d Translated(Vector3d offset);

        /// <summary>
        /// Appends the curve's start vertex (and its arc information) to the polyline.
        /// </summary>
        internal abstract void AppendToPolyline(Polyline3d polyline);

        public Point3d EvalPoint(double param)
        {
            return PointAt(param);
        }

        public double GetParamOf(Point3d point)
        {
            return ClosestParam(point);
        }

        public Point3d GetClosestPointTo(Point3d point)
        {
            return PointAt(ClosestParam(point));
        }

        /// <summary>
        /// The point of this curve closest to the other curve; pointOnOther is the matching point
        /// on the other curve.
        /// </summary>
        public Point3d GetClosestPointTo(Curve3d other, out Point3d pointOnOther)
        {
            if (this is Line3d && other is Line3d)
            {
                Line3d.ClosestPoints((Line3d)this, (Line3d)other, out Point3d onThis, out pointOnOther);
                return onThis;
            }
            if (!IsBounded && !other.IsBounded)
            {
                // Both straight: the closest points of the carrying lines, moved onto the curves.
                GetLineData(out Point3d origin, out Vector3d direction);
                other.GetLineData(out Point3d otherOrigin, out Vector3d otherDirection);
                Line3d.ClosestPoints(new Line3d(origin, direction), new Line3d(otherOrigin, otherDirection), out Point3d onLine, out Point3d onOtherLine);
                pointOnOther = other.GetClosestPointTo(onOtherLine);
                return GetClosestPointTo(onLine);
            }
            if (!IsBounded && other.IsBounded)
            {
                Point3d onOther = other.GetClosestPointTo(this, out Point3d onThisCurve);
                pointOnOther = onOther;
                return onThisCurve;
            }
            double best = MinimizeOverRange(t => other.GetClosestPointTo(PointAt(t)).DistanceTo(PointAt(t))).First();
            Point3d result = PointAt(best);
            pointOnOther = other.GetClosestPointTo(result);
            return result;
        }

        /// <summary>
        /// Unit tangent at the point of the curve closest to the point, along increasing parameter.
        /// </summary>
        public Vector3d GetTangentVector(Point3d point)
        {
            return DerivativeAt(ClosestParam(point)).Normalize();
        }

        /// <summary>
        /// Unit principal normal (towards the centre of curvature) at the point of the curve
        /// closest to the point; the zero vector on straight curves. Also gives the unit tangent
        /// and the point on the curve.
        /// </summary>
        public Vector3d GetNormalAtPoint(Point3d point, out Vector3d tangent, out Point3d pointOnCurve)
        {
            double t = ClosestParam(point);
            pointOnCurve = PointAt(t);
            tangent = DerivativeAt(t).Normalize();
            return PrincipalNormalAt(t, tangent);
        }

        internal virtual Vector3d PrincipalNormalAt(double param, Vector3d unitTangent)
        {
            double h = 1e-4 * Math.Max(1.0, Math.Abs(param));
            Vector3d change = DerivativeAt(param + h).Normalize() - DerivativeAt(param - h).Normalize();
            if (change.GetLength() <= 1e-9)
            {
                return new Vector3d();
            }
            return change.Normalize();
        }

        public bool HasStartPoint(out Point3d startPoint)
        {
            startPoint = double.IsInfinity(StartParam) ? null : PointAt(StartParam);
            return startPoint != null;
        }

        public bool HasEndPoint(out Point3d endPoint)
        {
            endPoint = double.IsInfinity(EndParam) ? null : PointAt(EndParam);
            return endPoint != null;
        }

        public bool IsOn(Point3d point, Tol tolerance)
        {
            return GetClosestPointTo(point).DistanceTo(point) <= tolerance.EqualPoint;
        }

        /// <summary>
        /// Length of the curve; infinity for unbounded curves.
        /// </summary>
        public virtual double GetLength()
        {
            if (!IsBounded)
            {
                return double.PositiveInfinity;
            }
            const int steps = 512;
            double length = 0.0;
            double step = (EndParam - StartParam) / steps;
            Point3d previous = PointAt(StartParam);
            for (int i = 1; i <= steps; i++)
            {
                Point3d current = PointAt(StartParam + i * step);
                length += current.DistanceTo(previous);
                previous = current;
            }
            return length;
        }

        /// <summary>
        /// The curve projected onto the plane along the direction.
        /// </summary>
        public Curve3d Project(Plane plane, Vector3d direction)
        {
            return ProjectOnto(plane, direction);
        }

        /// <summary>
        /// The copy of the curve moved by the offset vector.
        /// </summary>
        public void Get3dOffset(Vector3d offset, out Curve3d offsetCurve)
        {
            offsetCurve = Translated(offset);
        }

        /// <summary>
        /// The curve as an open polyline: its vertices and, for arcs, their arc information.
        /// Null for unbounded curves.
        /// </summary>
        public Polyline3d GetPolyline3d()
        {
            if (!IsBounded)
            {
                return null;
            }
            var polyline = new Polyline3d();
            AppendToPolyline(polyline);
            polyline.Append(PointAt(EndParam));
            return polyline;
        }

        /// <summary>
        /// Intersection points of both curves (within tolerance.EqualPoint); false when there are none.
        /// </summary>
        public bool IntersectWith(Curve3d other, out Point3d[] intersectionPoints, Tol tolerance)
        {
            var points = new List<Point3d>();
            if (this is CompositeCurve3d)
            {
                foreach (Curve3d piece in ((CompositeCurve3d)this).Pieces)
                {
                    if (piece.IntersectWith(other, out Point3d[] found, tolerance))
                    {
                        points.AddRange(found);
                    }
                }
            }
            else if (other is CompositeCurve3d)
            {
                foreach (Curve3d piece in ((CompositeCurve3d)other).Pieces)
                {
                    if (IntersectWith(piece, out Point3d[] found, tolerance))
                    {
                        points.AddRange(found);
                    }
                }
            }
            else if (other is Line3d || other is LineSeg3d || other is Ray3d)
            {
                other.GetLineData(out Point3d origin, out Vector3d direction);
                points.AddRange(IntersectInfiniteLine(origin, direction, tolerance).Where(p => other.IsOn(p, tolerance) && IsOn(p, tolerance)));
            }
            else if (this is Line3d || this is LineSeg3d || this is Ray3d)
            {
                return other.IntersectWith(this, out intersectionPoints, tolerance);
            }
            else
            {
                points.AddRange(IntersectNumerically(other, tolerance));
            }
            intersectionPoints = Distinct(points, tolerance).ToArray();
            return intersectionPoints.Length > 0;
        }

        internal virtual void GetLineData(out Point3d origin, out Vector3d direction)
        {
            throw new InvalidOperationException("The curve is not straight.");
        }

        internal static Point3d ProjectPoint(Point3d point, Plane plane, Vector3d direction)
        {
            Vector3d normal = plane.Normal;
            double along = direction.DotProduct(normal);
            if (Math.Abs(along) < 1e-12)
            {
                throw new InvalidOperationException("The projection direction is parallel to the plane.");
            }
            double distance = point.Subtract(plane.Origin).DotProduct(normal);
            return point - direction * (distance / along);
        }

        internal static Vector3d ProjectVector(Vector3d vector, Plane plane, Vector3d direction)
        {
            Vector3d normal = plane.Normal;
            return vector - direction * (vector.DotProduct(normal) / direction.DotProduct(normal));
        }

        internal static IEnumerable<Point3d> Distinct(IEnumerable<Point3d> points, Tol tolerance)
        {
            var result = new List<Point3d>();
            foreach (Point3d point in points)
            {
                if (!result.Any(p => p.DistanceTo(point) <= tolerance.EqualPoint))
                {
                    result.Add(point);
                }
            }
            return result;
        }

        /// <summary>
        /// Local minima of the function over the bounded parameter range, best first.
        /// </summary>
        internal List<double> MinimizeOverRange(Func<double, double> function)
        {
            if (!IsBounded)
            {
                throw new InvalidOperationException("The curve is unbounded.");
            }
            double start = StartParam;
            double step = (EndParam - StartParam) / Samples;
            var values = new double[Samples + 1];
            for (int i = 0; i <= Samples; i++)
            {
                values[i] = function(start + i * step);
            }
            var minima = new List<double>();
            for (int i = 0; i <= Samples; i++)
            {
                bool leftHigher = i == 0 || values[i - 1] >= values[i];
                bool rightHigher = i == Samples || values[i + 1] > values[i];
                if (leftHigher && rightHigher)
                {
                    double a = start + Math.Max(0, i - 1) * step;
                    double b = start + Math.Min(Samples, i + 1) * step;
                    minima.Add(GoldenSection(function, a, b));
                }
            }
            return minima.OrderBy(function).ToList();
        }

        private List<Point3d> IntersectNumerically(Curve3d other, Tol tolerance)
        {
            Curve3d bounded = IsBounded ? this : other;
            Curve3d second = IsBounded ? other : this;
            Func<double, double> distance = t => second.GetClosestPointTo(bounded.PointAt(t)).DistanceTo(bounded.PointAt(t));
            return bounded.MinimizeOverRange(distance)
                .Where(t => distance(t) <= tolerance.EqualPoint)
                .Select(t => bounded.PointAt(t))
                .ToList();
        }

        private static double GoldenSection(Func<double, double> function, double a, double b)
        {
            double ratio = (Math.Sqrt(5.0) - 1.0) / 2.0;
            double c = b - ratio * (b - a);
            double d = a + ratio * (b - a);
            double fc = function(c);
            double fd = function(d);
            for (int i = 0; i < 100 && Math.Abs(b - a) > 1e-13 * Math.Max(1.0, Math.Abs(a)); i++)
            {
                if (fc < fd)
                {
                    b = d;
                    d = c;
                    fd = fc;
                    c = b - ratio * (b - a);
                    fc = function(c);
                }
                else
                {
                    a = c;
                    c = d;
                    fc = fd;
                    d = a + ratio * (b - a);
                    fd = function(d);
                }
            }
            double best = (a + b) / 2.0;
            double fa = function(a);
            double fb = function(b);
            double fbest = function(best);
            if (fa < fbest && fa <= fb)
            {
                return a;
            }
            return fb < fbest ? b : best;
        }
    }
}
