namespace BIMConnect.Utils
{
  using System;
  using Autodesk.Revit.DB;

  public static class WallTypeCreator
  {
    public static WallType Create(Document doc, WallType defaultType, string name, double thickness, ElementId materialId)
    {
      // Returns null when the document, template type, name or material is missing, or when
      // thickness is zero within 1e-9. A negative thickness is not rejected here.
      if (doc == null || defaultType == null || string.IsNullOrEmpty(name) || RevitLinkUtils.ISEQUAL(thickness, 0, 1e-09) || materialId == null || materialId == ElementId.InvalidElementId)
        return null;

      WallType wallType = null;
      try
      {
        // The new type is a copy of defaultType. If a later step throws, the copy is deleted and
        // null is returned.
        wallType = (WallType)defaultType.Duplicate(name);
        CompoundStructure structure = CompoundStructure.CreateSingleLayerCompoundStructure(MaterialFunctionAssignment.Structure, thickness, materialId);
        structure.EndCap = EndCapCondition.EndCapCylinder;
        wallType.SetCompoundStructure(structure);
      }
      catch (Exception e)
      {
        if (wallType != null)
          doc.Delete(wallType.Id);
        return null;
      }

      return wallType;
    }
  }
}
