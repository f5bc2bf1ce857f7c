// Stand-in for the steel modeler's geometry library (Autodesk.AdvanceSteel.Geometry): mutable 3D point with real math.
using System;

namespace Autodesk.AdvanceSteel.Geometry
{
    /// <summary>
    /// Mutable 3D point. Methods that modify it work in place and return this.
    /// Points compare equal (== and Equals) when they are within 1e-9 of each other.
    /// </summary>
    public class Point3d
    {
        private const double EqualPointTolerance = 1e-9;

        public double x;
        public double y;
        public double z;

        public Point3d()
        {
        }

        public Point3d(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Point3d(Point3d source)
        {
            x = source.x;
            y = source.y;
            z = source.z;
        }

        /// <summary>
        /// A new point at the origin on every call.
        /// </summary>
        public static Point3d kOrigin => new Point3d();

        /// <summary>
        /// Moves this point by the vector.
        /// </summary>
        public Point3d Add(Vector3d vector)
        {
            x += vector.x;
            y += vector.y;
            z += vector.z;
            return this;
        }

        /// <summary>
        /// Returns the vector from the other point to this one.
        /// </summary>
        public Vector3d Subtract(Point3d other)
        {
            return new Vector3d(x - other.x, y - other.y, z - other.z);
        }

        public Point3d TransformBy(Matrix3d matrix)
        {
            matrix.Apply(ref x, ref y, ref z, true);
            return this;
        }

        /// <summary>
        /// A new point: this one moved along the direction onto the plane.
        /// </summary>
        public Point3d Project(Plane plane, Vector3d direction)
        {
            return Curve3d.ProjectPoint(this, plane, direction);
        }

        /// <summary>
        /// A new point: the foot of this one on the plane.
        /// </summary>
        public Point3d OrthoProject(Plane plane)
        {
            return plane.GetClosestPointTo(this);
        }

        public double DistanceTo(Point3d other)
        {
            return Subtract(other).GetLength();
        }

        /// <summary>
        /// Within 1e-9 of the other point.
        /// </summary>
        public bool IsEqualTo(Point3d other)
        {
            return Equals(other);
        }

        public override bool Equals(object obj)
        {
            var other = obj as Point3d;
            return !ReferenceEquals(other, null) && DistanceTo(other) <= EqualPointTolerance;
        }

        /// <summary>
        /// Constant, because equality is within a tolerance.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }

        public static bool operator ==(Point3d a, Point3d b)
        {
            if (ReferenceEquals(a, null))
            {
                return ReferenceEquals(b, null);
            }
            return a.Equals(b);
        }

        public static bool operator !=(Point3d a, Point3d b)
        {
            return !(a == b);
        }

        public static Point3d operator +(Point3d point, Vector3d vector)
        {
            return new Point3d(point.x + vector.x, point.y + vector.y, point.z + vector.z);
        }

        public static Point3d operator -(Point3d point, Vector3d vector)
        {
            return new Point3d(point.x - vector.x, point.y - vector.y, point.z - vector.z);
        }

        public static Vector3d operator -(Point3d a, Point3d b)
        {
            return a.Subtract(b);
        }
    }
}
