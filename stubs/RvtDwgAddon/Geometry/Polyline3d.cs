// Stand-in for the steel modeler's geometry library (Autodesk.AdvanceSteel.Geometry): 3D polyline with real math.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.AdvanceSteel.Geometry
{
    /// <summary>
    /// Ordered list of vertices. Vertices are stored and returned as copies.
    /// </summary>
    public class Polyline3d
    {
        private readonly List<Point3d> vertices = new List<Point3d>();

        public Polyline3d()
        {
        }

        public int VertexCount => vertices.Count;

        /// <summary>
        /// Unit normal of the best-fitting plane (Newell's method), counter-clockwise vertices
        /// giving a normal towards the viewer; the zero vector when the vertices span no plane.
        /// </summary>
        public Vector3d Normal
        {
            get
            {
                var normal = new Vector3d();
                int count = vertices.Count;
                if (count < 3)
                {
                    return normal;
                }
                double extent = 0.0;
                for (int i = 0; i < count; i++)
                {
                    Point3d current = vertices[i];
                    Point3d next = vertices[(i + 1) % count];
                    normal.x += (current.y - next.y) * (current.z + next.z);
                    normal.y += (current.z - next.z) * (current.x + next.x);
                    normal.z += (current.x - next.x) * (current.y + next.y);
                    extent = Math.Max(extent, current.DistanceTo(vertices[0]));
                }
                if (normal.GetLength() <= 1e-12 * extent * extent)
                {
                    return new Vector3d();
                }
                return normal.Normalize();
            }
        }

        public void Append(Point3d vertex)
        {
            vertices.Add(new Point3d(vertex));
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
            return this;
        }
    }
}
