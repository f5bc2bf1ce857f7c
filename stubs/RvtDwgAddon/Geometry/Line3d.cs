// Stand-in for the steel modeler's geometry library (Autodesk.AdvanceSteel.Geometry): straight curves (infinite
// line, segment, ray) with real math.
using System;
using System.Collections.Generic;

namespace Autodesk.AdvanceSteel.Geometry
{
    /// <summary>
    /// Infinite line through a point along a unit direction; the parameter is the signed
    /// distance from that point.
    /// </summary>
    public class Line3d : Curve3d
    {
        private Point3d point;
        private Vector3d direction;

        /// <summary>
        /// Creates the X axis.
        /// </summary>
        public Line3d()
        {
            point = new Point3d();
            direction = Vector3d.kXAxis;
        }

        public Line3d(Point3d point, Vector3d direction)
        {
            this.point = new Point3d(point);
            this.direction = new Vector3d(direction).Normalize();
        }

        /// <summary>
        /// The line through both points.
        /// </summary>
        public Line3d(Point3d start, Point3d end)
        {
            point = new Point3d(start);
            direction = end.Subtract(start).Normalize();
        }

        public Line3d(Line3d source)
        {
            point = new Point3d(source.point);
            direction = new Vector3d(source.direction);
        }

        /// <summary>
        /// Makes this the line through both points.
        /// </summary>
        public Line3d Set(Point3d start, Point3d end)
        {
            point = new Point3d(start);
            direction = end.Subtract(start).Normalize();
            return this;
        }

        public Point3d PointOnLine => new Point3d(point);

        /// <summary>
        /// Unit direction.
        /// </summary>
        public Vector3d Direction => new Vector3d(direction);

        public override EntityType GetType() => EntityType.kLine3d;

        internal override double StartParam => double.NegativeInfinity;

        internal override double EndParam => double.PositiveInfinity;

        internal override Point3d PointAt(double param) => point + direction * param;

        internal override Vector3d DerivativeAt(double param) => new Vector3d(direction);

        internal override Vector3d PrincipalNormalAt(double param, Vector3d unitTangent) => new Vector3d();

        internal override double ClosestParam(Point3d p) => p.Subtract(point).DotProduct(direction);

        internal override void GetLineData(out Point3d origin, out Vector3d dir)
        {
            origin = new Point3d(point);
            dir = new Vector3d(direction);
        }

        internal override List<Point3d> IntersectInfiniteLine(Point3d origin, Vector3d dir, Tol tol)
        {
            return IntersectLines(point, direction, origin, dir, tol);
        }

        internal override Curve3d ProjectOnto(Plane plane, Vector3d projectionDirection)
        {
            return new Line3d(ProjectPoint(point, plane, projectionDirection), ProjectVector(direction, plane, projectionDirection));
        }

        internal override Curve3d Translated(Vector3d offset) => new Line3d(point + offset, direction);

        internal override void AppendToPolyline(Polyline3d polyline)
        {
            throw new InvalidOperationException("An infinite line has no polyline.");
        }

        /// <summary>
        /// Closest points of two infinite lines; for parallel lines the foot of the first line's point.
        /// </summary>
        internal static void ClosestPoints(Line3d first, Line3d second, out Point3d onFirst, out Point3d onSecond)
        {
            Vector3d d1 = first.direction;
            Vector3d d2 = second.direction;
            Vector3d w = first.point.Subtract(second.point);
            double b = d1.DotProduct(d2);
            double d = d1.DotProduct(w);
            double e = d2.DotProduct(w);
            double denominator = 1.0 - b * b;
            if (Math.Abs(denominator) < 1e-14)
            {
                onFirst = new Point3d(first.point);
                onSecond = second.PointAt(e);
                return;
            }
            double s = (b * e - d) / denominator;
            double t = (e - b * d) / denominator;
            onFirst = first.PointAt(s);
            onSecond = second.PointAt(t);
        }

        /// <summary>
        /// The meeting point of two infinite lines (unit directions) when they meet within
        /// tolerance.EqualPoint; none when parallel or skew.
        /// </summary>
        internal static List<Point3d> IntersectLines(Point3d p1, Vector3d d1, Point3d p2, Vector3d d2, Tol tol)
        {
            var result = new List<Point3d>();
            if (d1.CrossProduct(d2).GetLength() <= tol.EqualVector)
            {
                return result;
            }
            ClosestPoints(new Line3d(p1, d1), new Line3d(p2, d2), out Point3d onFirst, out Point3d onSecond);
            if (onFirst.DistanceTo(onSecond) <= tol.EqualPoint)
            {
                result.Add(onFirst.Add(onSecond.Subtract(onFirst) * 0.5));
            }
            return result;
        }
    }

    /// <summary>
    /// Straight segment; the parameter runs from 0 at the start to the length at the end.
    /// </summary>
    public class LineSeg3d : Curve3d
    {
        private readonly Point3d start;
        private readonly Point3d end;

        public LineSeg3d(Point3d start, Point3d end)
        {
            this.start = new Point3d(start);
            this.end = new Point3d(end);
        }

        public Point3d StartPoint => new Point3d(start);

        public Point3d EndPoint => new Point3d(end);

        private Vector3d Unit => end.Subtract(start).Normalize();

        public override EntityType GetType() => EntityType.kLineSeg3d;

        internal override double StartParam => 0.0;

        internal override double EndParam => start.DistanceTo(end);

        internal override Point3d PointAt(double param) => start + Unit * param;

        internal override Vector3d DerivativeAt(double param) => Unit;

        internal override Vector3d PrincipalNormalAt(double param, Vector3d unitTangent) => new Vector3d();

        internal override double ClosestParam(Point3d p) => Math.Max(0.0, Math.Min(EndParam, p.Subtract(start).DotProduct(Unit)));

        public override double GetLength() => start.DistanceTo(end);

        internal override void GetLineData(out Point3d origin, out Vector3d dir)
        {
            origin = new Point3d(start);
            dir = Unit;
        }

        internal override List<Point3d> IntersectInfiniteLine(Point3d origin, Vector3d dir, Tol tol)
        {
            return Line3d.IntersectLines(start, Unit, origin, dir, tol);
        }

        internal override Curve3d ProjectOnto(Plane plane, Vector3d direction)
        {
            return new LineSeg3d(ProjectPoint(start, plane, direction), ProjectPoint(end, plane, direction));
        }

        internal override Curve3d Translated(Vector3d offset) => new LineSeg3d(start + offset, end + offset);

        internal override void AppendToPolyline(Polyline3d polyline)
        {
            polyline.Append(start);
        }
    }

    /// <summary>
    /// Half line from its start point along a unit direction; the parameter is the distance from the start.
    /// </summary>
    public class Ray3d : Curve3d
    {
        private readonly Point3d start;
        private readonly Vector3d direction;

        public Ray3d(Ray3d source)
        {
            start = new Point3d(source.start);
            direction = new Vector3d(source.direction);
        }

        private Ray3d(Point3d start, Vector3d direction)
        {
            this.start = new Point3d(start);
            this.direction = new Vector3d(direction).Normalize();
        }

        public override EntityType GetType() => EntityType.kRay3d;

        internal override double StartParam => 0.0;

        internal override double EndParam => double.PositiveInfinity;

        internal override Point3d PointAt(double param) => start + direction * param;

        internal override Vector3d DerivativeAt(double param) => new Vector3d(direction);

        internal override Vector3d PrincipalNormalAt(double param, Vector3d unitTangent) => new Vector3d();

        internal override double ClosestParam(Point3d p) => Math.Max(0.0, p.Subtract(start).DotProduct(direction));

        internal override void GetLineData(out Point3d origin, out Vector3d dir)
        {
            origin = new Point3d(start);
            dir = new Vector3d(direction);
        }

        internal override List<Point3d> IntersectInfiniteLine(Point3d origin, Vector3d dir, Tol tol)
        {
            return Line3d.IntersectLines(start, direction, origin, dir, tol);
        }

        internal override Curve3d ProjectOnto(Plane plane, Vector3d projectionDirection)
        {
            return new Ray3d(ProjectPoint(start, plane, projectionDirection), ProjectVector(direction, plane, projectionDirection));
        }

        internal override Curve3d Translated(Vector3d offset) => new Ray3d(start + offset, direction);

        internal override void AppendToPolyline(Polyline3d polyline)
        {
            throw new InvalidOperationException("A ray has no polyline.");
        }
    }
}
