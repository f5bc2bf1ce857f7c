// Stand-in for the host application's steel fabrication link (Autodesk.Revit.DB.Steel): which document elements
// carry fabrication information, i.e. are linked to an object of the steel modeler by its unique id. A plain
// stand-in of a host program: the link is kept per document; the steel add-on finds the element of a unique id
// (GetReference) and the unique id of an element (GetFabricationUniqueID) through it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Steel
{
    public class SteelElementProperties
    {
        private static readonly Dictionary<Document, Dictionary<ElementId, Guid>> _links = new Dictionary<Document, Dictionary<ElementId, Guid>>();

        private SteelElementProperties(Guid uniqueId) { UniqueID = uniqueId; }

        /// <summary>The unique id of the steel object the element is linked to.</summary>
        internal Guid UniqueID { get; }

        /// <summary>The link of an element that carries fabrication information; null for one that does not.</summary>
        public static SteelElementProperties GetSteelElementProperties(Element element)
        {
            Guid uid;
            return element?.Document != null && Links(element.Document).TryGetValue(element.Id, out uid) ? new SteelElementProperties(uid) : null;
        }

        /// <summary>Gives each element without fabrication information a new unique id for its steel object.</summary>
        public static void AddFabricationInformationForRevitElements(Document aDoc, ICollection<ElementId> elementIds)
        {
            aDoc.CheckModifiable();
            var links = Links(aDoc);
            foreach (var id in elementIds)
            {
                if (aDoc.GetElement(id) == null)
                    throw new Exceptions.ArgumentException("The element does not exist: " + id);
                if (!links.ContainsKey(id))
                    links[id] = Guid.NewGuid();
            }
        }

        /// <summary>Links the element to the steel object of the unique id.</summary>
        public static bool AddToElement(Element element, Guid uniqueId, bool writeToDb)
        {
            if (element?.Document == null || uniqueId == Guid.Empty)
                return false;
            element.Document.CheckModifiable();
            Links(element.Document)[element.Id] = uniqueId;
            return true;
        }

        /// <summary>The unique id of the referenced element's steel object; Guid.Empty without one.</summary>
        public static Guid GetFabricationUniqueID(Document aDoc, Reference reference)
        {
            Guid uid;
            return reference != null && Links(aDoc).TryGetValue(reference.ElementId, out uid) ? uid : Guid.Empty;
        }

        /// <summary>The element linked to the steel object of the unique id; null when none is.</summary>
        public static Reference GetReference(Document aDoc, Guid uniqueId)
        {
            var id = Links(aDoc).Where(l => l.Value == uniqueId).Select(l => l.Key).FirstOrDefault();
            var element = aDoc.GetElement(id);
            return element == null ? null : new Reference(element);
        }

        private static Dictionary<ElementId, Guid> Links(Document doc)
        {
            Dictionary<ElementId, Guid> links;
            if (!_links.TryGetValue(doc, out links))
                _links[doc] = links = new Dictionary<ElementId, Guid>();
            return links;
        }
    }
}
