/*
 * Creates an isolated footing type by duplicating a given symbol and setting its width, length and
 * thickness. It rejects a missing document, symbol or name and any dimension equal to 0 within
 * 1e-09. If a setter throws, the duplicate is deleted and null is returned.
 */
namespace BIMConnect.Utils
{
  using System;
  using Autodesk.FamilyMapping.Utils;
  using Autodesk.Revit.DB;

  public static class IsolatedFootingCreator
  {
    public static FamilySymbol Create(Document doc, FamilySymbol defaultSymbol, string name, double width, double length, double height)
    {
      if (doc == null || defaultSymbol == null || string.IsNullOrEmpty(name) || RevitLinkUtils.ISEQUAL(width, 0, 1e-09) || RevitLinkUtils.ISEQUAL(length, 0, 1e-09) || RevitLinkUtils.ISEQUAL(height, 0, 1e-09))
        return null;

      FamilySymbol ifSymbol = null;
      try
      {
        // Parameters are set only on the duplicate and never on defaultSymbol.
        ifSymbol = (FamilySymbol)defaultSymbol.Duplicate(name);
        Parameter para = null;

        para = ifSymbol.get_Parameter(BuiltInParameter.STRUCTURAL_ISOLATED_FOUNDATION_WIDTH);
        ParameterUtils.SetParameterValue(ref para, width);

        para = ifSymbol.get_Parameter(BuiltInParameter.STRUCTURAL_ISOLATED_FOUNDATION_LENGTH);
        ParameterUtils.SetParameterValue(ref para, length);

        // Thickness is found by its parameter name, while width and length use built-in
        // parameters.
        para = ifSymbol.ParameterByName("Thickness");
        ParameterUtils.SetParameterValue(ref para, height);
      }
      catch (Exception e)
      {
        // The exception is discarded after cleanup.
        if (ifSymbol != null)
          doc.Delete(ifSymbol.Id);
        return null;
      }
      return ifSymbol;
    }
  }
}
