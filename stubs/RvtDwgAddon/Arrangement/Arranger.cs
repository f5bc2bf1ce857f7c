// Stand-in for the steel modeler's arrangements (Autodesk.AdvanceSteel.Arrangement): how the elements of a hole or
// bolt group are laid out, with real positions.
using System.Collections.Generic;
using System.Linq;
using Autodesk.AdvanceSteel.Geometry;

namespace Autodesk.AdvanceSteel.Arrangement
{
    /// <summary>
    /// Lays out the elements of a group in the X-Y plane of the group's coordinate system.
    /// </summary>
    public abstract class Arranger
    {
        public enum eArrangerType
        {
            AT_Individual,
            AT_Line
        }

        /// <summary>
        /// Element positions in the group's coordinate system.
        /// </summary>
        internal abstract IEnumerable<Point3d> LocalPositions { get; }
    }

    /// <summary>
    /// nx × ny elements spaced dx and dy, centered on the group origin.
    /// </summary>
    public class RectangularArranger : Arranger
    {
        private readonly Matrix2d placement;
        private readonly double dx;
        private readonly double dy;
        private readonly int nx;
        private readonly int ny;

        public RectangularArranger(Matrix2d placement, double dx, double dy, int nx, int ny)
        {
            this.placement = new Matrix2d(placement);
            this.dx = dx;
            this.dy = dy;
            this.nx = nx;
            this.ny = ny;
        }

        internal override IEnumerable<Point3d> LocalPositions => Grid(nx, ny, dx, dy).Select(placement.Apply);

        internal static IEnumerable<Point3d> Grid(int nx, int ny, double dx, double dy)
        {
            for (int j = 0; j < ny; j++)
            {
                for (int i = 0; i < nx; i++)
                {
                    yield return new Point3d((i - (nx - 1) / 2.0) * dx, (j - (ny - 1) / 2.0) * dy, 0.0);
                }
            }
        }
    }
}
