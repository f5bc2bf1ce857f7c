// Small working replacement for the exchange model COM library (ADVANCEEXCHANGEMODELLib16): the structural
// members (linear members, plates, slabs, walls, footings), joints, grids, loads, nodes, supports and the
// bolt, anchor and weld patterns, as data holders. Lists keep their items in the order they were added.
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ADVANCEEXCHANGEMODELLib16
{
    /// <summary>
    /// Declares the exchange model's members, joints, grids, loads, efforts, nodes and bolt, anchor
    /// and weld patterns as interfaces only, so callers build them through implementing classes.
    /// List-like data (points, bulges, cut-outs, holes, links, folds, torsors, connected objects)
    /// is filled through Add methods and read back through a count and an indexed getter. GREXWall
    /// is the one interface here marked as a COM import with a coclass, so C# lets `new GREXWall()`
    /// construct a GREXWallClass.
    /// </summary>
    public enum eApprovalStatus
    {
        eNONE,
        eProposed,
        eBolted,
        eForIFCExport
    }

    public enum ePlaceOfAssembly
    {
        eFactory,
        eSite
    }

    public enum eOrientationType
    {
        OrientationIndividual,
        OrientationAllOpening,
        OrientationHorizontal,
        OrientationHorzOpeningRight,
        OrientationHorzOpeningleft,
        OrientationVertOpeningUp,
        OrientationVertical
    }

    public enum eLoadNature
    {
        eLoadNatureDead,
        eLoadNatureLive,
        eLoadNatureSnow,
        eLoadNatureWind,
        eLoadNatureSeismic,
        eLoadNatureTemperature,
        eLoadNatureAccidental,
        eLoadNatureRoof,
        eLoadNatureSelfWeight,
        eLoadNatureDynamicTemporal,
        eLoadNatureCombination,
        eLoadNatureOther
    }

    public enum eLoadOrientation
    {
        eELoadOrientationGlobe,
        eLoadOrientationLocal,
        eLoadOrientationProject
    }

    public enum eNodeRelation
    {
        eNR_LinkFrom,
        eNR_LinkTo
    }

    public interface IGREXExternalReferenceLink
    {
        void LinkExternalReference(string tokenKey);
    }

    /// <summary>The offsets of a linear member's section from its system line.</summary>
    public interface IGREXObject4
    {
        double OffsetOnX { get; set; }
        double OffsetOnY { get; set; }
    }

    /// <summary>What every structural member carries besides its geometry.</summary>
    public interface IGREXMember : IGREXObject
    {
        string Name { get; set; }
        int Number { get; set; }
        string Role { get; set; }
        string Folder { get; set; }
        string Coating { get; set; }
        string Phase { get; set; }
        string PostIt { get; set; }
        GREXMaterial Material { get; set; }
        GREXLevel Level { get; set; }
    }

    public interface IGREXLine : IGREXMember, IGREXObject4
    {
        GREXGeometryPoint CADStart { get; set; }
        GREXGeometryPoint CADEnd { get; set; }
        GREXGeometryVector CADBulge { get; set; }
        GREXGeometryVector AnalyticBulge { get; set; }
        GREXGeometryVector Normal { get; set; }
        IGREXSection SectionStart { get; set; }
        IGREXSection SectionEnd { get; set; }
        GREXGeometryTorsor ReleaseStart { get; set; }
        GREXGeometryTorsor ReleaseEnd { get; set; }
        int IsMirrored { get; set; }
        eReferenceAxis ReferenceAxis { get; set; }
        double CutBackStart { get; set; }
        double CutBackEnd { get; set; }
        int NbOfCutOuts { get; }
        int NbOfHoles { get; }
        void AddCutOut(IGREXCutOut cutOut);
        void AddHole(GREXHole hole);
        IGREXCutOut get_CutOut(int index);
        GREXHole get_Hole(int index);
    }

    public interface IGREXBeam : IGREXLine
    {
    }

    public interface GREXBeam : IGREXBeam
    {
    }

    public interface IGREXColumn : IGREXLine
    {
        int RigidLinks { get; set; }
    }

    public interface GREXColumn : IGREXColumn
    {
    }

    /// <summary>A member along a polyline: its vertices, the bulge and normal of the segment starting at each.</summary>
    public interface IGREXPolyBeam : IGREXLine
    {
        int NbOfPoints { get; }
        GREXGeometryPoint get_Point(int index);
        double get_Bulge(int index);
        GREXGeometryVector get_SegmentNormal(int index);
        void AddPoint(GREXGeometryPoint point);
        void AddBulge(double bulge);
        void AddSegmentNormal(GREXGeometryVector normal);
    }

    public interface GREXPolyBeam : IGREXPolyBeam
    {
    }

    /// <summary>A planar member given by its outline (points and the bulge of the segment starting at each).</summary>
    public interface IGREXSurface : IGREXMember
    {
        double Thickness { get; set; }
        double Offset { get; set; }
        GREXGeometryVector Normal { get; set; }
        int NbOfPoints { get; }
        GREXGeometryPoint get_Point(int index);
        double get_Bulge(int index);
        void AddPoint(GREXGeometryPoint point);
        void AddBulge(double bulge);
        int NbOfCutOuts { get; }
        int NbOfHoles { get; }
        void AddCutOut(IGREXCutOut cutOut);
        void AddHole(GREXHole hole);
        IGREXCutOut get_CutOut(int index);
        GREXHole get_Hole(int index);
    }

    public interface IGREXPlate : IGREXSurface
    {
    }

    public interface GREXPlate : IGREXPlate
    {
    }

    public interface GREXFoldedPlate : GREXPlate
    {
        int MainFoldID { get; set; }
        int NbOfFolds { get; }
        void AddFold(GREXPlateFold fold);
        GREXPlateFold get_Fold(int index);
    }

    public interface GREXPlateFold : GREXPlate
    {
        int NbOfFoldRelations { get; }
        void AddFoldRelation(GREXPlateFoldRelation relation);
        GREXPlateFoldRelation get_FoldRelation(int index);
    }

    /// <summary>The bend between two folds of a folded plate.</summary>
    public interface GREXPlateFoldRelation : IGREXObject
    {
        double Radius { get; set; }
        GREXGeometryPoint StartPoint { get; set; }
        GREXPlateFold Fold1 { get; set; }
    }

    public interface IGREXSlab : IGREXSurface
    {
        IReadOnlyList<IGREXCutOut> CutOut { get; }
        IReadOnlyList<GREXHole> Hole { get; }
    }

    public interface GREXSlab : IGREXSlab
    {
    }

    public interface IGREXWall : IGREXSurface
    {
        double CylinderRadius { get; set; }
        GREXGeometryPoint CADStartPoint { get; set; }
        GREXGeometryPoint CADEndPoint { get; set; }
        GREXGeometryPoint AxeOrigin { get; set; }
        GREXGeometryVector AxeDirection { get; set; }
    }

    [ComImport, Guid("5C1F3A2E-7B64-4D0A-9E1B-2A6F8C3D4E02"), CoClass(typeof(GREXWallClass))]
    public interface GREXWall : IGREXWall
    {
    }

    /// <summary>A continuous footing: a member along the line of the wall it carries, with a rectangular section
    /// ("WebWidth" its width, "WebHeight" its thickness).</summary>
    public interface GREXFootingC : IGREXMember
    {
        GREXGeometryPoint CADStart { get; set; }
        GREXGeometryPoint CADEnd { get; set; }
        IGREXSection SectionStart { get; set; }
        GREXWall Wall { get; set; }
    }

    public interface IGREXFootingI : IGREXMember
    {
        GREXGeometryPoint Origin { get; set; }
        double Angle { get; set; }
        void put_Volume(double width, double length, double height);
        void get_Volume(out double width, out double length, out double height);
    }

    public interface GREXFootingI : IGREXFootingI
    {
    }

    public interface GREXSpecialPart : IGREXMember, IGREXExternalReferenceLink
    {
    }

    /// <summary>A joint: the rule it is made by (InternalName), the objects it links and its named parameters.</summary>
    public interface IGREXJoint : IGREXObject
    {
        string InternalName { get; set; }
        int NbOfLinks { get; }
        void AddLink(IGREXObject link);
        object get_Link(int index);
        void put_StringParameter(string name, string value);
        void put_DoubleParameter(string name, double value);
        void put_IntParameter(string name, int value);
        string get_StringParameter(string name);
        int NbOfParameters { get; }
        string get_ParameterName(int index);
        object get_Parameter(string name);
    }

    public interface IGREXJoint2 : IGREXJoint
    {
        eApprovalStatus ApprovalStatus { get; set; }
    }

    public interface GREXJoint : IGREXJoint2
    {
    }

    public interface IGREXGridLine : IGREXObject
    {
        string Name { get; set; }
        GREXGeometryPoint Start { get; set; }
        GREXGeometryPoint End { get; set; }
    }

    public interface GREXGridLine : IGREXGridLine
    {
    }

    /// <summary>A group of grid lines in two directions.</summary>
    public interface IGREXGrid : IGREXObject
    {
        int NbOfXGridLines { get; }
        int NbOfYGridLines { get; }
        void AddGridLineX(IGREXGridLine line);
        void AddGridLineY(IGREXGridLine line);
        object get_GridLineX(int index);
        object get_GridLineY(int index);
    }

    public interface GREXGrid : IGREXGrid
    {
    }

    /// <summary>A load: its points and one torsor per point (or per load).</summary>
    public interface GREXLoad : IGREXObject
    {
        string Name { get; set; }
        string LoadCase { get; set; }
        eLoadNature LoadNature { get; set; }
        eLoadOrientation LoadOrientation { get; set; }
        int NbOfPoints { get; }
        int NbOfTorsors { get; }
        void AddPoint(GREXGeometryPoint point);
        void AddTorsor(GREXGeometryTorsor torsor);
        GREXGeometryPoint get_Point(int index);
        GREXGeometryTorsor get_Torsor(int index);
    }

    /// <summary>The end forces of one load case on one linked member.</summary>
    public interface GREXEffort
    {
        string LoadCase { get; set; }
        int LoadCaseNumber { get; set; }
        IGREXObject Link { get; set; }
        GREXGeometryTorsor Torsor { get; set; }
    }

    /// <summary>A point where members meet, with the efforts they carry there.</summary>
    public interface GREXNode : IGREXObject
    {
        GREXGeometryPoint Origin { get; set; }
        void AddLink(IGREXObject link);
        void AddNodeRelation(eNodeRelation relation);
        void AddEffort(int loadCaseNumber, GREXEffort effort);
    }

    public interface GREXBoltPattern : IGREXObject
    {
        GREXCoordinateSystem CoordinateSystem { get; set; }
        string Norm { get; set; }
        string BoltSet { get; set; }
        string Material { get; set; }
        double Diameter { get; set; }
        double Length { get; set; }
        ePlaceOfAssembly PlaceOfAssembly { get; set; }
        int NumberOnX { get; set; }
        int NumberOnY { get; set; }
        double DistanceOnX { get; set; }
        double DistanceOnY { get; set; }
        int NbOfConnectedObjects { get; }
        void AddConnectedObject(IGREXMember member);
        IGREXMember get_ConnectedObject(int index);
    }

    public interface GREXAnchorPattern : IGREXObject
    {
        GREXCoordinateSystem CoordinateSystem { get; set; }
        string AnchorType { get; set; }
        string AnchorSet { get; set; }
        string Material { get; set; }
        double Diameter { get; set; }
        double Length { get; set; }
        ePlaceOfAssembly PlaceOfAssembly { get; set; }
        int NumberOnX { get; set; }
        int NumberOnY { get; set; }
        double DistanceOnX { get; set; }
        double DistanceOnY { get; set; }
        eOrientationType Orientation { get; set; }
        void AddLocation(GREXGeometryPoint location);
        void AddOrientationVector(GREXGeometryVector vector);
        int NbOfConnectedObjects { get; }
        void AddConnectedObject(IGREXMember member);
        IGREXMember get_ConnectedObject(int index);
    }

    public interface GREXWeld : IGREXObject
    {
        GREXGeometryPoint Point { get; set; }
        void AddPoint(GREXGeometryPoint point);
        string AdditionalData { get; set; }
        int FaceType { get; set; }
        int WeldType { get; set; }
        string WeldPreparation { get; set; }
        ePlaceOfAssembly PlaceOfAssembly { get; set; }
        double Thickness { get; set; }
        int NbOfConnectedObjects { get; }
        void AddConnectedObject(IGREXMember member);
        IGREXMember get_ConnectedObject(int index);
    }
}
