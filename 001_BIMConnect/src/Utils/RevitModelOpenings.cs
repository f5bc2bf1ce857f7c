/*
 * Lazily builds and caches a map from host element id to the openings cut into that host, so
 * repeated lookups avoid scanning the model again. The first GetOpenings call fills the map from
 * whichever document it is given, and later calls reuse that map for any document until Clear
 * resets it.
 */
using System.Collections.Generic;
using Autodesk.FamilyMapping.Utils;
using Autodesk.Revit.DB;
using RVT = Autodesk.Revit.DB;

namespace BIMConnect.Utils
{
    public static class RevitModelOpenings
    {
        public static void Clear()
        {
            _openingsMap.Clear();
            _initialized = false;
        }

        static bool _initialized = false;
        static Dictionary<ElementId, List<Opening>> _openingsMap = new Dictionary<ElementId, List<Opening>>();
        static void InitializeMap(Document doc)
        {
            if (!_initialized)
            {
                var openingsIn = Autodesk.FamilyMapping.Utils.Utilities.GetElementsFromModel<Opening>(doc);
                foreach (Opening opening in openingsIn)
                {
                    // Openings without a host are skipped, so no lookup ever returns them.
                    if (opening.Host != null)
                    {
                        if (_openingsMap.ContainsKey(opening.Host.Id))
                        {
                            _openingsMap[opening.Host.Id].Add(opening);
                        }
                        else
                        {
                            _openingsMap.Add(opening.Host.Id, new List<Opening>() { opening });
                        }
                    }
                }
                _initialized = true;
            }
        }

        public static List<Opening> GetOpenings(Document doc, ElementId id)
        {
            if (!_initialized)
            {
                InitializeMap(doc);
            }
            if (_openingsMap.ContainsKey(id))
            {
                return _openingsMap[id];
            }
            else
            {
                // Hosts without openings get a fresh empty list, but found lists are the cached
                // instances themselves, so a caller that modifies one changes the cache.
                return new List<Opening>();
            }
        }
    }
}
