/*
 * Wraps one results builder and forwards each call to it, so results access must be built from a
 * document before the hub or analytical-model queries return any entries.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace RalneVik
{
  public class StructuralAnalysisResults
  {
    /// <summary>
    /// Object that builds results.
    /// </summary>
    private RvtResultsBuilder.StructuralAnalysisResultsBuilder _resultBuilder;

    public StructuralAnalysisResults()
    {
      // Each instance owns its own builder, so state set by BuildResultsAccess is seen only by
      // queries on the same instance.
      _resultBuilder = new RvtResultsBuilder.StructuralAnalysisResultsBuilder();
    }

    public bool BuildResultsAccess(Document doc)
    {
      return _resultBuilder.BuildResultsAccess(doc);
    }

    public void GetResultsAccessFromHub(Document doc, Hub hub, out Dictionary<ElementId, List<object[]>> connObjResults)
    {
      _resultBuilder.GetResultsAccessFromHub(doc, hub, out connObjResults);
    }

    public void GetResultsAccessFromAnalyticalModel(Document doc, AnalyticalModel model, out Dictionary<ElementId, List<object[]>> results)
    {
      _resultBuilder.GetResultsAccessFromAnalyticalModel(doc, model, out results);
    }
  }
}
