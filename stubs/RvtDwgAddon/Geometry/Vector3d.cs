// Stand-in for the steel modeler's geometry library (Autodesk.AdvanceSteel.Geometry): mutable 3D vector with real math.
using System;

namespace Autodesk.AdvanceSteel.Geometry
{
    /// <summary>
    /// Mutable 3D vector. Methods that modify it work in place and return this.
    /// </summary>
    public class Vector3d
    {
        private const double ParallelTolerance = 1e-9;

        public double x;
        public double y;
        public double z;

        public Vector3d()
        {
        }

        public Vector3d(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Vector3d(Vector3d source)
        {
            x = source.x;
            y = source.y;
            z = source.z;
        }

        public static Vector3d kXAxis => new Vector3d(1.0, 0.0, 0.0);

        public static Vector3d kYAxis => new Vector3d(0.0, 1.0, 0.0);

        public static Vector3d kZAxis => new Vector3d(0.0, 0.0, 1.0);

        /// <summary>
        /// The Z axis of the identity coordinate system, used as a default direction.
        /// </summary>
        public static Vector3d kIdentity => kZAxis;

        public double GetLength()
        {
            return Math.Sqrt(x * x + y * y + z * z);
        }

        /// <summary>
        /// Scales this vector to unit length; a zero vector is left unchanged.
        /// </summary>
        public Vector3d Normalize()
        {
            double length = GetLength();
            if (length > 0.0)
            {
                x /= length;
                y /= length;
                z /= length;
            }
            return this;
        }

        public Vector3d Negate()
        {
            x = -x;
            y = -y;
            z = -z;
            return this;
        }

        public Vector3d CrossProduct(Vector3d other)
        {
            return new Vector3d(
                y * other.z - z * other.y,
                z * other.x - x * other.z,
                x * other.y - y * other.x);
        }

        public double DotProduct(Vector3d other)
        {
            return x * other.x + y * other.y + z * other.z;
        }

        /// <summary>
        /// Unsigned angle to the other vector, in radians within [0, π].
        /// </summary>
        public double GetAngleTo(Vector3d other)
        {
            return Math.Atan2(CrossProduct(other).GetLength(), DotProduct(other));
        }

        /// <summary>
        /// Angle in [0, 2π) from this vector to the other one, measured counter-clockwise
        /// around the reference axis.
        /// </summary>
        public double GetAngleTo(Vector3d other, Vector3d reference)
        {
            double angle = GetAngleTo(other);
            if (angle > 0.0 && CrossProduct(other).DotProduct(reference) < 0.0)
            {
                angle = 2.0 * Math.PI - angle;
            }
            return angle;
        }

        /// <summary>
        /// Rotates this vector counter-clockwise around the axis (Rodrigues' formula).
        /// </summary>
        public Vector3d RotateBy(double angle, Vector3d axis)
        {
            Vector3d k = new Vector3d(axis).Normalize();
            if (k.GetLength() == 0.0)
            {
                return this;
            }
            double cos = Math.Cos(angle);
            double sin = Math.Sin(angle);
            Vector3d kxv = k.CrossProduct(this);
            double kdotv = k.DotProduct(this);
            double nx = x * cos + kxv.x * sin + k.x * kdotv * (1.0 - cos);
            double ny = y * cos + kxv.y * sin + k.y * kdotv * (1.0 - cos);
            double nz = z * cos + kxv.z * sin + k.z * kdotv * (1.0 - cos);
            x = nx;
            y = ny;
            z = nz;
            return this;
        }

        /// <summary>
        /// Returns a unit vector perpendicular to this one. Unless this vector is (nearly) along Z,
        /// the result lies in the XY plane: Z × this, normalized.
        /// </summary>
        public Vector3d GetPerpVector()
        {
            double length = GetLength();
            if (length == 0.0)
            {
                return kXAxis;
            }
            const double nearAxis = 1.0 / 64.0;
            Vector3d perp;
            if (Math.Abs(x / length) < nearAxis && Math.Abs(y / length) < nearAxis)
            {
                perp = kYAxis.CrossProduct(this);
            }
            else
            {
                perp = kZAxis.CrossProduct(this);
            }
            return perp.Normalize();
        }

        /// <summary>
        /// True when the vectors point along the same or opposite directions; a zero vector is
        /// parallel to any vector.
        /// </summary>
        public bool IsParallelTo(Vector3d other)
        {
            double lengths = GetLength() * other.GetLength();
            if (lengths == 0.0)
            {
                return true;
            }
            return CrossProduct(other).GetLength() / lengths <= ParallelTolerance;
        }

        public bool IsZeroLength()
        {
            return GetLength() <= ParallelTolerance;
        }

        /// <summary>
        /// Parallel or opposite within tolerance.EqualVector (sine of the angle); a zero vector is
        /// parallel to any vector.
        /// </summary>
        public bool IsParallelTo(Vector3d other, Tol tolerance)
        {
            double lengths = GetLength() * other.GetLength();
            if (lengths == 0.0)
            {
                return true;
            }
            return CrossProduct(other).GetLength() / lengths <= tolerance.EqualVector;
        }

        public bool IsPerpendicularTo(Vector3d other)
        {
            return IsPerpendicularTo(other, new Tol(ParallelTolerance, ParallelTolerance));
        }

        /// <summary>
        /// The cosine of the angle is within tolerance.EqualVector of zero; false for a zero vector.
        /// </summary>
        public bool IsPerpendicularTo(Vector3d other, Tol tolerance)
        {
            double lengths = GetLength() * other.GetLength();
            if (lengths == 0.0)
            {
                return false;
            }
            return Math.Abs(DotProduct(other)) / lengths <= tolerance.EqualVector;
        }

        /// <summary>
        /// Parallel and pointing the same way.
        /// </summary>
        public bool IsCodirectionalTo(Vector3d other)
        {
            return IsCodirectionalTo(other, new Tol(ParallelTolerance, ParallelTolerance));
        }

        public bool IsCodirectionalTo(Vector3d other, Tol tolerance)
        {
            return IsParallelTo(other, tolerance) && DotProduct(other) > 0.0;
        }

        /// <summary>
        /// Transforms this vector in place; the translation of the matrix is ignored.
        /// </summary>
        public Vector3d TransformBy(Matrix3d matrix)
        {
            matrix.Apply(ref x, ref y, ref z, false);
            return this;
        }

        public static Vector3d operator -(Vector3d vector)
        {
            return new Vector3d(-vector.x, -vector.y, -vector.z);
        }

        public static Vector3d operator +(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3d operator -(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Vector3d operator /(Vector3d vector, double value)
        {
            return new Vector3d(vector.x / value, vector.y / value, vector.z / value);
        }

        public static Vector3d operator *(Vector3d vector, double value)
        {
            return new Vector3d(vector.x * value, vector.y * value, vector.z * value);
        }

        public static Vector3d operator *(double value, Vector3d vector)
        {
            return vector * value;
        }
    }
}
