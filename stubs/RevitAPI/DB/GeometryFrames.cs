// Stand-in for the host API's geometry frames and collections (Autodesk.Revit.DB): transforms, planes, UV
// parameters, bounding boxes, curve loops and reference arrays, with real math.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// An affine transform: a point p goes to Origin + p.X * BasisX + p.Y * BasisY + p.Z * BasisZ.
    /// </summary>
    public class Transform
    {
        public Transform(Transform source)
        {
            Origin = source.Origin;
            BasisX = source.BasisX;
            BasisY = source.BasisY;
            BasisZ = source.BasisZ;
        }

        private Transform(XYZ origin, XYZ basisX, XYZ basisY, XYZ basisZ)
        {
            Origin = origin;
            BasisX = basisX;
            BasisY = basisY;
            BasisZ = basisZ;
        }

        internal static Transform Identity => new Transform(XYZ.Zero, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);

        public XYZ Origin { get; set; }

        public XYZ BasisX { get; set; }

        public XYZ BasisY { get; set; }

        public XYZ BasisZ { get; set; }

        internal static Transform CreateTranslation(XYZ vector)
        {
            return new Transform(vector, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);
        }

        /// <summary>
        /// Rotation by the angle (radians, counter-clockwise looking against the axis) around the axis through the point.
        /// </summary>
        internal static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ origin)
        {
            XYZ k = axis.Normalize();
            Func<XYZ, XYZ> rotate = v => v.Multiply(Math.Cos(angle))
                .Add(k.CrossProduct(v).Multiply(Math.Sin(angle)))
                .Add(k.Multiply(k.DotProduct(v) * (1.0 - Math.Cos(angle))));
            XYZ bx = rotate(XYZ.BasisX), by = rotate(XYZ.BasisY), bz = rotate(XYZ.BasisZ);
            XYZ moved = origin.Subtract(rotate(origin));
            return new Transform(moved, bx, by, bz);
        }

        /// <summary>
        /// Reflection on the plane.
        /// </summary>
        internal static Transform CreateReflection(Plane plane)
        {
            XYZ n = plane.Normal.Normalize();
            Func<XYZ, XYZ> reflect = v => v.Subtract(n.Multiply(2.0 * n.DotProduct(v)));
            XYZ origin = n.Multiply(2.0 * n.DotProduct(plane.Origin));
            return new Transform(origin, reflect(XYZ.BasisX), reflect(XYZ.BasisY), reflect(XYZ.BasisZ));
        }

        /// <summary>
        /// The right-handed frame at the origin with X along the direction and Z as near to the given up vector as
        /// it can be (the global Y stands in when the direction is along the up vector).
        /// </summary>
        internal static Transform CreateCoordinateSystem(XYZ origin, XYZ xDirection, XYZ up)
        {
            XYZ x = xDirection.Normalize();
            XYZ y = up.CrossProduct(x);
            if (y.IsZeroLength())
            {
                y = XYZ.BasisY.CrossProduct(x).CrossProduct(x).Negate();
                if (y.IsZeroLength())
                {
                    y = XYZ.BasisY;
                }
            }
            y = y.Normalize();
            return new Transform(origin, x, y, x.CrossProduct(y));
        }

        internal XYZ OfPoint(XYZ point)
        {
            return Origin.Add(OfVector(point));
        }

        internal XYZ OfVector(XYZ vector)
        {
            return BasisX.Multiply(vector.X).Add(BasisY.Multiply(vector.Y)).Add(BasisZ.Multiply(vector.Z));
        }

        /// <summary>
        /// This transform applied after the other one.
        /// </summary>
        public Transform Multiply(Transform right)
        {
            return new Transform(OfPoint(right.Origin), OfVector(right.BasisX), OfVector(right.BasisY), OfVector(right.BasisZ));
        }

        public static Transform operator *(Transform left, Transform right) => left.Multiply(right);

        public Transform Inverse
        {
            get
            {
                // Inverse of the 3x3 matrix whose columns are the bases.
                XYZ c0 = BasisX, c1 = BasisY, c2 = BasisZ;
                double det = c0.DotProduct(c1.CrossProduct(c2));
                if (Math.Abs(det) < 1e-15)
                {
                    throw new Exceptions.InvalidOperationException("The transform cannot be inverted.");
                }
                XYZ r0 = c1.CrossProduct(c2).Divide(det);
                XYZ r1 = c2.CrossProduct(c0).Divide(det);
                XYZ r2 = c0.CrossProduct(c1).Divide(det);
                XYZ bx = new XYZ(r0.X, r1.X, r2.X);
                XYZ by = new XYZ(r0.Y, r1.Y, r2.Y);
                XYZ bz = new XYZ(r0.Z, r1.Z, r2.Z);
                var inverse = new Transform(XYZ.Zero, bx, by, bz);
                inverse.Origin = inverse.OfVector(Origin).Negate();
                return inverse;
            }
        }
    }

    /// <summary>
    /// A plane by origin and unit normal, with an in-plane frame XVec, YVec.
    /// </summary>
    public class Plane : GeometryObject
    {
        private Plane(XYZ origin, XYZ xVec, XYZ yVec, XYZ normal)
        {
            Origin = origin;
            XVec = xVec;
            YVec = yVec;
            Normal = normal;
        }

        public XYZ Origin { get; }

        public XYZ Normal { get; }

        internal XYZ XVec { get; }

        internal XYZ YVec { get; }

        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin)
        {
            if (normal == null || normal.IsZeroLength())
            {
                throw new Exceptions.ArgumentException("The normal must not be zero.");
            }
            XYZ n = normal.Normalize();
            XYZ helper = Math.Abs(n.Z) < 0.9 ? XYZ.BasisZ : XYZ.BasisX;
            XYZ x = helper.CrossProduct(n).Normalize();
            XYZ y = n.CrossProduct(x);
            return new Plane(origin, x, y, n);
        }
    }

    /// <summary>
    /// A 2D parameter point of a face.
    /// </summary>
    public class UV
    {
        public UV(double u, double v)
        {
            U = u;
            V = v;
        }

        public double U { get; }

        public double V { get; }

        public static UV operator +(UV left, UV right) => new UV(left.U + right.U, left.V + right.V);

        public static UV operator -(UV left, UV right) => new UV(left.U - right.U, left.V - right.V);

        public static UV operator *(double value, UV right) => new UV(value * right.U, value * right.V);

        public static UV operator *(UV left, double value) => new UV(value * left.U, value * left.V);
    }

    public class BoundingBoxUV
    {
        public BoundingBoxUV(double minU, double minV, double maxU, double maxV)
        {
            Min = new UV(minU, minV);
            Max = new UV(maxU, maxV);
        }

        public UV Min { get; set; }

        public UV Max { get; set; }
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; }

        public XYZ Max { get; set; }

        /// <summary>
        /// The box around the points; null when there are none.
        /// </summary>
        internal static BoundingBoxXYZ Of(IEnumerable<XYZ> points)
        {
            var list = points.ToList();
            if (list.Count == 0)
            {
                return null;
            }
            return new BoundingBoxXYZ
            {
                Min = new XYZ(list.Min(p => p.X), list.Min(p => p.Y), list.Min(p => p.Z)),
                Max = new XYZ(list.Max(p => p.X), list.Max(p => p.Y), list.Max(p => p.Z))
            };
        }
    }

    /// <summary>
    /// A chain of curves, each starting where the one before ends.
    /// </summary>
    public class CurveLoop : IEnumerable<Curve>
    {
        private const double JoinTolerance = 1e-6;

        private readonly List<Curve> curves = new List<Curve>();

        public static CurveLoop Create(IList<Curve> curves)
        {
            var loop = new CurveLoop();
            foreach (var curve in curves)
            {
                loop.Append(curve);
            }
            return loop;
        }

        public void Append(Curve curve)
        {
            if (curve == null)
            {
                throw new Exceptions.ArgumentNullException(nameof(curve));
            }
            if (curves.Count > 0 && !curves[curves.Count - 1].GetEndPoint(1).IsAlmostEqualTo(curve.GetEndPoint(0), JoinTolerance))
            {
                throw new Exceptions.ArgumentException("The curve does not start where the loop ends.");
            }
            curves.Add(curve);
        }

        internal int NumberOfCurves() => curves.Count;

        internal bool IsOpen()
        {
            return curves.Count == 0 || !curves[curves.Count - 1].GetEndPoint(1).IsAlmostEqualTo(curves[0].GetEndPoint(0), JoinTolerance);
        }

        public CurveLoopIterator GetCurveLoopIterator() => new CurveLoopIterator(curves);

        public IEnumerator<Curve> GetEnumerator() => curves.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CurveLoopIterator
    {
        private readonly List<Curve> curves;
        private int index = -1;

        internal CurveLoopIterator(List<Curve> curves)
        {
            this.curves = curves;
        }

        public Curve Current => curves[index];

        public bool MoveNext() => ++index < curves.Count;
    }

    /// <summary>
    /// A list of curve arrays, e.g. the loops of a profile.
    /// </summary>
    public class CurveArrArray : GeometryArray<CurveArray>
    {
    }

    public class ReferenceArray : IEnumerable
    {
        private readonly List<Reference> references = new List<Reference>();

        public int Size => references.Count;

        public void Append(Reference reference)
        {
            references.Add(reference);
        }

        public IEnumerator GetEnumerator() => references.GetEnumerator();
    }
}
