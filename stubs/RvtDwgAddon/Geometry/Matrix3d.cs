// Stand-in for the steel modeler's geometry library (Autodesk.AdvanceSteel.Geometry): 4x4 affine matrix with real math.
using System;

namespace Autodesk.AdvanceSteel.Geometry
{
    /// <summary>
    /// 4x4 affine transformation acting on column vectors (world = M * local).
    /// Methods that modify it work in place and return this.
    /// </summary>
    public class Matrix3d
    {
        private readonly double[,] m = new double[4, 4];

        /// <summary>
        /// Creates the identity matrix.
        /// </summary>
        public Matrix3d()
        {
            SetToIdentity();
        }

        public Matrix3d(Matrix3d source)
        {
            CopyFrom(source.m);
        }

        /// <summary>
        /// A new identity matrix on every call.
        /// </summary>
        public static Matrix3d kIdentity => new Matrix3d();

        /// <summary>
        /// A new matrix that moves points by the vector.
        /// </summary>
        public static Matrix3d GetTranslation(Vector3d vector)
        {
            var result = new Matrix3d();
            result.SetColumn(3, vector.x, vector.y, vector.z);
            return result;
        }

        /// <summary>
        /// Makes this the transform from the given coordinate system to world coordinates.
        /// </summary>
        public Matrix3d SetCoordSystem(Point3d origin, Vector3d xAxis, Vector3d yAxis, Vector3d zAxis)
        {
            SetToIdentity();
            SetColumn(0, xAxis.x, xAxis.y, xAxis.z);
            SetColumn(1, yAxis.x, yAxis.y, yAxis.z);
            SetColumn(2, zAxis.x, zAxis.y, zAxis.z);
            SetColumn(3, origin.x, origin.y, origin.z);
            return this;
        }

        /// <summary>
        /// Reads back the origin and the (not normalized) axes of the coordinate system.
        /// </summary>
        public void GetCoordSystem(out Point3d origin, out Vector3d xAxis, out Vector3d yAxis, out Vector3d zAxis)
        {
            origin = GetOrigin();
            xAxis = GetX();
            yAxis = GetY();
            zAxis = GetZ();
        }

        public Point3d GetOrigin()
        {
            return new Point3d(m[0, 3], m[1, 3], m[2, 3]);
        }

        public Vector3d GetX()
        {
            return new Vector3d(m[0, 0], m[1, 0], m[2, 0]);
        }

        public Vector3d GetY()
        {
            return new Vector3d(m[0, 1], m[1, 1], m[2, 1]);
        }

        public Vector3d GetZ()
        {
            return new Vector3d(m[0, 2], m[1, 2], m[2, 2]);
        }

        /// <summary>
        /// Applies the other matrix after this one, in place: this = matrix * this.
        /// </summary>
        public Matrix3d TransformBy(Matrix3d matrix)
        {
            CopyFrom(Multiply(matrix.m, m));
            return this;
        }

        /// <summary>
        /// In place: this = matrix * this.
        /// </summary>
        public Matrix3d PreMultBy(Matrix3d matrix)
        {
            return TransformBy(matrix);
        }

        /// <summary>
        /// The transform from world coordinates into this coordinate system (the inverse).
        /// </summary>
        public Matrix3d WCS2This()
        {
            return GetInverse();
        }

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            var result = new Matrix3d();
            result.CopyFrom(Multiply(a.m, b.m));
            return result;
        }

        /// <summary>
        /// Makes this a translation by the vector.
        /// </summary>
        public Matrix3d SetToTranslation(Vector3d vector)
        {
            SetToIdentity();
            SetColumn(3, vector.x, vector.y, vector.z);
            return this;
        }

        /// <summary>
        /// Makes this a rotation by the angle (radians, counter-clockwise) about the axis through the origin.
        /// </summary>
        public Matrix3d SetToRotation(double angle, Vector3d axis)
        {
            SetToIdentity();
            Vector3d[] columns = { Vector3d.kXAxis, Vector3d.kYAxis, Vector3d.kZAxis };
            for (int i = 0; i < 3; i++)
            {
                Vector3d rotated = columns[i].RotateBy(angle, axis);
                SetColumn(i, rotated.x, rotated.y, rotated.z);
            }
            return this;
        }

        /// <summary>
        /// Makes this the transform that takes the first coordinate system onto the second.
        /// </summary>
        public Matrix3d SetToAlignCoordSys(Point3d fromOrigin, Vector3d fromXAxis, Vector3d fromYAxis, Vector3d fromZAxis,
            Point3d toOrigin, Vector3d toXAxis, Vector3d toYAxis, Vector3d toZAxis)
        {
            Matrix3d from = new Matrix3d().SetCoordSystem(fromOrigin, fromXAxis, fromYAxis, fromZAxis);
            Matrix3d to = new Matrix3d().SetCoordSystem(toOrigin, toXAxis, toYAxis, toZAxis);
            CopyFrom(Multiply(to.m, from.GetInverse().m));
            return this;
        }

        /// <summary>
        /// Inverts this matrix in place.
        /// </summary>
        public Matrix3d Invert()
        {
            CopyFrom(GetInverse().m);
            return this;
        }

        /// <summary>
        /// Makes this a uniform scaling about the center point.
        /// </summary>
        public Matrix3d SetToScaling(double scale, Point3d center)
        {
            SetToIdentity();
            for (int i = 0; i < 3; i++)
            {
                m[i, i] = scale;
            }
            SetColumn(3, center.x * (1.0 - scale), center.y * (1.0 - scale), center.z * (1.0 - scale));
            return this;
        }

        /// <summary>
        /// Returns a new matrix that undoes this one.
        /// </summary>
        public Matrix3d GetInverse()
        {
            double[,] a = (double[,])m.Clone();
            var result = new Matrix3d();
            double[,] inv = result.m;
            for (int col = 0; col < 4; col++)
            {
                int pivot = col;
                for (int row = col + 1; row < 4; row++)
                {
                    if (Math.Abs(a[row, col]) > Math.Abs(a[pivot, col]))
                    {
                        pivot = row;
                    }
                }
                if (Math.Abs(a[pivot, col]) < 1e-300)
                {
                    throw new InvalidOperationException("The matrix is singular and has no inverse.");
                }
                if (pivot != col)
                {
                    SwapRows(a, pivot, col);
                    SwapRows(inv, pivot, col);
                }
                double factor = a[col, col];
                for (int k = 0; k < 4; k++)
                {
                    a[col, k] /= factor;
                    inv[col, k] /= factor;
                }
                for (int row = 0; row < 4; row++)
                {
                    if (row == col)
                    {
                        continue;
                    }
                    double f = a[row, col];
                    if (f == 0.0)
                    {
                        continue;
                    }
                    for (int k = 0; k < 4; k++)
                    {
                        a[row, k] -= f * a[col, k];
                        inv[row, k] -= f * inv[col, k];
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Transforms coordinates in place; vectors ignore the translation.
        /// </summary>
        internal void Apply(ref double x, ref double y, ref double z, bool isPoint)
        {
            double w = isPoint ? 1.0 : 0.0;
            double nx = m[0, 0] * x + m[0, 1] * y + m[0, 2] * z + m[0, 3] * w;
            double ny = m[1, 0] * x + m[1, 1] * y + m[1, 2] * z + m[1, 3] * w;
            double nz = m[2, 0] * x + m[2, 1] * y + m[2, 2] * z + m[2, 3] * w;
            if (isPoint)
            {
                double nw = m[3, 0] * x + m[3, 1] * y + m[3, 2] * z + m[3, 3];
                if (nw != 1.0 && nw != 0.0)
                {
                    nx /= nw;
                    ny /= nw;
                    nz /= nw;
                }
            }
            x = nx;
            y = ny;
            z = nz;
        }

        private void SetToIdentity()
        {
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    m[i, j] = i == j ? 1.0 : 0.0;
                }
            }
        }

        private void SetColumn(int column, double x, double y, double z)
        {
            m[0, column] = x;
            m[1, column] = y;
            m[2, column] = z;
        }

        private void CopyFrom(double[,] source)
        {
            Array.Copy(source, m, 16);
        }

        private static double[,] Multiply(double[,] a, double[,] b)
        {
            var r = new double[4, 4];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    double sum = 0.0;
                    for (int k = 0; k < 4; k++)
                    {
                        sum += a[i, k] * b[k, j];
                    }
                    r[i, j] = sum;
                }
            }
            return r;
        }

        private static void SwapRows(double[,] a, int r1, int r2)
        {
            for (int k = 0; k < 4; k++)
            {
                double t = a[r1, k];
                a[r1, k] = a[r2, k];
                a[r2, k] = t;
            }
        }
    }
}
