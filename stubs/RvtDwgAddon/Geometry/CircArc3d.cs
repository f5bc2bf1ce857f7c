// Stand-in for the steel modeler's geometry library (Autodesk.AdvanceSteel.Geometry): circular and elliptical
// arcs with real math.
using System;
using System.Collections.Generic;

namespace Autodesk.AdvanceSteel.Geometry
{
    /// <summary>
    /// Circular arc (or full circle) counter-clockwise around its normal; the parameter is the
    /// angle from the reference vector, in radians.
    /// </summary>
    public class CircArc3d : Curve3d
    {
        public enum ArcType
        {
            kArc,
            kCircle
        }

        private readonly Point3d center;
        private readonly Vector3d normal;
        private readonly Vector3d reference;
        private double radius;
        private readonly double startAngle;
        private readonly double endAngle;

        /// <summary>
        /// Full circle.
        /// </summary>
        public CircArc3d(Point3d center, Vector3d normal, double radius)
            : this(center, normal, new Vector3d(normal).GetPerpVector(), radius, 0.0, 2.0 * Math.PI)
        {
        }

        /// <summary>
        /// The arc from the start through the middle point to the end.
        /// </summary>
        public CircArc3d(Point3d start, Point3d middle, Point3d end)
        {
            Vector3d a = start.Subtract(end);
            Vector3d b = middle.Subtract(end);
            Vector3d axb = a.CrossProduct(b);
            double denominator = 2.0 * axb.DotProduct(axb);
            if (denominator < 1e-300)
            {
                throw new ArgumentException("The three points lie on a line.");
            }
            // Circumcenter of the triangle (start, middle, end).
            Vector3d toCenter = (b * a.DotProduct(a) - a * b.DotProduct(b)).CrossProduct(axb) / denominator;
            center = end + toCenter;
            normal = middle.Subtract(start).CrossProduct(end.Subtract(middle)).Normalize();
            reference = start.Subtract(center).Normalize();
            radius = start.DistanceTo(center);
            startAngle = 0.0;
            endAngle = start.Subtract(center).GetAngleTo(end.Subtract(center), normal);
        }

        public CircArc3d(CircArc3d source)
            : this(source.center, source.normal, source.reference, source.radius, source.startAngle, source.endAngle)
        {
        }

        internal CircArc3d(Point3d center, Vector3d normal, Vector3d reference, double radius, double startAngle, double endAngle)
        {
            this.center = new Point3d(center);
            this.normal = new Vector3d(normal).Normalize();
            // The reference vector is made perpendicular to the normal.
            Vector3d r = new Vector3d(reference);
            this.reference = (r - this.normal * r.DotProduct(this.normal)).Normalize();
            this.radius = radius;
            this.startAngle = startAngle;
            this.endAngle = endAngle;
        }

        /// <summary>
        /// The arc from start to end counter-clockwise around the normal, on the circle with the
        /// given center and radius.
        /// </summary>
        internal static CircArc3d FromEndPoints(Point3d center, Vector3d normal, double radius, Point3d start, Point3d end)
        {
            Vector3d n = new Vector3d(normal).Normalize();
            Vector3d toStart = start.Subtract(center);
            Vector3d toEnd = end.Subtract(center);
            double sweep = toStart.GetAngleTo(toEnd, n);
            if (sweep <= 1e-12)
            {
                sweep = 2.0 * Math.PI;
            }
            return new CircArc3d(center, n, toStart, radius, 0.0, sweep);
        }

        public Point3d Center => new Point3d(center);

        public Vector3d Normal => new Vector3d(normal);

        /// <summary>
        /// Setting the radius keeps the center, the plane and the angles.
        /// </summary>
        public double Radius
        {
            get { return radius; }
            set { radius = value; }
        }

        public Point3d StartPoint => PointAt(startAngle);

        public Point3d EndPoint => PointAt(endAngle);

        public ArcType Type => endAngle - startAngle >= 2.0 * Math.PI - 1e-12 ? ArcType.kCircle : ArcType.kArc;

        private Vector3d YAxis => normal.CrossProduct(reference);

        public override EntityType GetType() => EntityType.kCircArc3d;

        internal override double StartParam => startAngle;

        internal override double EndParam => endAngle;

        internal override Point3d PointAt(double param)
        {
            return center + reference * (radius * Math.Cos(param)) + YAxis * (radius * Math.Sin(param));
        }

        internal override Vector3d DerivativeAt(double param)
        {
            return reference * (-radius * Math.Sin(param)) + YAxis * (radius * Math.Cos(param));
        }

        internal override Vector3d PrincipalNormalAt(double param, Vector3d unitTangent)
        {
            return center.Subtract(PointAt(param)).Normalize();
        }

        public override double GetLength() => radius * (endAngle - startAngle);

        internal override double ClosestParam(Point3d point)
        {
            Vector3d v = point.Subtract(center);
            v = v - normal * v.DotProduct(normal);
            if (v.GetLength() < 1e-12)
            {
                return startAngle;
            }
            double angle = Math.Atan2(v.DotProduct(YAxis), v.DotProduct(reference));
            while (angle < startAngle)
            {
                angle += 2.0 * Math.PI;
            }
            while (angle >= startAngle + 2.0 * Math.PI)
            {
                angle -= 2.0 * Math.PI;
            }
            if (angle <= endAngle)
            {
                return angle;
            }
            return PointAt(startAngle).DistanceTo(point) <= PointAt(endAngle).DistanceTo(point) ? startAngle : endAngle;
        }

        internal override List<Point3d> IntersectInfiniteLine(Point3d origin, Vector3d direction, Tol tol)
        {
            var result = new List<Point3d>();
            Vector3d u = new Vector3d(direction).Normalize();
            Vector3d w = origin.Subtract(center);
            bool inPlane = Math.Abs(u.DotProduct(normal)) <= tol.EqualVector && Math.Abs(w.DotProduct(normal)) <= tol.EqualPoint;
            if (inPlane)
            {
                double along = -w.DotProduct(u);
                Point3d foot = origin + u * along;
                double distance = foot.DistanceTo(center);
                if (distance > radius + tol.EqualPoint)
                {
                    return result;
                }
                if (Math.Abs(distance - radius) <= tol.EqualPoint)
                {
                    result.Add(foot);
                    return result;
                }
                double half = Math.Sqrt(radius * radius - distance * distance);
                result.Add(foot + u * half);
                result.Add(foot - u * half);
                return result;
            }
            double denominator = u.DotProduct(normal);
            if (Math.Abs(denominator) < 1e-14)
            {
                return result;
            }
            Point3d onPlane = origin + u * (center.Subtract(origin).DotProduct(normal) / denominator);
            if (Math.Abs(onPlane.DistanceTo(center) - radius) <= tol.EqualPoint)
            {
                result.Add(onPlane);
            }
            return result;
        }

        internal override Curve3d ProjectOnto(Plane plane, Vector3d direction)
        {
            Point3d projectedCenter = ProjectPoint(center, plane, direction);
            if (normal.IsParallelTo(plane.Normal))
            {
                // Between parallel planes the projection is a translation.
                return new CircArc3d(projectedCenter, normal, reference, radius, startAngle, endAngle);
            }
            return new EllipArc3d(projectedCenter, ProjectVector(reference * radius, plane, direction),
                ProjectVector(YAxis * radius, plane, direction), startAngle, endAngle);
        }

        internal override Curve3d Translated(Vector3d offset)
        {
            return new CircArc3d(center + offset, normal, reference, radius, startAngle, endAngle);
        }

        internal override void AppendToPolyline(Polyline3d polyline)
        {
            polyline.Append(PointAt(startAngle), new VertexInfo(radius, center, normal));
        }
    }

    /// <summary>
    /// Elliptical arc center + a·cos(t) + b·sin(t) for t from the start to the end angle, where a
    /// and b are conjugate semi-diameters.
    /// </summary>
    public class EllipArc3d : Curve3d
    {
        private readonly Point3d center;
        private readonly Vector3d a;
        private readonly Vector3d b;
        private readonly double startAngle;
        private readonly double endAngle;

        public EllipArc3d(EllipArc3d source)
            : this(source.center, source.a, source.b, source.startAngle, source.endAngle)
        {
        }

        internal EllipArc3d(Point3d center, Vector3d a, Vector3d b, double startAngle, double endAngle)
        {
            this.center = new Point3d(center);
            this.a = new Vector3d(a);
            this.b = new Vector3d(b);
            this.startAngle = startAngle;
            this.endAngle = endAngle;
        }

        public override EntityType GetType() => EntityType.kEllipArc3d;

        internal override double StartParam => startAngle;

        internal override double EndParam => endAngle;

        internal override Point3d PointAt(double param)
        {
            return center + a * Math.Cos(param) + b * Math.Sin(param);
        }

        internal override Vector3d DerivativeAt(double param)
        {
            return a * -Math.Sin(param) + b * Math.Cos(param);
        }

        internal override Curve3d ProjectOnto(Plane plane, Vector3d direction)
        {
            return new EllipArc3d(ProjectPoint(center, plane, direction), ProjectVector(a, plane, direction),
                ProjectVector(b, plane, direction), startAngle, endAngle);
        }

        internal override Curve3d Translated(Vector3d offset)
        {
            return new EllipArc3d(center + offset, a, b, startAngle, endAngle);
        }

        internal override void AppendToPolyline(Polyline3d polyline)
        {
            // No arc information describes an ellipse, so it is given as a chain of points.
            const int steps = 32;
            for (int i = 0; i < steps; i++)
            {
                polyline.Append(PointAt(startAngle + (endAngle - startAngle) * i / steps));
            }
        }
    }
}
