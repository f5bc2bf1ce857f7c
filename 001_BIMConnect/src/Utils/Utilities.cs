/*
 * Decides whether an existing Revit type matches wanted dimensions and a wanted material. Each
 * comparer's constructor stores the target values, turning a material key into a lowercased
 * material name through RevitMaterials.GetByKey. Equals then reads the candidate type's
 * parameters, scales them, finds the type's material name, and compares the numbers with
 * RevitLinkUtils.ISEQUAL and the names by exact string equality. One comparer can be built once
 * and tested against many candidate types, since Equals changes none of its fields.
 */
using Autodesk.FamilyMapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using System;

namespace BIMConnect.Utils
{
    /// <summary>
    /// Matches a WallFoundationType on foundation thickness, total width and material name.
    /// </summary>
    public class WallFoundationTypeComparer
    {
        double m_dThickness;
        double m_dWidth;
        /// <summary>
        /// Lowercased name of the target material; it stays empty when the key resolves to no
        /// material or to one without a Revit material.
        /// </summary>
        string m_strMaterial;

        public WallFoundationTypeComparer(double thickness, double width, string materialId)
        {
            m_dThickness = thickness;
            m_dWidth = width;

            m_strMaterial = string.Empty;
            // The key is looked up once here, so each Equals call only compares strings.
            var materialStructure = RevitMaterials.GetByKey(materialId);
            if (materialStructure != null && materialStructure.RevitMaterial != null)
                m_strMaterial = materialStructure.RevitMaterial.Name.ToLowerInvariant();
        }

        public bool Equals(WallFoundationType wallType)
        {
            if (wallType == null)
                return false;

            double width = 0.0;
            string strMaterial = string.Empty;

            // The two factors multiply to about 1.0000000015, so a parameter read as 2.0 compares
            // as about 2.0.
            const double _foot_to_mm = 0.0032808399 * 304.8;
            // get_Parameter returns null when a type lacks the parameter, so AsDouble would throw
            // here. The parameters are those WallFoundationTypeCreator writes: the foundation
            // thickness, and the two side widths A and A_2.
            double thickness = wallType.get_Parameter(BuiltInParameter.STRUCTURAL_FOUNDATION_THICKNESS).AsDouble() * _foot_to_mm;
            double widthA = wallType.get_Parameter(BuiltInParameter.WALL_FOUNDATION_A).AsDouble() * _foot_to_mm;
            double widthA2 = wallType.get_Parameter(BuiltInParameter.WALL_FOUNDATION_A_2).AsDouble() * _foot_to_mm;
            // The compared width is the sum of the two sides, for example 300 + 300 = 600.
            width = widthA + widthA2;

            // The material comes from the structural material parameter first; only when that is
            // missing or invalid is RevitMaterials.GetMaterial asked with a reference to the type
            // itself.
            var materialId = wallType.ParameterValue<ElementId>(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM);
            Material revitMaterial = null;
            if (materialId != null && materialId != ElementId.InvalidElementId)
                revitMaterial = wallType.Document.GetElement(materialId) as Autodesk.Revit.DB.Material;
            else
                revitMaterial = RevitMaterials.GetMaterial(wallType.Document, new Autodesk.Revit.DB.Reference(wallType));

            // With no material found, the type's own name stands in, so a type named like the
            // target material can still match.
            if (revitMaterial != null)
                strMaterial = revitMaterial.Name.ToLowerInvariant();
            else
                strMaterial = wallType.Name.ToLowerInvariant();

            // Both names are lowercased, so case differences never block a match, but any other
            // difference in spelling does.
            if (RevitLinkUtils.ISEQUAL(thickness, m_dThickness) && RevitLinkUtils.ISEQUAL(width, m_dWidth) && strMaterial.Equals(m_strMaterial))
                return true;

            return false;
        }
    }

    /// <summary>
    /// Matches a WallType on its overall width, taken as the thickness, and its material name.
    /// </summary>
    public class WallTypeComparer
    {
        double m_dThickness;
        string m_strMaterial;

        public WallTypeComparer(double thickness, string materialId)
        {
            m_dThickness = thickness;

            m_strMaterial = string.Empty;
            var materialStructure = RevitMaterials.GetByKey(materialId);
            if (materialStructure != null && materialStructure.RevitMaterial != null)
                m_strMaterial = materialStructure.RevitMaterial.Name.ToLowerInvariant();
        }

        public bool Equals(WallType wallType)
        {
            if (wallType == null)
                return false;

            string strMaterial = string.Empty;
            const double _foot_to_mm = 0.0032808399 * 304.8;
            // The wall's width parameter is compared against the stored thickness.
            double width = wallType.get_Parameter(BuiltInParameter.WALL_ATTR_WIDTH_PARAM).AsDouble() * _foot_to_mm;

            // Unlike the foundation comparer, no material parameter is read; the material comes
            // only from GetMaterial.
            Material revitMaterial = RevitMaterials.GetMaterial(wallType.Document, new Autodesk.Revit.DB.Reference(wallType));

            if (revitMaterial != null)
                strMaterial = revitMaterial.Name.ToLowerInvariant();
            else
                strMaterial = wallType.Name.ToLowerInvariant();

            if (RevitLinkUtils.ISEQUAL(width, m_dThickness) && strMaterial.Equals(m_strMaterial))
                return true;

            return false;
        }
    }

    /// <summary>
    /// Matches a FloorType on its thickness parameter and its material name.
    /// </summary>
    public class FloorTypeComparer
    {
        double m_dThickness;
        string m_strMaterial;

        public FloorTypeComparer(double thickness, string materialId)
        {
            m_dThickness = thickness;

            m_strMaterial = string.Empty;
            var materialStructure = RevitMaterials.GetByKey(materialId);
            if (materialStructure != null && materialStructure.RevitMaterial != null)
                m_strMaterial = materialStructure.RevitMaterial.Name.ToLowerInvariant();
        }

        public bool Equals(FloorType floorType)
        {
            if (floorType == null)
                return false;

            string strMaterial = string.Empty;
            const double _foot_to_mm = 0.0032808399 * 304.8;
            double thickness = floorType.get_Parameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM).AsDouble() * _foot_to_mm;

            // The material comes only from GetMaterial, falling back to the type name below.
            Material revitMaterial = RevitMaterials.GetMaterial(floorType.Document, new Autodesk.Revit.DB.Reference(floorType));

            if (revitMaterial != null)
                strMaterial = revitMaterial.Name.ToLowerInvariant();
            else
                strMaterial = floorType.Name.ToLowerInvariant();

            if (RevitLinkUtils.ISEQUAL(thickness, m_dThickness) && strMaterial.Equals(m_strMaterial))
                return true;

            return false;
        }
    }

    /// <summary>
    /// Matches a footing FamilySymbol on three dimensions only; material plays no part.
    /// </summary>
    public class IsolatedFootingComparer
    {
        double m_dLength;
        double m_dWidth;
        double m_dHeight;

        public IsolatedFootingComparer(double length, double width, double height)
        {
            m_dLength = length;
            m_dWidth = width;
            m_dHeight = height;
        }

        public bool Equals(FamilySymbol footingType)
        {
            if (footingType == null)
                return false;

            double lenght = 0.0;
            double width = 0.0;
            double height = 0.0;

            const double _foot_to_mm = 0.0032808399 * 304.8;
            lenght = footingType.get_Parameter(BuiltInParameter.STRUCTURAL_FOUNDATION_WIDTH).AsDouble() * _foot_to_mm;
            width = footingType.get_Parameter(BuiltInParameter.STRUCTURAL_FOUNDATION_LENGTH).AsDouble() * _foot_to_mm;
            // Thickness is read by its parameter name rather than by a built-in parameter, so it
            // depends on the family defining a parameter called "Thickness".
            height = footingType.ParameterByName("Thickness").AsDouble() * _foot_to_mm;

            // All three dimensions must agree within ISEQUAL; for example, a footing differing
            // only in height does not match.
            if (RevitLinkUtils.ISEQUAL(m_dLength, lenght) && RevitLinkUtils.ISEQUAL(m_dWidth, width) && RevitLinkUtils.ISEQUAL(m_dHeight, height))
                return true;

            return false;
        }
    }
}
