// Stand-in for the steel modeler's geometry library (Autodesk.AdvanceSteel.Geometry): axis-aligned box.
namespace Autodesk.AdvanceSteel.Geometry
{
    /// <summary>
    /// Axis-aligned box between a smallest and a largest corner.
    /// </summary>
    public class Extents
    {
        private readonly Point3d minPoint;
        private readonly Point3d maxPoint;

        internal Extents(Point3d minPoint, Point3d maxPoint)
        {
            this.minPoint = new Point3d(minPoint);
            this.maxPoint = new Point3d(maxPoint);
        }

        public Point3d Center => minPoint + maxPoint.Subtract(minPoint) * 0.5;
    }
}
