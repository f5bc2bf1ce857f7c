// Stand-in for the host's steel add-on (RvtDwgAddon): whether a host element carries fabrication information.
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Steel;

namespace RvtDwgAddon
{
    public static class FabricationExtensions
    {
        /// <summary>
        /// True when the element is linked to a steel object (has a fabrication unique id).
        /// </summary>
        public static bool HasFabrication(this Element element)
        {
            return element?.Document != null && SteelElementProperties.GetFabricationUniqueID(element.Document, new Reference(element)) != Guid.Empty;
        }
    }
}
