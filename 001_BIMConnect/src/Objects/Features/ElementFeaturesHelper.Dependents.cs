using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BIMConnect.Objects.Features
{
    public static partial class ElementFeaturesHelper
    {
        /// <summary>
        /// The elements of type T that depend on the element (its sketches, openings, hosted
        /// instances), limited to the given categories when any are given. Null element or
        /// document gives an empty list.
        /// </summary>
        public static List<T> GetDependentElements<T>(Element element, Document doc, params BuiltInCategory[] categories) where T : Element
        {
            var dependents = new List<T>();
            if (element == null || doc == null)
                return dependents;

            ElementFilter filter = null;
            if (categories != null && categories.Length == 1)
            {
                filter = new ElementCategoryFilter(categories[0]);
            }
            else if (categories != null && categories.Length > 1)
            {
                filter = new LogicalOrFilter(categories.Select(c => (ElementFilter)new ElementCategoryFilter(c)).ToList());
            }

            foreach (ElementId id in element.GetDependentElements(filter))
            {
                // The element itself is skipped should the host list it among its dependents.
                if (id == element.Id)
                    continue;
                var dependent = doc.GetElement(id) as T;
                if (dependent != null)
                    dependents.Add(dependent);
            }
            return dependents;
        }
    }
}
