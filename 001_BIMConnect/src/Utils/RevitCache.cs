using BIMConnect.Objects;
using BIMConnect.Objects.Features;

namespace BIMConnect.Utils
{
    /// <summary>
    /// Empties the lookups kept between calls, so that nothing of a previous document or run carries over.
    /// </summary>
    public static class RevitCache
    {
        public static void ClearAll()
        {
            RevitSymbols.Clear();
            RevitSections.Clear();
            RevitPhases.Clear();
            RevitWallFoundationLink.Clear();
            RevitModelOpenings.Clear();
            ElementFeaturesHelper.ClearCache();
            RevitLevels.Clear();
            RevitMaterials.Clear();
            RevitGrid.Clear();
        }
    }
}
