// Small working replacement for the exchange model COM library (ADVANCEEXCHANGEMODELLib16): the interfaces and
// classes the add-in calls, as data holders with real ids.
using System.Collections.Generic;
using System.Linq;

namespace ADVANCEEXCHANGEMODELLib16
{
    public enum eApplicationPrefix
    {
        eApplicationPrefix_Unknown = 0,
        eApplicationPrefix_GTC = 4
    }

    public enum eReferenceAxis
    {
        eUpperLeft = 0,
        eUpperSys = 1,
        eUpperRight = 2,
        eMidLeft = 3,
        eMidSys = 4,
        eMidRight = 5,
        eLowerLeft = 6,
        eLowerSys = 7,
        eLowerRight = 8,
        eContourCenter = 9
    }

    public enum eSectionFamily
    {
        Geneirc = 0,
        eRolled = 1,
        eWelded = 2
    }

    public enum eMaterialType
    {
        eMaterialUnknown = 0,
        eMaterialSteel = 1,
        eMaterialConcrete = 2,
        eMaterialWood = 3
    }

    public interface GREXGeometryPoint
    {
        double x { get; set; }
        double y { get; set; }
        double z { get; set; }
    }

    public class GREXGeometryPointClass : GREXGeometryPoint
    {
        public double x { get; set; }
        public double y { get; set; }
        public double z { get; set; }
    }

    public interface GREXGeometryVector
    {
        double x { get; set; }
        double y { get; set; }
        double z { get; set; }
    }

    public class GREXGeometryVectorClass : GREXGeometryVector
    {
        public double x { get; set; }
        public double y { get; set; }
        public double z { get; set; }
    }

    public interface IGREXObject
    {
        int ID { get; set; }
    }

    public interface IGREXExternalReferenceLink
    {
        void LinkExternalReference(string tokenKey);
    }

    public interface GREXMaterial
    {
        eMaterialType MaterialType { get; set; }
    }

    public interface IGREXSection : IGREXObject
    {
        string Name { get; set; }
        string Standard { get; set; }
        string Class { get; set; }
        eSectionFamily Family { get; set; }
    }

    public interface IGREXSectionType : IGREXSection
    {
    }

    public interface IGREXLine : IGREXObject
    {
        GREXGeometryPoint CADStart { get; set; }
        GREXGeometryPoint CADEnd { get; set; }
        GREXGeometryVector CADBulge { get; set; }
        GREXGeometryVector AnalyticBulge { get; set; }
        GREXGeometryVector Normal { get; set; }
        IGREXSection SectionStart { get; set; }
        GREXMaterial Material { get; set; }
    }

    public interface IGREXBeam : IGREXLine
    {
    }

    public interface IGREXColumn : IGREXLine
    {
    }

    public interface IGREXPolyBeam : IGREXLine
    {
    }

    public interface IGREXSurface : IGREXObject
    {
        int NbOfPoints { get; }
        GREXGeometryPoint get_Point(int index);
    }

    public interface IGREXJoint : IGREXObject
    {
        string InternalName { get; set; }
        int NbOfLinks { get; }
        object get_Link(int index);
        string get_StringParameter(string name);
    }

    public interface IGREXGridLine : IGREXObject
    {
        string Name { get; set; }
        GREXGeometryPoint Start { get; set; }
        GREXGeometryPoint End { get; set; }
    }

    public interface IGREXModel
    {
        int Seed { get; set; }
        int GenerateNextID();
    }

    public interface GREXModel : IGREXModel
    {
        string ProjectName { get; set; }
        string Number { get; set; }
        string BuildingLocation { get; set; }
        string ConstructionDate { get; set; }
        string ProjectStatus { get; set; }
        void SetPrefix(eApplicationPrefix prefix);
        void AddObject(IGREXObject grexObject);
        object GetObjectFromId(int id);
        void AddExternalReference(string path, string description, out string tokenKey);
    }

    /// <summary>
    /// An id is the seed times 16 plus the application prefix, so the seed of a model can be worked out from
    /// the largest id in it.
    /// </summary>
    public class GREXModelClass : GREXModel
    {
        private readonly List<IGREXObject> _objects = new List<IGREXObject>();
        private readonly Dictionary<string, string> _externalReferences = new Dictionary<string, string>();
        private eApplicationPrefix _prefix = eApplicationPrefix.eApplicationPrefix_GTC;

        public string ProjectName { get; set; } = string.Empty;
        public string Number { get; set; } = string.Empty;
        public string BuildingLocation { get; set; } = string.Empty;
        public string ConstructionDate { get; set; } = string.Empty;
        public string ProjectStatus { get; set; } = string.Empty;
        public int Seed { get; set; }

        public void SetPrefix(eApplicationPrefix prefix) => _prefix = prefix;

        public int GenerateNextID()
        {
            Seed++;
            return Seed * 16 + (int)_prefix;
        }

        public void AddObject(IGREXObject grexObject)
        {
            if (grexObject.ID == 0)
                grexObject.ID = GenerateNextID();
            _objects.Add(grexObject);
        }

        public object GetObjectFromId(int id) => _objects.FirstOrDefault(o => o.ID == id);

        public void AddExternalReference(string path, string description, out string tokenKey)
        {
            tokenKey = "REF" + (_externalReferences.Count + 1);
            _externalReferences[tokenKey] = path;
        }
    }
}
