// Stand-in for the steel modeler's geometry library (Autodesk.AdvanceSteel.Geometry): mutable 3D point with real math.
using System;

namespace Autodesk.AdvanceSteel.Geometry
{
    /// <summary>
    /// Mutable 3D point. Methods that modify it work in place and return this.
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

        public double DistanceTo(Point3d other)
        {
            return Subtract(other).GetLength();
        }

    }
}
