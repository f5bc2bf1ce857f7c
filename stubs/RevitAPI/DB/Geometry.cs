// Stand-in for the host API's geometry value types (Autodesk.Revit.DB): plain data with real math.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Immutable 3D point or vector.
    /// </summary>
    public class XYZ
    {
        private const double DefaultTolerance = 1e-9;

        public XYZ()
            : this(0.0, 0.0, 0.0)
        {
        }

        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        public static XYZ BasisX => new XYZ(1.0, 0.0, 0.0);

        public static XYZ BasisY => new XYZ(0.0, 1.0, 0.0);

        public static XYZ BasisZ => new XYZ(0.0, 0.0, 1.0);

        public static XYZ Zero => new XYZ(0.0, 0.0, 0.0);

        public static XYZ operator +(XYZ left, XYZ right) => left.Add(right);

        public static XYZ operator -(XYZ left, XYZ right) => left.Subtract(right);

        public static XYZ operator -(XYZ source) => source.Negate();

        public static XYZ operator *(XYZ left, double value) => left.Multiply(value);

        public static XYZ operator *(double value, XYZ right) => right.Multiply(value);

        public static XYZ operator /(XYZ left, double value) => left.Divide(value);

        public double this[int index] => index == 0 ? X : index == 1 ? Y : index == 2 ? Z : throw new ArgumentOutOfRangeException("index");

        public XYZ Negate()
        {
            return new XYZ(-X, -Y, -Z);
        }

        /// <summary>
        /// True when the points are within the tolerance of each other (1e-9 by default).
        /// </summary>
        public bool IsAlmostEqualTo(XYZ source, double tolerance)
        {
            return DistanceTo(source) <= tolerance;
        }

        public bool IsAlmostEqualTo(XYZ source)
        {
            return IsAlmostEqualTo(source, DefaultTolerance);
        }

        public XYZ Add(XYZ source)
        {
            return new XYZ(X + source.X, Y + source.Y, Z + source.Z);
        }

        public XYZ Subtract(XYZ source)
        {
            return new XYZ(X - source.X, Y - source.Y, Z - source.Z);
        }

        public XYZ Multiply(double value)
        {
            return new XYZ(X * value, Y * value, Z * value);
        }

        public XYZ Divide(double value)
        {
            if (value == 0.0)
            {
                throw new DivideByZeroException("Cannot divide a vector by zero.");
            }
            return new XYZ(X / value, Y / value, Z / value);
        }

        /// <summary>
        /// Returns the unit vector with the same direction; a zero-length vector gives the zero vector.
        /// </summary>
        public XYZ Normalize()
        {
            double length = GetLength();
            if (length == 0.0)
            {
                return new XYZ(0.0, 0.0, 0.0);
            }
            return new XYZ(X / length, Y / length, Z / length);
        }

        public double GetLength()
        {
            return Math.Sqrt(X * X + Y * Y + Z * Z);
        }

        public bool IsZeroLength()
        {
            return GetLength() < DefaultTolerance;
        }

        public double DistanceTo(XYZ source)
        {
            return Subtract(source).GetLength();
        }

        public XYZ CrossProduct(XYZ source)
        {
            return new XYZ(
                Y * source.Z - Z * source.Y,
                Z * source.X - X * source.Z,
                X * source.Y - Y * source.X);
        }

        public double DotProduct(XYZ source)
        {
            return X * source.X + Y * source.Y + Z * source.Z;
        }

        /// <summary>
        /// Unsigned angle to the other vector, in radians within [0, π].
        /// </summary>
        public double AngleTo(XYZ source)
        {
            return Math.Atan2(CrossProduct(source).GetLength(), DotProduct(source));
        }

        public override string ToString()
        {
            return "(" + Format(X) + ", " + Format(Y) + ", " + Format(Z) + ")";
        }

        private static string Format(double value)
        {
            return value.ToString("F9", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Base of all geometric objects.
    /// </summary>
    public abstract class GeometryObject
    {
        /// <summary>
        /// Points that bound the object, for extents.
        /// </summary>
        internal static IEnumerable<XYZ> PointsOf(GeometryObject geometry)
        {
            if (geometry is Curve curve)
            {
                return curve.IsBound ? curve.Tessellate() : new List<XYZ>();
            }
            if (geometry is Face face)
            {
                return face.LoopPoints();
            }
            if (geometry is Solid solid)
            {
                var points = new List<XYZ>();
                foreach (Face item in solid.Faces)
                {
                    points.AddRange(item.LoopPoints());
                }
                return points;
            }
            return new List<XYZ>();
        }
    }

    /// <summary>
    /// A parametric curve.
    /// </summary>
    public abstract class Curve : GeometryObject
    {
        public abstract bool IsBound { get; }

        public abstract double Length { get; }

        /// <summary>
        /// Returns the start (0) or end (1) point.
        /// </summary>
        public abstract XYZ GetEndPoint(int index);

        /// <summary>
        /// Evaluates the curve at a raw parameter, or at a parameter in [0, 1] when normalized.
        /// </summary>
        public abstract XYZ Evaluate(double parameter, bool normalized);

        public abstract IList<XYZ> Tessellate();

        /// <summary>
        /// The reference to the curve when it is the geometry of an element (a model curve).
        /// </summary>
        public Reference Reference { get; internal set; }

        /// <summary>
        /// The same curve running the other way.
        /// </summary>
        public abstract Curve CreateReversed();

        internal abstract Curve CreateTransformed(Transform transform);

        protected static void CheckEndIndex(int index)
        {
            if (index != 0 && index != 1)
            {
                throw new ArgumentOutOfRangeException(nameof(index), "The end index must be 0 or 1.");
            }
        }
    }

    /// <summary>
    /// A bound straight segment. Its raw parameter is the distance from the start point.
    /// </summary>
    public class Line : Curve
    {
        private const double MinLength = 1e-9;

        private readonly XYZ start;
        private readonly XYZ end;
        private readonly bool bound;

        private Line(XYZ start, XYZ end, bool bound = true)
        {
            this.start = start;
            this.end = end;
            this.bound = bound;
        }

        /// <summary>
        /// An unbound line through the origin along the direction; its end points are the origin and the origin
        /// plus the unit direction.
        /// </summary>
        public static Line CreateUnbound(XYZ origin, XYZ direction)
        {
            if (origin == null)
            {
                throw new ArgumentNullException(nameof(origin));
            }
            if (direction == null || direction.IsZeroLength())
            {
                throw new ArgumentException("The direction must not be zero.");
            }
            return new Line(origin, origin.Add(direction.Normalize()), false);
        }

        public XYZ Origin => start;

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            if (endpoint1 == null)
            {
                throw new ArgumentNullException(nameof(endpoint1));
            }
            if (endpoint2 == null)
            {
                throw new ArgumentNullException(nameof(endpoint2));
            }
            if (endpoint1.DistanceTo(endpoint2) < MinLength)
            {
                throw new ArgumentException("The end points are too close to each other.");
            }
            return new Line(endpoint1, endpoint2);
        }

        /// <summary>
        /// Unit vector from the start point to the end point.
        /// </summary>
        public XYZ Direction => end.Subtract(start).Normalize();

        public override bool IsBound => bound;

        public override double Length => bound ? start.DistanceTo(end) : double.PositiveInfinity;

        public override XYZ GetEndPoint(int index)
        {
            CheckEndIndex(index);
            return index == 0 ? start : end;
        }

        public override XYZ Evaluate(double parameter, bool normalized)
        {
            double distance = normalized ? parameter * Length : parameter;
            return start.Add(Direction.Multiply(distance));
        }

        public override IList<XYZ> Tessellate()
        {
            return new List<XYZ> { start, end };
        }

        public override Curve CreateReversed()
        {
            return new Line(end, start, bound);
        }

        internal override Curve CreateTransformed(Transform transform)
        {
            return new Line(transform.OfPoint(start), transform.OfPoint(end), bound);
        }
    }

    /// <summary>
    /// A bound circular arc, running counter-clockwise around its normal from the start point.
    /// Its raw parameter is the angle in radians from the start point.
    /// </summary>
    public class Arc : Curve
    {
        private const double MaxTessellationStep = Math.PI / 36.0;

        private readonly XYZ xDirection;
        private readonly XYZ yDirection;
        private readonly double sweepAngle;

        private Arc(XYZ center, double radius, XYZ normal, XYZ xDirection, double sweepAngle)
        {
            Center = center;
            Radius = radius;
            Normal = normal;
            this.xDirection = xDirection;
            yDirection = normal.CrossProduct(xDirection).Normalize();
            this.sweepAngle = sweepAngle;
        }

        /// <summary>
        /// Creates the arc that starts at end0, passes through pointOnArc and ends at end1.
        /// </summary>
        public static Arc Create(XYZ end0, XYZ end1, XYZ pointOnArc)
        {
            if (end0 == null)
            {
                throw new ArgumentNullException(nameof(end0));
            }
            if (end1 == null)
            {
                throw new ArgumentNullException(nameof(end1));
            }
            if (pointOnArc == null)
            {
                throw new ArgumentNullException(nameof(pointOnArc));
            }

            // Circumcenter of the triangle, relative to end0.
            XYZ a = pointOnArc.Subtract(end0);
            XYZ b = end1.Subtract(end0);
            XYZ axb = a.CrossProduct(b);
            double axbSquared = axb.DotProduct(axb);
            double scale = Math.Max(a.DotProduct(a), b.DotProduct(b));
            if (scale == 0.0 || axbSquared <= 1e-18 * scale * scale)
            {
                throw new ArgumentException("The three points are coincident or collinear.");
            }
            XYZ offset = b.Multiply(a.DotProduct(a)).Subtract(a.Multiply(b.DotProduct(b)))
                          .CrossProduct(axb)
                          .Divide(2.0 * axbSquared);
            XYZ center = end0.Add(offset);
            double radius = center.DistanceTo(end0);

            // start -> middle -> end turns counter-clockwise around this normal.
            XYZ normal = axb.Normalize();
            XYZ xDirection = end0.Subtract(center).Normalize();
            XYZ yDirection = normal.CrossProduct(xDirection);
            XYZ toEnd = end1.Subtract(center);
            double sweep = Math.Atan2(toEnd.DotProduct(yDirection), toEnd.DotProduct(xDirection));
            if (sweep <= 0.0)
            {
                sweep += 2.0 * Math.PI;
            }
            return new Arc(center, radius, normal, xDirection, sweep);
        }

        public XYZ Center { get; }

        public double Radius { get; }

        /// <summary>
        /// Unit normal of the arc's plane.
        /// </summary>
        public XYZ Normal { get; }

        public override bool IsBound => true;

        public override double Length => Radius * sweepAngle;

        public override XYZ GetEndPoint(int index)
        {
            CheckEndIndex(index);
            return PointAtAngle(index == 0 ? 0.0 : sweepAngle);
        }

        public override XYZ Evaluate(double parameter, bool normalized)
        {
            return PointAtAngle(normalized ? parameter * sweepAngle : parameter);
        }

        public override IList<XYZ> Tessellate()
        {
            int segments = Math.Max(2, (int)Math.Ceiling(sweepAngle / MaxTessellationStep));
            var points = new List<XYZ>(segments + 1);
            for (int i = 0; i <= segments; i++)
            {
                points.Add(PointAtAngle(sweepAngle * i / segments));
            }
            return points;
        }

        public override Curve CreateReversed()
        {
            return Create(GetEndPoint(1), GetEndPoint(0), Evaluate(0.5, true));
        }

        internal override Curve CreateTransformed(Transform transform)
        {
            return Create(transform.OfPoint(GetEndPoint(0)), transform.OfPoint(GetEndPoint(1)), transform.OfPoint(Evaluate(0.5, true)));
        }

        private XYZ PointAtAngle(double angle)
        {
            return Center
                .Add(xDirection.Multiply(Radius * Math.Cos(angle)))
                .Add(yDirection.Multiply(Radius * Math.Sin(angle)));
        }
    }

    /// <summary>
    /// An ordered list of geometry items, as the host's array classes keep them; the add-in enumerates them with LINQ
    /// (curveArray.ToList()).
    /// </summary>
    public class GeometryArray<T> : IEnumerable<T>
    {
        private readonly List<T> items = new List<T>();

        public int Size => items.Count;

        public bool IsEmpty => items.Count == 0;

        [IndexerName("Items")]
        public T this[int index] => items[index];

        public T get_Item(int index)
        {
            return items[index];
        }

        public void Append(T item)
        {
            items.Add(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class CurveArray : GeometryArray<Curve>
    {
    }

    /// <summary>
    /// An ordered list of edges, e.g. one loop of a face.
    /// </summary>
    public class EdgeArray : GeometryArray<Edge>
    {
    }

    /// <summary>
    /// An ordered list of edge loops.
    /// </summary>
    public class EdgeArrayArray : GeometryArray<EdgeArray>
    {
    }
}
