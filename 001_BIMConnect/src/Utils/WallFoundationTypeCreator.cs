/*
 * Creates a wall foundation type by duplicating a given type and setting its thickness, its width
 * split evenly across both sides, and its material. It returns null on invalid input or when any
 * setter throws, deleting the duplicate in that case.
 */
namespace BIMConnect.Utils
{
  using System;
  using Autodesk.FamilyMapping.Utils;
  using Autodesk.Revit.DB;

  public static class WallFoundationTypeCreator
  {
    public static WallFoundationType Create(Document doc, WallFoundationType defaultType, string name, double thickness, double width, ElementId materialId)
    {
      // Only thickness is checked against zero, so a width of 0 passes and both half-widths are
      // set to 0.
      if (doc == null || defaultType == null || string.IsNullOrEmpty(name) || RevitLinkUtils.ISEQUAL(thickness, 0, 1e-09) || materialId == null || materialId == ElementId.InvalidElementId)
        return null;

      WallFoundationType wffType = null;
      try
      {
        // Parameters are set on the duplicate, never on defaultType. If a setter throws, the
        // duplicate is deleted and null is returned.
        wffType = (WallFoundationType)defaultType.Duplicate(name);
        Parameter para = wffType.get_Parameter(BuiltInParameter.STRUCTURAL_FOUNDATION_THICKNESS);
        ParameterUtils.SetParameterValue(ref para, thickness);

        para = wffType.get_Parameter(BuiltInParameter.WALL_FOUNDATION_A);
        // The width is split in half for each side. For example, a width of 2.0 sets both A and
        // A_2 to 1.0.
        ParameterUtils.SetParameterValue(ref para, width * 0.5);

        para = wffType.get_Parameter(BuiltInParameter.WALL_FOUNDATION_A_2);
        ParameterUtils.SetParameterValue(ref para, width * 0.5);

        para = wffType.get_Parameter(BuiltInParameter.WALL_FOUNDATION_MATERIAL_ID);
        ParameterUtils.SetParameterValue(ref para, materialId);
      }
      catch (Exception e)
      {
        // The exception is discarded, so callers see only null.
        if (wffType != null)
          doc.Delete(wffType.Id);
        return null;
      }

      return wffType;
    }
  }
}
