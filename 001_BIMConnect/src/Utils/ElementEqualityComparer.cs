/*
 * Treats two Revit elements as equal when their ElementIds match, and two nulls as equal. The hash
 * comes from the integer id, so equal elements always hash alike.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BIMConnect.Utils
{
    public class ElementEqualityComparer : IEqualityComparer<Element>
    {
        public bool Equals(Element e1, Element e2)
        {
            if (e2 == null && e1 == null)
                return true;
            else if (e1 == null || e2 == null)
                return false;
            else if (e1.Id == e2.Id)
                return true;
            return false;
        }

        public int GetHashCode(Element el)
        {
            return el.Id.IntegerValue.GetHashCode();
        }
    }
}
