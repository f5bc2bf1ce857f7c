// Stand-in for the steel modeler's geometry library (Autodesk.AdvanceSteel.Geometry): infinite 3D line with real math.
using System;

namespace Autodesk.AdvanceSteel.Geometry
{
    /// <summary>
    /// Infinite line through a point along a direction.
    /// </summary>
    public class Line3d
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
            this.direction = new Vector3d(direction);
        }

        /// <summary>
        /// Makes this the line through both points.
        /// </summary>
        public Line3d Set(Point3d start, Point3d end)
        {
            point = new Point3d(start);
            direction = end.Subtract(start);
            return this;
        }

        /// <summary>
        /// Intersects two infinite lines. True with one point when they meet within
        /// tolerance.EqualPoint; false (and an empty array) when parallel or skew.
        /// </summary>
        public bool IntersectWith(Line3d other, out Point3d[] intersectionPoints, Tol tolerance)
        {
            intersectionPoints = new Point3d[0];
            Vector3d d1 = direction;
            Vector3d d2 = other.direction;
            double len1 = d1.GetLength();
            double len2 = d2.GetLength();
            if (len1 == 0.0 || len2 == 0.0)
            {
                return false;
            }
            if (d1.CrossProduct(d2).GetLength() / (len1 * len2) <= tolerance.EqualVector)
            {
                return false;
            }

            // Closest points p1 + s*d1 and p2 + t*d2.
            Vector3d w = point.Subtract(other.point);
            double a = d1.DotProduct(d1);
            double b = d1.DotProduct(d2);
            double c = d2.DotProduct(d2);
            double d = d1.DotProduct(w);
            double e = d2.DotProduct(w);
            double denominator = a * c - b * b;
            double s = (b * e - c * d) / denominator;
            double t = (a * e - b * d) / denominator;
            Point3d onThis = new Point3d(point).Add(d1 * s);
            Point3d onOther = new Point3d(other.point).Add(d2 * t);
            if (onThis.DistanceTo(onOther) > tolerance.EqualPoint)
            {
                return false;
            }
            intersectionPoints = new[] { onThis.Add(onOther.Subtract(onThis) * 0.5) };
            return true;
        }
    }
}
