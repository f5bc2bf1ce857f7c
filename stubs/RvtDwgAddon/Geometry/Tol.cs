// Stand-in for the steel modeler's geometry library (Autodesk.AdvanceSteel.Geometry): comparison tolerances.
namespace Autodesk.AdvanceSteel.Geometry
{
    /// <summary>
    /// Tolerances for comparing points (a distance) and vectors (sine of the angle between them).
    /// </summary>
    public class Tol
    {
        public Tol(double equalPoint, double equalVector)
        {
            EqualPoint = equalPoint;
            EqualVector = equalVector;
        }

        public double EqualPoint { get; }

        public double EqualVector { get; }
    }
}
