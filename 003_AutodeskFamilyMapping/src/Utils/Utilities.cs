using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Autodesk.FamilyMapping.Utils
{
    public static class Utilities
    {
        /// <summary>Every element of class T in the active document; none without one.</summary>
        public static List<T> GetElementsFromModel<T>(UIApplication app) where T : Element
        {
            var doc = app?.ActiveUIDocument?.Document;
            return doc == null ? new List<T>() : GetElementsFromModel<T>(doc);
        }

        public static List<T> GetElementsFromModel<T>(Document doc) where T : Element
        {
            return new FilteredElementCollector(doc).OfClass(typeof(T)).Cast<T>().ToList();
        }
    }
}
