// Small working replacement for the exchange model COM library (ADVANCEEXCHANGEMODELLib16): the interfaces and
// classes the add-in calls, as data holders with real ids.
// Lengths are held in metres and angles in radians, as the add-in's readers and writers expect.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace ADVANCEEXCHANGEMODELLib16
{
    public enum eApplicationPrefix
    {
        eApplicationPrefix_Unknown = 0,
        eApplicationPrefix_GTC = 4
    }

    public enum eMaterialType
    {
        eMaterial_Steel,
        kMaterialTypeConcrete
    }

    /// <summary>The reference point of a cross section: a corner, an edge middle, the system point or the centroid.</summary>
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

    public interface GREXDirection
    {
        double x { get; set; }
        double y { get; set; }
        double z { get; set; }
    }

    /// <summary>A vector; any vector is also a direction.</summary>
    [ComImport, Guid("5C1F3A2E-7B64-4D0A-9E1B-2A6F8C3D4E03"), CoClass(typeof(GREXGeometryVectorClass))]
    public interface GREXGeometryVector : GREXDirection
    {
    }

    public class GREXGeometryVectorClass : GREXGeometryVector
    {
        public double x { get; set; }
        public double y { get; set; }
        public double z { get; set; }
    }

    /// <summary>Forces and moments (or, for releases and supports, their stiffness values).</summary>
    [ComImport, Guid("5C1F3A2E-7B64-4D0A-9E1B-2A6F8C3D4E01"), CoClass(typeof(GREXGeometryTorsorClass))]
    public interface GREXGeometryTorsor
    {
        double Fx { get; set; }
        double Fy { get; set; }
        double Fz { get; set; }
        double Mx { get; set; }
        double My { get; set; }
        double Mz { get; set; }
    }

    public class GREXGeometryTorsorClass : GREXGeometryTorsor
    {
        public double Fx { get; set; }
        public double Fy { get; set; }
        public double Fz { get; set; }
        public double Mx { get; set; }
        public double My { get; set; }
        public double Mz { get; set; }
    }

    public interface IGREXCoordinateSystem
    {
        GREXGeometryPoint Origin { get; set; }
        GREXGeometryVector Xaxis { get; set; }
        GREXGeometryVector Yaxis { get; set; }
    }

    public interface GREXCoordinateSystem : IGREXCoordinateSystem
    {
    }

    public class GREXCoordinateSystemClass : GREXCoordinateSystem
    {
        public GREXGeometryPoint Origin { get; set; } = new GREXGeometryPointClass();
        public GREXGeometryVector Xaxis { get; set; } = new GREXGeometryVectorClass { x = 1.0 };
        public GREXGeometryVector Yaxis { get; set; } = new GREXGeometryVectorClass { y = 1.0 };
    }

    public interface IGREXObject
    {
        int ID { get; set; }
    }

    public interface IGREXMaterial : IGREXObject
    {
        string Name { get; set; }
        eMaterialType MaterialType { get; set; }
    }

    public interface GREXMaterial : IGREXMaterial
    {
    }

    public class GREXMaterialClass : GREXMaterial
    {
        public int ID { get; set; }
        public string Name { get; set; } = string.Empty;
        public eMaterialType MaterialType { get; set; }
    }

    public interface IGREXLevel : IGREXObject
    {
        string Name { get; set; }
        double Elevation { get; set; }
    }

    public interface GREXLevel : IGREXLevel
    {
    }

    public class GREXLevelClass : GREXLevel
    {
        public int ID { get; set; }
        public string Name { get; set; } = string.Empty;
        public double Elevation { get; set; }
    }

    public interface IGREXModel
    {
        int Seed { get; set; }
        object[] Objects { get; }
        int GenerateNextID();
        void AddObject(IGREXObject grexObject);
    }

    public interface GREXModel : IGREXModel
    {
        string ProjectName { get; set; }
        string Number { get; set; }
        string BuildingLocation { get; set; }
        string ConstructionDate { get; set; }
        string ProjectStatus { get; set; }
        void SetPrefix(eApplicationPrefix prefix);
        object GetObjectFromId(int id);
        void AddExternalReference(string path, string description, out string tokenKey);
    }

    /// <summary>
    /// An id is the seed times 16 plus the application prefix, so the seed of a model can be worked out from
    /// the largest id in it. An object added without an id gets the next one.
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

        public object[] Objects => _objects.Cast<object>().ToArray();

        public void SetPrefix(eApplicationPrefix prefix) => _prefix = prefix;

        public int GenerateNextID()
        {
            Seed++;
            return Seed * 16 + (int)_prefix;
        }

        public void AddObject(IGREXObject grexObject)
        {
            if (grexObject == null || _objects.Contains(grexObject))
                return;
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
