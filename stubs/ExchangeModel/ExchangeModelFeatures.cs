// Small working replacement for the exchange model COM library (ADVANCEEXCHANGEMODELLib16): the features a member
// carries: cut-outs (contours, cutting planes, copes) and holes, placed in their own coordinate system.
using System.Collections.Generic;

namespace ADVANCEEXCHANGEMODELLib16
{
    /// <summary>Which faces of a contour cut-out are clipped by a plane.</summary>
    public enum eZClip
    {
        NONE,
        BOTH,
        UPPER,
        LOWER
    }

    public enum eHoleType
    {
        BOLT_CLEARANCE,
        kRoundHole,
        HT_SLOTTED,
        kBlindHole,
        kTaperedHole,
        kSquareHole,
        kTaperedSunkHole,
        kRoundSunkHole,
        kSquareSunkHole,
        EXT_ROUNDED_END,
        EXT_RECTANGULAR,
        EXT_TWO_SIDED_RECTANGULAR,
        EXT_TWO_SIDED_ROUNDED_END,
        EXT_INVERTED_SLOT
    }

    public interface IGREXCutOut : IGREXObject
    {
        GREXCoordinateSystem CoordinateSystem { get; set; }
    }

    /// <summary>A cut along an outline (points and bulges in its coordinate system), optionally clipped by two planes.</summary>
    public interface GREXContour : IGREXCutOut
    {
        int NbOfPoints { get; }
        GREXGeometryPoint get_Point(int index);
        double get_Bulge(int index);
        void AddPoint(GREXGeometryPoint point);
        void AddBulge(double bulge);
        int HasZclip1 { get; set; }
        int HasZclip2 { get; set; }
        double Zclip1Distance { get; set; }
        double Zclip2Distance { get; set; }
        GREXGeometryVector Zclip1Normal { get; set; }
        GREXGeometryVector Zclip2Normal { get; set; }
    }

    public class GREXContourClass : GREXContour
    {
        private readonly List<GREXGeometryPoint> _points = new List<GREXGeometryPoint>();
        private readonly List<double> _bulges = new List<double>();

        public int ID { get; set; }
        public GREXCoordinateSystem CoordinateSystem { get; set; } = new GREXCoordinateSystemClass();
        public int NbOfPoints => _points.Count;
        public GREXGeometryPoint get_Point(int index) => _points[index];
        public double get_Bulge(int index) => index < _bulges.Count ? _bulges[index] : 0.0;
        public void AddPoint(GREXGeometryPoint point) => _points.Add(point);
        public void AddBulge(double bulge) => _bulges.Add(bulge);
        public int HasZclip1 { get; set; }
        public int HasZclip2 { get; set; }
        public double Zclip1Distance { get; set; }
        public double Zclip2Distance { get; set; }
        public GREXGeometryVector Zclip1Normal { get; set; } = new GREXGeometryVectorClass { z = 1.0 };
        public GREXGeometryVector Zclip2Normal { get; set; } = new GREXGeometryVectorClass { z = -1.0 };
    }

    /// <summary>A cut by the plane through the origin of its coordinate system, normal to its Z axis.</summary>
    public interface GREXCuttingPlane : IGREXCutOut
    {
    }

    public class GREXCuttingPlaneClass : GREXCuttingPlane
    {
        public int ID { get; set; }
        public GREXCoordinateSystem CoordinateSystem { get; set; } = new GREXCoordinateSystemClass();
    }

    public interface GREXCope : IGREXCutOut
    {
        double Radius { get; set; }
    }

    public class GREXCopeClass : GREXCope
    {
        public int ID { get; set; }
        public GREXCoordinateSystem CoordinateSystem { get; set; } = new GREXCoordinateSystemClass();
        public double Radius { get; set; }
    }

    /// <summary>A group of equal holes: one location per hole, given in the hole's coordinate system.</summary>
    public interface IGREXHole : IGREXObject
    {
        GREXCoordinateSystem CoordinateSystem { get; set; }
        eHoleType Type { get; set; }
        double Diameter { get; set; }
        double Depth { get; set; }
        double Length { get; set; }
        double Alpha { get; set; }
        double HeadDiameter { get; set; }
        double SunkDepth { get; set; }
        int Tapping { get; set; }
        int NbOfLocations { get; }
        void AddLocation(GREXGeometryPoint location);
        GREXGeometryPoint get_Location(int index);
    }

    public interface GREXHole : IGREXHole
    {
    }

    public class GREXHoleClass : GREXHole
    {
        private readonly List<GREXGeometryPoint> _locations = new List<GREXGeometryPoint>();

        public int ID { get; set; }
        public GREXCoordinateSystem CoordinateSystem { get; set; } = new GREXCoordinateSystemClass();
        public eHoleType Type { get; set; }
        public double Diameter { get; set; }
        public double Depth { get; set; }
        public double Length { get; set; }
        public double Alpha { get; set; }
        public double HeadDiameter { get; set; }
        public double SunkDepth { get; set; }
        public int Tapping { get; set; }
        public int NbOfLocations => _locations.Count;
        public void AddLocation(GREXGeometryPoint location) => _locations.Add(location);
        public GREXGeometryPoint get_Location(int index) => _locations[index];
    }
}
