using Autodesk.Revit.DB;

namespace BIMConnect.Utils
{
    /// <summary>
    /// Ranks the references of a joint's created objects in the order they must be exported, every
    /// rank inside (-1, 100) and in the same order GREXObjectEvaluator gives the exchange objects:
    /// members and plates first, then features (they cut a member or plate), then bolts, anchors
    /// and welds (they link members and plates), and joints last. The kind is read from the
    /// category of the sub-element or element the reference points to; a reference that cannot be
    /// resolved, or of another category, ranks with the members.
    /// </summary>
    public class ReferenceEvaluator : IPriorityEvaluator<double, Reference>
    {
        /// <summary>
        /// Built-in category ids compared against Category.Id.IntegerValue.
        /// </summary>
        private const int CategoryModifiers = -2009047;
        private const int CategoryWelds = -2009046;
        private const int CategoryBolts = -2009041;
        private const int CategoryAnchors = -2009039;
        private const int CategoryPlates = -2009038;
        private const int CategoryProfiles = -2009037;
        private const int CategoryJoints = -2009030;

        private readonly Document _doc;

        public ReferenceEvaluator(Document doc)
        {
            _doc = doc;
        }

        public double GetPriority(Reference item)
        {
            switch (GetCategoryId(item))
            {
                case CategoryProfiles:
                case CategoryPlates:
                    return 2;
                case CategoryModifiers:
                    return 3;
                case CategoryBolts:
                case CategoryAnchors:
                case CategoryWelds:
                    return 5;
                case CategoryJoints:
                    return 6;
                default:
                    return 2;
            }
        }

        /// <summary>
        /// The category id of the referenced sub-element or element; 0 when there is none.
        /// </summary>
        private int GetCategoryId(Reference reference)
        {
            if (_doc == null || reference == null)
                return 0;

            Category category = null;
            if (reference.IsSubelement())
            {
                Subelement subelement = _doc.GetSubelement(reference);
                if (subelement != null)
                    category = subelement.Category;
            }
            else
            {
                Element element = _doc.GetElement(reference);
                if (element != null)
                    category = element.Category;
            }

            return category != null && category.Id != null ? category.Id.IntegerValue : 0;
        }
    }
}
