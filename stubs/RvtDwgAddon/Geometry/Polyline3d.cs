// Stand-in for the steel modeler's geometry library (Autodesk.AdvanceSteel.Geometry): 3D polyline with straight
// and arc segments, with real math (normal, area, gravity center, extents, offset, curves).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.AdvanceSteel.Geometry
{
    /// <summary>
    /// Ordered list of vertices, each with the description of the segment leaving it. Vertices are
    /// stored and returned as copies. Area, gravity center, normal and Expand treat the vertices as
    /// a contour (closed); GetCurves includes the closing segment only when the polyline is closed.
    /// </summary>
    public class Polyline3d
    {
        private readonly List<Point3d> vertices = new List<Point3d>();
        private readonly List<VertexInfo> infos = new List<VertexInfo>();

        public Polyline3d()
        {
        }

        public Polyline3d(bool isClosed)
        {
            IsClosed = isClosed;
        }

        public Polyline3d(Polyline3d source)
        {
            vertices.AddRange(source.vertices.Select(v => new Point3d(v)));
            infos.AddRange(source.infos.Select(i => new VertexInfo(i)));
            IsClosed = source.IsClosed;
            Deviation = source.Deviation;
        }

        public bool IsClosed { get; set; }

        /// <summary>
        /// Largest distance between an arc and the chords that stand for it when the outline is
        /// measured (area, gravity center, extents); 0 uses 256 chords per full turn.
        /// </summary>
        public double Deviation { get; set; }

        public int VertexCount => vertices.Count;

        public Point3d[] Vertices => vertices.Select(v => new Point3d(v)).ToArray();

        public VertexInfo[] VertexInformation => infos.Select(i => new VertexInfo(i)).ToArray();

        /// <summary>
        /// At least two vertices, or a single vertex with an arc (a circle).
        /// </summary>
        public bool IsValid => vertices.Count >= 2 || IsCircle;

        /// <summary>
        /// A single vertex whose segment is an arc back to itself.
        /// </summary>
        public bool IsCircle => vertices.Count == 1 && infos[0].IsArc;

        /// <summary>
        /// Unit normal of the best-fitting plane (Newell's method, arcs included), counter-clockwise
        /// contours giving a normal towards the viewer; the zero vector when the outline spans no plane.
        /// </summary>
        public Vector3d Normal
        {
            get
            {
                List<Point3d> points = Tessellate();
                var normal = NewellSum(points);
                double extent = 0.0;
                foreach (Point3d point in points)
                {
                    extent = Math.Max(extent, point.DistanceTo(points[0]));
                }
                if (points.Count < 3 || normal.GetLength() <= 1e-12 * extent * extent)
                {
                    return new Vector3d();
                }
                return normal.Normalize();
            }
        }

        /// <summary>
        /// Area enclosed by the contour, arcs included.
        /// </summary>
        public double Area => NewellSum(Tessellate()).GetLength() / 2.0;

        /// <summary>
        /// Centroid of the area enclosed by the contour; the mean of the vertices when it encloses none.
        /// </summary>
        public Point3d GravityCenter
        {
            get
            {
                List<Point3d> points = Tessellate();
                if (points.Count == 0)
                {
                    return new Point3d();
                }
                Vector3d normal = Normal;
                double total = 0.0;
                var sum = new Vector3d();
                Point3d first = points[0];
                for (int i = 1; i + 1 < points.Count; i++)
                {
                    Vector3d a = points[i].Subtract(first);
                    Vector3d b = points[i + 1].Subtract(first);
                    double area = a.CrossProduct(b).DotProduct(normal) / 2.0;
                    total += area;
                    sum = sum + (a + b) * (area / 3.0);
                }
                if (Math.Abs(total) <= 1e-15)
                {
                    var mean = new Vector3d();
                    foreach (Point3d point in points)
                    {
                        mean = mean + point.Subtract(first);
                    }
                    return first + mean / points.Count;
                }
                return first + sum / total;
            }
        }

        public void Append(Point3d vertex)
        {
            Append(vertex, new VertexInfo(), false);
        }

        public void Append(Point3d vertex, VertexInfo info)
        {
            Append(vertex, info, false);
        }

        /// <summary>
        /// Adds a vertex with the segment leaving it; with skipDuplicate a vertex equal to the
        /// last one is not added.
        /// </summary>
        public void Append(Point3d vertex, VertexInfo info, bool skipDuplicate)
        {
            if (skipDuplicate && vertices.Count > 0 && vertices[vertices.Count - 1] == vertex)
            {
                return;
            }
            vertices.Add(new Point3d(vertex));
            infos.Add(info == null ? new VertexInfo() : new VertexInfo(info));
        }

        /// <summary>
        /// Replaces the content with the vertices and their segment descriptions; with
        /// skipDuplicates a vertex equal to the previous one is left out.
        /// </summary>
        public void CreateFrom(Point3d[] points, VertexInfo[] vertexInfos, bool isClosed, bool skipDuplicates)
        {
            vertices.Clear();
            infos.Clear();
            for (int i = 0; i < points.Length; i++)
            {
                Append(points[i], vertexInfos != null && i < vertexInfos.Length ? vertexInfos[i] : null, skipDuplicates);
            }
            IsClosed = isClosed;
        }

        /// <summary>
        /// Same number of vertices, each within tolerance.EqualPoint of the other's, with the same
        /// kind of segments.
        /// </summary>
        public bool IsEqualTo(Polyline3d other, Tol tolerance)
        {
            if (other == null || other.vertices.Count != vertices.Count)
            {
                return false;
            }
            for (int i = 0; i < vertices.Count; i++)
            {
                if (vertices[i].DistanceTo(other.vertices[i]) > tolerance.EqualPoint || infos[i].IsArc != other.infos[i].IsArc)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reverses the direction of travel: the vertices in opposite order, each arc running the
        /// other way round.
        /// </summary>
        public void Reverse()
        {
            int count = vertices.Count;
            var oldInfos = infos.Select(i => new VertexInfo(i)).ToList();
            vertices.Reverse();
            for (int k = 0; k < count; k++)
            {
                // The segment now leaving vertex k is the old segment ending at it.
                VertexInfo segment = oldInfos[((count - 2 - k) % count + count) % count];
                bool exists = IsClosed || IsCircle || k < count - 1;
                infos[k] = exists && segment.IsArc ? new VertexInfo(segment.Radius, segment.Center, -segment.Normal) { AbsError = segment.AbsError } : new VertexInfo();
            }
        }

        /// <summary>
        /// Merges consecutive vertices that coincide, including a last vertex equal to the first.
        /// </summary>
        public void Reinitialize()
        {
            for (int i = vertices.Count - 1; i > 0; i--)
            {
                if (vertices[i] == vertices[i - 1])
                {
                    vertices.RemoveAt(i);
                    infos.RemoveAt(i);
                }
            }
            if (vertices.Count > 1 && vertices[vertices.Count - 1] == vertices[0])
            {
                vertices.RemoveAt(vertices.Count - 1);
                infos.RemoveAt(infos.Count - 1);
            }
        }

        /// <summary>
        /// Moves every vertex (and arc center) along the direction onto the plane.
        /// </summary>
        public Polyline3d Project(Plane plane, Vector3d direction)
        {
            for (int i = 0; i < vertices.Count; i++)
            {
                vertices[i] = Curve3d.ProjectPoint(vertices[i], plane, direction);
                infos[i].ProjectOnto(plane, direction);
            }
            return this;
        }

        /// <summary>
        /// True when every vertex of the other contour lies inside this one or on its outline
        /// (seen along this contour's normal).
        /// </summary>
        public bool IsInside(Polyline3d other)
        {
            Vector3d normal = Normal;
            if (normal.IsZeroLength() || other.VertexCount == 0)
            {
                return false;
            }
            Vector3d u = normal.GetPerpVector();
            Vector3d v = normal.CrossProduct(u);
            List<Point3d> outline = Tessellate();
            double[] xs = outline.Select(p => p.Subtract(outline[0]).DotProduct(u)).ToArray();
            double[] ys = outline.Select(p => p.Subtract(outline[0]).DotProduct(v)).ToArray();
            foreach (Point3d point in other.vertices)
            {
                double px = point.Subtract(outline[0]).DotProduct(u);
                double py = point.Subtract(outline[0]).DotProduct(v);
                bool inside = false;
                bool onOutline = false;
                for (int i = 0, j = xs.Length - 1; i < xs.Length; j = i++)
                {
                    var edge = new LineSeg3d(new Point3d(xs[j], ys[j], 0.0), new Point3d(xs[i], ys[i], 0.0));
                    if (edge.GetClosestPointTo(new Point3d(px, py, 0.0)).DistanceTo(new Point3d(px, py, 0.0)) <= 1e-9)
                    {
                        onOutline = true;
                        break;
                    }
                    if ((ys[i] > py) != (ys[j] > py) && px < (xs[j] - xs[i]) * (py - ys[i]) / (ys[j] - ys[i]) + xs[i])
                    {
                        inside = !inside;
                    }
                }
                if (!inside && !onOutline)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Gets a copy of the vertex; false (and null) when the index is out of range.
        /// </summary>
        public bool GetVertexAt(int index, out Point3d vertex)
        {
            if (index < 0 || index >= vertices.Count)
            {
                vertex = null;
                return false;
            }
            vertex = new Point3d(vertices[index]);
            return true;
        }

        public Polyline3d TransformBy(Matrix3d matrix)
        {
            foreach (Point3d vertex in vertices)
            {
                vertex.TransformBy(matrix);
            }
            foreach (VertexInfo info in infos)
            {
                info.TransformBy(matrix);
            }
            return this;
        }

        /// <summary>
        /// Smallest and largest coordinates of the outline, arcs included.
        /// </summary>
        public void GetExtents(out Point3d minPoint, out Point3d maxPoint)
        {
            List<Point3d> points = Tessellate();
            minPoint = new Point3d(points.Min(p => p.x), points.Min(p => p.y), points.Min(p => p.z));
            maxPoint = new Point3d(points.Max(p => p.x), points.Max(p => p.y), points.Max(p => p.z));
        }

        /// <summary>
        /// The segments as line segments and arcs, in order.
        /// </summary>
        public void GetCurves(out Curve3d[] curves)
        {
            var result = new List<Curve3d>();
            int count = vertices.Count;
            int segments = IsClosed || IsCircle ? count : count - 1;
            for (int i = 0; i < segments; i++)
            {
                Point3d start = vertices[i];
                Point3d end = vertices[(i + 1) % count];
                if (infos[i].IsArc)
                {
                    result.Add(infos[i].ToArc(start, end));
                }
                else
                {
                    result.Add(new LineSeg3d(start, end));
                }
            }
            curves = result.ToArray();
        }

        public CompositeCurve3d GetCompositeCurve3d()
        {
            GetCurves(out Curve3d[] curves);
            return new CompositeCurve3d(curves);
        }

        /// <summary>
        /// Offsets the polyline in its plane: outwards (to the right of the direction of travel,
        /// seen along the normal) for a positive distance, inwards for a negative one. Straight
        /// segments move parallel, arcs keep their center and change their radius, and each vertex
        /// moves to the meeting point of its two moved segments; the end vertices of an open
        /// polyline move square to their one segment. A straight open polyline lying square to Z
        /// is taken to lie in a plane normal to Z. Returns the number of vertices, or 0
        /// (polyline unchanged) when no plane is found or an arc would vanish.
        /// </summary>
        public int Expand(double distance)
        {
            int count = vertices.Count;
            Vector3d normal = Normal;
            if (normal.IsZeroLength() && !IsClosed && count >= 2 && vertices.All(v => Math.Abs(v.z - vertices[0].z) <= 1e-9 * Math.Max(1.0, Math.Abs(v.z))))
            {
                normal = Vector3d.kZAxis;
            }
            if (count == 0 || normal.IsZeroLength())
            {
                return 0;
            }
            if (IsCircle)
            {
                double radius = infos[0].Radius + (infos[0].Normal.DotProduct(normal) > 0 ? distance : -distance);
                if (radius <= 0.0)
                {
                    return 0;
                }
                Point3d center = infos[0].Center;
                vertices[0] = center + vertices[0].Subtract(center).Normalize() * radius;
                infos[0].Radius = radius;
                return 1;
            }

            bool closed = IsClosed;
            int segments = closed ? count : count - 1;
            // The moved arcs keep their center and take a new radius.
            var radii = new double[count];
            for (int i = 0; i < segments; i++)
            {
                if (infos[i].IsArc)
                {
                    bool convex = infos[i].Normal.DotProduct(normal) > 0;
                    radii[i] = infos[i].Radius + (convex ? distance : -distance);
                    if (radii[i] <= 0.0)
                    {
                        return 0;
                    }
                }
            }

            var moved = new Point3d[count];
            for (int i = 0; i < count; i++)
            {
                int previous = (i + count - 1) % count;
                if (!closed && (i == 0 || i == count - 1))
                {
                    moved[i] = vertices[i] + OutwardNormal(i == 0 ? 0 : count - 2, vertices[i], i == 0, normal) * distance;
                    continue;
                }
                Vector3d outIn = OutwardNormal(previous, vertices[i], false, normal);
                Vector3d outOut = OutwardNormal(i, vertices[i], true, normal);
                Vector3d bisector = outIn + outOut;
                Point3d guess = bisector.IsZeroLength() ? vertices[i] + outOut * distance : vertices[i] + bisector.Normalize() * distance;
                moved[i] = MeetingPoint(previous, i, radii, distance, normal, guess);
            }
            for (int i = 0; i < count; i++)
            {
                vertices[i] = moved[i];
                if (i < segments && infos[i].IsArc)
                {
                    infos[i].Radius = radii[i];
                }
            }
            return count;
        }

        /// <summary>
        /// Outward normal (tangent × contour normal) of segment index at the point, at its start or end.
        /// </summary>
        private Vector3d OutwardNormal(int index, Point3d point, bool atStart, Vector3d normal)
        {
            Vector3d tangent;
            if (infos[index].IsArc)
            {
                tangent = infos[index].Normal.CrossProduct(point.Subtract(infos[index].Center));
            }
            else
            {
                Point3d start = vertices[index];
                Point3d end = vertices[(index + 1) % vertices.Count];
                tangent = end.Subtract(start);
                if (tangent.IsZeroLength())
                {
                    tangent = atStart ? vertices[(index + 2) % vertices.Count].Subtract(start) : start.Subtract(vertices[(index + vertices.Count - 1) % vertices.Count]);
                }
            }
            return tangent.CrossProduct(normal).Normalize();
        }

        private Point3d MeetingPoint(int first, int second, double[] radii, double distance, Vector3d normal, Point3d guess)
        {
            var tol = new Tol(1e-9, 1e-9);
            bool firstArc = infos[first].IsArc;
            bool secondArc = infos[second].IsArc;
            var candidates = new List<Point3d>();
            if (!firstArc && !secondArc)
            {
                Line3d a = MovedLine(first, distance, normal);
                Line3d b = MovedLine(second, distance, normal);
                if (!a.Direction.IsParallelTo(b.Direction, new Tol(1e-9, 1e-9)))
                {
                    Line3d.ClosestPoints(a, b, out Point3d onA, out Point3d onB);
                    candidates.Add(onA);
                }
            }
            else if (firstArc && secondArc)
            {
                candidates.AddRange(CircleCircle(infos[first].Center, radii[first], infos[second].Center, radii[second], normal));
            }
            else
            {
                int line = firstArc ? second : first;
                int arc = firstArc ? first : second;
                Line3d moved = MovedLine(line, distance, normal);
                var circle = new CircArc3d(infos[arc].Center, normal, radii[arc]);
                candidates.AddRange(circle.IntersectInfiniteLine(moved.PointOnLine, moved.Direction, new Tol(1e-7, 1e-7)));
            }
            return candidates.Count == 0 ? guess : candidates.OrderBy(c => c.DistanceTo(guess)).First();
        }

        private Line3d MovedLine(int index, double distance, Vector3d normal)
        {
            Point3d start = vertices[index];
            Vector3d outward = OutwardNormal(index, start, true, normal);
            Point3d end = vertices[(index + 1) % vertices.Count];
            Vector3d direction = end.Subtract(start);
            if (direction.IsZeroLength())
            {
                direction = outward.CrossProduct(normal).Negate();
            }
            return new Line3d(start + outward * distance, direction);
        }

        private static IEnumerable<Point3d> CircleCircle(Point3d c1, double r1, Point3d c2, double r2, Vector3d normal)
        {
            var result = new List<Point3d>();
            double d = c1.DistanceTo(c2);
            if (d <= 1e-12 || d > r1 + r2 || d < Math.Abs(r1 - r2))
            {
                return result;
            }
            Vector3d e = c2.Subtract(c1) / d;
            double a = (r1 * r1 - r2 * r2 + d * d) / (2.0 * d);
            double h = Math.Sqrt(Math.Max(0.0, r1 * r1 - a * a));
            Point3d foot = c1 + e * a;
            Vector3d across = normal.CrossProduct(e).Normalize();
            result.Add(foot + across * h);
            result.Add(foot - across * h);
            return result;
        }

        /// <summary>
        /// The outline as points, arcs replaced by chords.
        /// </summary>
        private List<Point3d> Tessellate()
        {
            var points = new List<Point3d>();
            int count = vertices.Count;
            for (int i = 0; i < count; i++)
            {
                Point3d start = vertices[i];
                points.Add(new Point3d(start));
                if (!infos[i].IsArc)
                {
                    continue;
                }
                CircArc3d arc = infos[i].ToArc(start, vertices[(i + 1) % count]);
                double sweep = arc.GetLength() / Math.Max(arc.Radius, 1e-300);
                double step = Math.PI / 128.0;
                if (Deviation > 0.0 && Deviation < arc.Radius)
                {
                    step = 2.0 * Math.Acos(1.0 - Deviation / arc.Radius);
                }
                int steps = Math.Max(2, Math.Min(1024, (int)Math.Ceiling(sweep / step)));
                for (int k = 1; k < steps; k++)
                {
                    points.Add(arc.EvalPoint(sweep * k / steps));
                }
            }
            return points;
        }

        private static Vector3d NewellSum(List<Point3d> points)
        {
            var normal = new Vector3d();
            int count = points.Count;
            for (int i = 0; i < count; i++)
            {
                Point3d current = points[i];
                Point3d next = points[(i + 1) % count];
                normal.x += (current.y - next.y) * (current.z + next.z);
                normal.y += (current.z - next.z) * (current.x + next.x);
                normal.z += (current.x - next.x) * (current.y + next.y);
            }
            return normal;
        }
    }
}
