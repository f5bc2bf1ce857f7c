// Stand-in for the steel modeler's construction helpers (Autodesk.AdvanceSteel.ConstructionHelper): what contour
// notches of beams and plates share. A plain stand-in: it keeps what it is given.
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.AdvanceSteel.Geometry;

namespace Autodesk.AdvanceSteel.ConstructionHelper
{
    /// <summary>
    /// The contour, clips and gap shared by contour notches.
    /// </summary>
    internal class NotchContour
    {
        internal NotchContour(Polyline3d polygon, Vector3d normal, Vector3d xDirection)
        {
            Polygon = new Polyline3d(polygon) { IsClosed = true };
            Normal = new Vector3d(normal);
            XDirection = new Vector3d(xDirection);
        }

        internal Polyline3d Polygon { get; }

        internal Vector3d Normal { get; }

        internal Vector3d XDirection { get; }

        internal double? UpperClip { get; set; }

        internal double? LowerClip { get; set; }

        internal double Gap { get; set; }

        internal eZClip ClipType => UpperClip.HasValue ? (LowerClip.HasValue ? eZClip.BOTH : eZClip.UPPER) : (LowerClip.HasValue ? eZClip.LOWER : eZClip.NONE);
    }

}
