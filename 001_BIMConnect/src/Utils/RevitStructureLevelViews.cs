/*
 * Picks one structural engineering plan view per level from the document and returns the chosen
 * views sorted by level elevation, lowest first.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RVT = Autodesk.Revit.DB;

namespace BIMConnect.Utils
{
    public static class RevitStructureLevelViews
    {
        public static List<RVT.ViewPlan> GetStructureViewsForLevels(Document revitDoc)
        {
            List<RVT.ViewPlan> levelViews = new List<ViewPlan>();
            foreach (RVT.ViewPlan view in new FilteredElementCollector(revitDoc).OfClass(typeof(RVT.ViewPlan)).Cast<RVT.ViewPlan>())
            {
                if (view.ViewType == ViewType.EngineeringPlan && view.Discipline == ViewDiscipline.Structural)
                {
                    // When a view for this level is already chosen, the new view replaces it only
                    // if the chosen view's name contains the new view's name. For example, a
                    // chosen view named Level 1 - Analytical is replaced by a view named Level 1;
                    // in every other case the view already chosen for the level is kept.
                    var structureView = levelViews.FirstOrDefault(vp => vp.GenLevel.Id == view.GenLevel.Id);
                    if (structureView != null)
                    {
                        if (structureView.Name.Contains(view.Name))
                        {
                            levelViews.Remove(structureView);
                            levelViews.Add(view);
                        }
                    }
                    else
                    {
                        levelViews.Add(view);
                    }
                }
            }
            return levelViews.OrderBy(vp => vp.GenLevel.Elevation).ToList();
        }
    }
}
