// Stand-in for the host API's solid and face geometry (Autodesk.Revit.DB). There is no geometry kernel: faces and
// solids are what was stored in them (edge loops, frames), and their measures are computed from that.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// An edge of a face, holding its curve.
    /// </summary>
    public class Edge : GeometryObject
    {
        private readonly Curve curve;

        public Edge(Curve curve)
        {
            this.curve = curve ?? throw new ArgumentNullException(nameof(curve));
        }

        public IList<XYZ> Tessellate()
        {
            return curve.Tessellate();
        }

        /// <summary>
        /// The edge's curve, running the way the face's loop runs; the stand-in's loops keep their curves in that order.
        /// </summary>
        public Curve AsCurveFollowingFace(Face faceForDir)
        {
            return curve;
        }
    }

    /// <summary>
    /// A face bounded by edge loops.
    /// </summary>
    public class Face : GeometryObject
    {
        public Face(EdgeArrayArray edgeLoops)
        {
            EdgeLoops = edgeLoops ?? new EdgeArrayArray();
        }

        public EdgeArrayArray EdgeLoops { get; }

        /// <summary>
        /// The reference to the face within its element, where the face belongs to one.
        /// </summary>
        public Reference Reference { get; internal set; }

        /// <summary>
        /// The area enclosed by the first loop less the others, from their tessellation.
        /// </summary>
        public virtual double Area
        {
            get
            {
                double area = 0.0;
                for (int i = 0; i < EdgeLoops.Size; i++)
                {
                    double loopArea = PolygonArea(LoopPoints(EdgeLoops[i]));
                    area += i == 0 ? loopArea : -loopArea;
                }
                return Math.Max(area, 0.0);
            }
        }

        public virtual BoundingBoxUV GetBoundingBox()
        {
            var uvs = LoopPoints().Select(Project).ToList();
            if (uvs.Count == 0)
            {
                return new BoundingBoxUV(0.0, 0.0, 0.0, 0.0);
            }
            return new BoundingBoxUV(uvs.Min(p => p.U), uvs.Min(p => p.V), uvs.Max(p => p.U), uvs.Max(p => p.V));
        }

        public virtual XYZ Evaluate(UV params0)
        {
            throw new Exceptions.InvalidOperationException("The face has no parametrization.");
        }

        public virtual XYZ ComputeNormal(UV point)
        {
            throw new Exceptions.InvalidOperationException("The face has no parametrization.");
        }

        internal virtual UV Project(XYZ point)
        {
            return new UV(0.0, 0.0);
        }

        internal IEnumerable<XYZ> LoopPoints()
        {
            var points = new List<XYZ>();
            foreach (EdgeArray loop in EdgeLoops)
            {
                points.AddRange(LoopPoints(loop));
            }
            return points;
        }

        private static List<XYZ> LoopPoints(EdgeArray loop)
        {
            var points = new List<XYZ>();
            foreach (Edge edge in loop)
            {
                var tessellated = edge.Tessellate();
                points.AddRange(tessellated.Take(Math.Max(tessellated.Count - 1, 1)));
            }
            return points;
        }

        /// <summary>
        /// Area of a planar polygon (Newell's method).
        /// </summary>
        private static double PolygonArea(List<XYZ> points)
        {
            var normal = XYZ.Zero;
            for (int i = 0; i < points.Count; i++)
            {
                normal = normal.Add(points[i].CrossProduct(points[(i + 1) % points.Count]));
            }
            return normal.GetLength() / 2.0;
        }
    }

    /// <summary>
    /// A planar face: point(u, v) = Origin + u * XVector + v * YVector.
    /// </summary>
    public class PlanarFace : Face
    {
        public PlanarFace(XYZ origin, XYZ xVector, XYZ faceNormal, EdgeArrayArray edgeLoops)
            : base(edgeLoops)
        {
            Origin = origin;
            FaceNormal = faceNormal.Normalize();
            XVector = xVector.Normalize();
            YVector = FaceNormal.CrossProduct(XVector);
        }

        public XYZ Origin { get; }

        public XYZ FaceNormal { get; }

        internal XYZ XVector { get; }

        internal XYZ YVector { get; }

        public override XYZ Evaluate(UV params0)
        {
            return Origin.Add(XVector.Multiply(params0.U)).Add(YVector.Multiply(params0.V));
        }

        public override XYZ ComputeNormal(UV point)
        {
            return FaceNormal;
        }

        internal override UV Project(XYZ point)
        {
            XYZ d = point.Subtract(Origin);
            return new UV(d.DotProduct(XVector), d.DotProduct(YVector));
        }
    }

    /// <summary>
    /// A cylindrical face: point(u, v) = Origin + Radius[0] cos u + Radius[1] sin u + v * Axis.
    /// </summary>
    public class CylindricalFace : Face
    {
        private readonly XYZ[] radius;

        public CylindricalFace(XYZ origin, XYZ axis, XYZ radius0, XYZ radius1, EdgeArrayArray edgeLoops)
            : base(edgeLoops)
        {
            Origin = origin;
            Axis = axis.Normalize();
            radius = new[] { radius0, radius1 };
        }

        public XYZ Origin { get; }

        public XYZ Axis { get; }

        public XYZ get_Radius(int index)
        {
            return radius[index];
        }

        public override XYZ Evaluate(UV params0)
        {
            return Origin.Add(radius[0].Multiply(Math.Cos(params0.U))).Add(radius[1].Multiply(Math.Sin(params0.U))).Add(Axis.Multiply(params0.V));
        }

        public override XYZ ComputeNormal(UV point)
        {
            return radius[0].Multiply(Math.Cos(point.U)).Add(radius[1].Multiply(Math.Sin(point.U))).Normalize();
        }

        internal override UV Project(XYZ point)
        {
            XYZ d = point.Subtract(Origin);
            double u = Math.Atan2(d.DotProduct(radius[1].Normalize()), d.DotProduct(radius[0].Normalize()));
            return new UV(u, d.DotProduct(Axis));
        }
    }

    public class FaceArray : GeometryArray<Face>
    {
    }

    /// <summary>
    /// A closed volume; the stand-in keeps its volume and the faces it was given, it has no geometry kernel.
    /// </summary>
    public class Solid : GeometryObject
    {
        public Solid(double volume)
        {
            Volume = volume;
        }

        public Solid(double volume, IEnumerable<Face> faces)
            : this(volume)
        {
            foreach (var face in faces)
            {
                Faces.Append(face);
            }
        }

        public double Volume { get; }

        public FaceArray Faces { get; } = new FaceArray();
    }
}
