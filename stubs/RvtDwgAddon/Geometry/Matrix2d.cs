// Stand-in for the steel modeler's geometry library (Autodesk.AdvanceSteel.Geometry): 2D affine matrix.
namespace Autodesk.AdvanceSteel.Geometry
{
    /// <summary>
    /// 3x3 matrix of a 2D affine transformation; a new one is the identity.
    /// </summary>
    public class Matrix2d
    {
        private readonly double[,] m = { { 1.0, 0.0, 0.0 }, { 0.0, 1.0, 0.0 }, { 0.0, 0.0, 1.0 } };

        public Matrix2d()
        {
        }

        internal Matrix2d(Matrix2d source)
        {
            m = (double[,])source.m.Clone();
        }

        internal Point3d Apply(Point3d point)
        {
            return new Point3d(m[0, 0] * point.x + m[0, 1] * point.y + m[0, 2], m[1, 0] * point.x + m[1, 1] * point.y + m[1, 2], point.z);
        }
    }
}
