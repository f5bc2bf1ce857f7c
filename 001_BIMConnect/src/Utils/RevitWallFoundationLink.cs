/*
 * Caches walls by an integer key derived from their unique id through the extensible-storage
 * tables, so a wall can be found again from that key. AddLink registers a wall directly. GetLink
 * checks the cache first; on a miss it resolves the key's first stored reference in the active
 * document and caches any wall it finds. Clear empties the cache.
 */
using System.Collections.Generic;
using System.Linq;
using ExtensibleStorage = BIMConnect.ExtensibleStorage;
using BIMConnect.Utils;
using RVT = Autodesk.Revit.DB;

namespace BIMConnect.Utils
{
    public static class RevitWallFoundationLink
    {
        private static Dictionary<int, RVT.Wall> Relations = new Dictionary<int, RVT.Wall>();

        public static void AddLink(RVT.Wall wall)
        {
            if (wall != null)
            {
                var key = ExtensibleStorage.StorageTableUtils.GetValue(wall.UniqueId);
                // A key that is already present keeps its first wall, and later walls with the
                // same key are ignored.
                if (!Relations.ContainsKey(key))
                {
                    Relations.Add(key, wall);
                }
            }
        }

        public static RVT.Wall GetLink(int wallId)
        {
            RVT.Wall wall = null;
            Relations.TryGetValue(wallId, out wall);
            var doc = RevitLinkUtils.getActiveDocument(RevitLinkUtils.App);
            // Without an active document the result is null, even when the cache already holds the
            // wall.
            if (doc == null)
                return null;
            if (wall == null)
            {
                var reference = ExtensibleStorage.StorageTableUtils.GetReferences(wallId).FirstOrDefault();
                // Subelement references are not resolved, and elements that are not walls are
                // neither returned nor cached.
                if (reference != null && !reference.IsSubelement())
                {
                    var el = doc.GetElement(reference);
                    if (el != null && el is RVT.Wall)
                    {
                        wall = el as RVT.Wall;
                        Relations.Add(wallId, wall);
                    }
                }
            }
            return wall;
        }

        public static void Clear()
        {
            Relations.Clear();
        }
    }

}
