using System;
using System.Collections.Generic;
using System.Linq;
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.FamilyMapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BIMConnect.Utils
{
    /// <summary>
    /// An exchange level and the document level it stands for.
    /// </summary>
    public class LevelStructure
    {
        public GREXLevel GTCLevel { get; set; }

        public Element RevitLevel { get; set; }
    }

    /// <summary>
    /// The levels of the exchange model, keyed by name, and the document levels made or found for them.
    /// </summary>
    public static class RevitLevels
    {
        private const double Tolerance = 1e-4;

        private static readonly Dictionary<string, LevelStructure> _levels = new Dictionary<string, LevelStructure>();

        public static Dictionary<string, LevelStructure> LevelsTable => _levels;

        public static void Clear()
        {
            _levels.Clear();
        }

        /// <summary>
        /// Collects the levels of the objects: level objects and the levels members name.
        /// </summary>
        public static void SetFromGTC(IEnumerable<IGREXObject> objects)
        {
            foreach (IGREXObject obj in objects)
            {
                GREXLevel level = obj as GREXLevel ?? (obj is IGREXMember member ? RevitLinkUtils.TryCatch(() => member.Level) : null);
                if (level != null && !string.IsNullOrEmpty(level.Name) && !_levels.ContainsKey(level.Name))
                    _levels.Add(level.Name, new LevelStructure { GTCLevel = level });
            }
        }

        /// <summary>
        /// Gives each collected level a document level: the one of the same name, else a new one at its elevation.
        /// </summary>
        public static void SaveToRevit(UIApplication app)
        {
            Document doc = RevitLinkUtils.getActiveDocument(app);
            List<LevelStructure> missing = _levels.Values.Where(l => l.RevitLevel == null).ToList();
            if (doc == null || missing.Count == 0)
                return;
            TransactionManager.StartAndCommit(doc, BIMConnectResManager.GetString("R113"), () =>
            {
                List<Level> existing = Utilities.GetElementsFromModel<Level>(doc).ToList();
                foreach (LevelStructure structure in missing)
                {
                    Level level = existing.FirstOrDefault(l => l.Name == structure.GTCLevel.Name);
                    if (level == null)
                    {
                        level = Level.Create(doc, structure.GTCLevel.Elevation.MeterToFeet());
                        level.Name = structure.GTCLevel.Name;
                    }
                    structure.RevitLevel = level;
                }
                return true;
            });
        }

        /// <summary>
        /// The collected level of that name, once it has a document level; else null.
        /// </summary>
        public static LevelStructure GetLevelByName(string name)
        {
            if (string.IsNullOrEmpty(name) || !_levels.TryGetValue(name, out LevelStructure structure) || structure.RevitLevel == null)
                return null;
            return structure;
        }

        /// <summary>
        /// The document level for an elevation in feet: the highest one inside [elevation, top] when a range is
        /// given, else the highest one at or below the elevation. With no level at or below, a level is created at
        /// the elevation.
        /// </summary>
        public static Level GetRevitLevel(UIApplication app, double elevation, double top = double.MinValue)
        {
            Document doc = RevitLinkUtils.getActiveDocument(app);
            if (doc == null)
                return null;
            List<Level> levels = Utilities.GetElementsFromModel<Level>(doc).OrderBy(l => l.ProjectElevation).ToList();
            Level level = levels.LastOrDefault(l => top >= elevation && l.ProjectElevation >= elevation - Tolerance && l.ProjectElevation <= top + Tolerance)
                ?? levels.LastOrDefault(l => l.ProjectElevation <= elevation + Tolerance);
            return level ?? Level.Create(doc, elevation);
        }

        /// <summary>
        /// Registers a document level under its name, with its exchange form, and gives the name.
        /// </summary>
        public static string ExportLevel(Level level)
        {
            if (level == null)
                return null;
            if (!_levels.ContainsKey(level.Name))
            {
                GREXLevel grexLevel = new GREXLevelClass();
                grexLevel.Name = level.Name;
                grexLevel.Elevation = level.ProjectElevation.FeetToMeter();
                _levels.Add(level.Name, new LevelStructure { GTCLevel = grexLevel, RevitLevel = level });
            }
            return level.Name;
        }

        /// <summary>
        /// The levels an element stands on: its own level and its base constraint.
        /// </summary>
        public static IEnumerable<Level> GetLevels(Element element)
        {
            if (element == null)
                return Enumerable.Empty<Level>();
            Document doc = element.Document;
            ElementId baseId = element.get_Parameter(BuiltInParameter.WALL_BASE_CONSTRAINT)?.AsElementId() ?? ElementId.InvalidElementId;
            return new[] { doc.GetElement(element.LevelId) as Level, doc.GetElement(baseId) as Level }.Where(l => l != null).Distinct();
        }
    }
}
