/*
 * Reads structural analysis results stored in a Revit document and turns them into per-element
 * rows of end forces and moments. BuildResultsAccess must run first, because it caches the results
 * package and every load combination id that the queries read. A hub query follows the hub's
 * connectors to the analytical models they reference and merges each model's rows. The model query
 * fetches line graphs for a steel family instance, makes one row per combination, and flips signs
 * by the orientation from GetAngle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ResultsBuilder;
using Autodesk.Revit.DB.Structure;
using System.Collections;

namespace RvtResultsBuilder
{
  public class StructuralAnalysisResultsBuilder
  {
    private List<ElementId> m_Loads;
    private ResultsPackage m_ResultPackage;

    public StructuralAnalysisResultsBuilder()
    {
      this.m_Loads = null;
      this.m_ResultPackage = null;
    }
    /// <summary>
    /// Returns false on a null document or on any exception, including when no package has the
    /// wanted analysis name, since First throws in that case.
    /// </summary>
    public bool BuildResultsAccess(Document doc)
    {
      try
      {
        if (doc == null)
        {
          return false;
        }
        var resultAccess = ResultsAccess.CreateResultsAccess(doc);
        this.m_ResultPackage = resultAccess.ResultsPackages.First(s => s.AnalysisName == "Analysis results");
        if (this.m_ResultPackage == null)
        {
          return false;
        }
        FilteredElementCollector collector = new FilteredElementCollector(doc);
        // All load combinations in the document are kept, and each later query asks for results
        // under every one of them.
        this.m_Loads = collector.OfClass(typeof(LoadCombination))
          .ToElementIds().ToList();
      }
      catch (Exception)
      {
        return false;
      }
      return true;
    }

    public void GetResultsAccessFromHub(Document doc, Hub hub, out Dictionary<ElementId, List<object[]>> connObjResults)
    {
      connObjResults = new Dictionary<ElementId, List<object[]>>();
      if (doc == null || hub == null || this.m_Loads == null || this.m_Loads.Count == 0)
      {
        return;
      }
      try
      {
        foreach (Connector connector in hub.GetHubConnectorManager().Connectors)
        {
          foreach (Connector refe in connector.AllRefs)
          {
            Element element = doc.GetElement(refe.Owner.Id);
            if (element is AnalyticalModel)
            {
              Dictionary<ElementId, List<object[]>> temp_dict;
              GetResultsAccessFromAnalyticalModel(doc, element as AnalyticalModel, out temp_dict);
              foreach(var kvpair in temp_dict)
              {
                // If the same element is reached through two connectors, Add throws on the
                // repeated key and the catch below ends the walk, keeping the entries added so
                // far.
                connObjResults.Add(kvpair.Key, kvpair.Value);
              }
            }
          }
        }
      }
      catch(Exception)
      {
        // ignore 
      }
    }

    public void GetResultsAccessFromAnalyticalModel(Document doc, AnalyticalModel model, out Dictionary<ElementId, List<object[]>> results)
    {
      results = new Dictionary<ElementId, List<object[]>>();
      // The output is a new dictionary, left empty when inputs are missing, when results access
      // was not built, or when the element is not a steel family instance.
      if (doc == null || model == null || this.m_ResultPackage == null)
      {
        return;
      }
      var eleId =  model.GetElementId();
      var element = doc.GetElement(eleId);
      if (element is FamilyInstance && (element as FamilyInstance).StructuralMaterialType == StructuralMaterialType.Steel)
      {
        // One element, every cached combination and the six linear result types are requested in
        // metric units, then grouped so each combination gives one row.
        var lineGraphs = m_ResultPackage.GetLineGraphs(new List<ElementId>() { eleId }, m_Loads, LinearResultTypes, new LineGraphParameters(UnitsSystem.Metric));
        var loads = lineGraphs.GroupBy(x => x.LoadId);
        List<object[]> data = new List<object[]>();
        foreach (var load in loads)
        {
          List<object> dataList = new List<object>();
          var loadInfo = doc.GetElement(load.Key);
          dataList.Add(loadInfo.Name);
          // Each row has 14 entries. Entry 0 is the combination name, entries 1 to 12 hold start
          // and end values at the indices given by ResultRowIndices, and entry 13 is the combination id.
          // Result types that are not returned stay 0.0.
          dataList.AddRange(ArrayList.Repeat(0.0, 2 * ResultRowIndices.Count).OfType<object>().ToList());
          dataList.Add(load.Key.IntegerValue);
          foreach (var graph in load)
          {
            if (ResultRowIndices.ContainsKey(graph.ResultType))
            {
              int[] values = ResultRowIndices[graph.ResultType];
              // Only the first and last points of each graph are used; for an Mx graph they fill
              // entries 1 and 2.
              dataList[values[0]] = graph.Points.First().V;
              dataList[values[1]] = graph.Points.Last().V;
            }
          }
          var angle = model.GetAngle(doc);
          ChangeSigns(model is AnalyticalModelColumn, angle, ref dataList);
          data.Add(dataList.ToArray());
        }
        results.Add(eleId, data);
      }
    }

    /// <summary>
    /// Negates values in place on a 14-entry row and leaves rows of any other length untouched.
    /// Columns flip My and Fz at both ends; other members flip Mx and Fy at both ends and Mz at the
    /// end, and when the angle is π/2 or more they also flip My and Fz.
    /// </summary>
    private void ChangeSigns(bool isColumn, double angle, ref List<object> dataList)
    {
      if (dataList != null && dataList.Count == 14)
      {
        if (isColumn)//column
        {
          dataList[3] = -1 * (double)dataList[3];
          dataList[4] = -1 * (double)dataList[4];
          dataList[11] = -1 * (double)dataList[11];
          dataList[12] = -1 * (double)dataList[12];
          return;
        }
        else
        {
          if (angle < Math.PI / 2)
          {
            dataList[1] = -1 * (double)dataList[1];
            dataList[2] = -1 * (double)dataList[2];
            dataList[6] = -1 * (double)dataList[6];
            dataList[9] = -1 * (double)dataList[9];
            dataList[10] = -1 * (double)dataList[10];
            return;
          }
          else//Others
          {
            dataList[1] = -1 * (double)dataList[1];
            dataList[2] = -1 * (double)dataList[2];
            dataList[3] = -1 * (double)dataList[3];
            dataList[4] = -1 * (double)dataList[4];
            dataList[6] = -1 * (double)dataList[6];
            dataList[9] = -1 * (double)dataList[9];
            dataList[10] = -1 * (double)dataList[10];
            dataList[11] = -1 * (double)dataList[11];
            dataList[12] = -1 * (double)dataList[12];
            return;
          }
        }
      }
    }

    /// <summary>
    /// The result types for line elements.
    /// </summary>
    static IList<LinearResultType> LinearResultTypes = new List<LinearResultType>()
        {
            LinearResultType.Mx,
            LinearResultType.My,
            LinearResultType.Mz,
            LinearResultType.Fx,
            LinearResultType.Fy,
            LinearResultType.Fz
        };

    /// <summary>
    /// Maps each result type to the row entries for its start and end values; ChangeSigns relies on
    /// these positions.
    /// </summary>
    static Dictionary<LinearResultType, int[]> ResultRowIndices = new Dictionary<LinearResultType, int[]>()
    {
      {LinearResultType.Mx, new int[]{1,2}},
      {LinearResultType.My, new int[]{3,4}},
      {LinearResultType.Mz, new int[]{5,6}},
      {LinearResultType.Fx, new int[]{7,8}},
      {LinearResultType.Fy, new int[]{9,10}},
      {LinearResultType.Fz, new int[]{11,12}}
    };
  }

  static class ExtensionMethods
  {
    /// <summary>
    /// Measures the angle in radians, from 0 to π, between the vertical and the cross product of
    /// the curve direction with the facing direction. A beam along X facing +Y gives +Z and angle
    /// 0; facing -Y gives -Z and angle π.
    /// </summary>
    public static double GetAngle(this AnalyticalModel model, Document doc)
    {
      if (model == null)
      {
        return 0;
      }
      var elementId = model.GetElementId();
      var element = doc.GetElement(elementId);
      if (element is FamilyInstance)
      {
        var fInstance = element as FamilyInstance;
        var v0 = new XYZ(0, 0, 1);
        // A flipped instance uses the negated facing vector, which reverses the cross product and
        // turns the angle into π minus its value.
        var facePerpendicular = fInstance.FacingFlipped ? fInstance.FacingOrientation.Negate() : fInstance.FacingOrientation;
        if (model.GetCurve() != null)
        {
          var point1 = model.GetCurve().GetEndPoint(0);
          var temp_v = model.GetCurve().GetEndPoint(1).Subtract(point1).CrossProduct(facePerpendicular);
          if (!temp_v.IsZeroLength())
          {
            return temp_v.AngleTo(v0);
          }
        }
      }
      return 0;
    }
  }
}
