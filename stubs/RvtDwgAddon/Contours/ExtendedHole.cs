// Stand-in for the steel modeler's hole contours (Autodesk.AdvanceSteel.Contours): extended holes (blind,
// tapered, square, sunk). A plain stand-in: it keeps what it is given.
using Autodesk.AdvanceSteel.ConstructionTypes;

namespace Autodesk.AdvanceSteel.Contours
{
    /// <summary>
    /// A hole of one of the extended kinds. Lengths in millimeters, the angle in radians.
    /// </summary>
    public class ExtendedHole : Hole
    {
        public ExtendedHole(eHoleType type)
            : base(type, 0.0)
        {
        }

        public double Alpha_e { get; set; }

        public double HeadDiameter { get; set; }

        public bool IsTappingRight { get; set; }

        public double SunkDepth { get; set; }
    }
}
