using System.Linq;
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.FamilyMapping.Utils;
using Autodesk.Revit.DB;
using BIMConnect.Utils;

namespace BIMConnect.Objects
{
    /// <summary>
    /// The host grids made from the exchange model's grid lines.
    /// </summary>
    public class RevitGrid
    {
        /// <summary>
        /// A grid line with no length in plan can't become a host grid. With a document, neither can one whose
        /// name a grid of the document already has, since the host keeps grid names unique.
        /// </summary>
        public static bool ShouldIgnore(IGREXGridLine gridLine, Document doc)
        {
            if (gridLine == null || gridLine.Start == null || gridLine.End == null)
            {
                return true;
            }
            var direction = gridLine.End.ToXYZ().Subtract(gridLine.Start.ToXYZ());
            if (new XYZ(direction.X, direction.Y, 0).IsZeroLength())
            {
                return true;
            }
            return doc != null && Utilities.GetElementsFromModel<Grid>(doc).Any(g => g.Name == gridLine.Name);
        }
    }
}
