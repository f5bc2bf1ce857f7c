/*
 * Creates a floor type by duplicating a given type under a new name and giving it a single
 * structural layer of the given thickness and material. It returns null on invalid input or when
 * any step throws.
 */
namespace BIMConnect.Utils
{
  using System;
  using Autodesk.Revit.DB;

  public static class FloorTypeCreator
  {
    public static FloorType Create(Document doc, FloorType defaultType, string name, double thickness, ElementId materialId)
    {
      // A thickness equal to 0 within 1e-09 is rejected, as are an empty name and a missing or
      // invalid material id.
      if (doc == null || defaultType == null || string.IsNullOrEmpty(name) || RevitLinkUtils.ISEQUAL(thickness, 0, 1e-09) || materialId == null || materialId == ElementId.InvalidElementId)
        return null;

      FloorType floorType = null;
      try
      {
        // The copy of defaultType already exists here. If a later step throws, it is deleted and
        // null is returned.
        floorType = (FloorType)defaultType.Duplicate(name);
        // The single layer has the structure function, and its end cap is set before the structure
        // is applied to the type.
        CompoundStructure structure = CompoundStructure.CreateSingleLayerCompoundStructure(MaterialFunctionAssignment.Structure, thickness, materialId);
        structure.EndCap = EndCapCondition.EndCapCylinder;
        floorType.SetCompoundStructure(structure);
      }
      catch (Exception e)
      {
        // The exception itself is discarded, so callers see only null.
        if (floorType != null)
          doc.Delete(floorType.Id);
        return null;
      }

      return floorType;
    }
  }
}
