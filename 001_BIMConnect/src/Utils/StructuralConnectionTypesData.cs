using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.IndexingService;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using RevitDB = Autodesk.Revit.DB;

namespace BIMConnect.Utils
{
    /// <summary>
    /// Reads the steel connection catalogue and maps placed connection handlers to their catalogue
    /// entries and generation rules.
    /// </summary>
    public static class StructuralConnectionTypesData
    {
        /// <summary>
        /// A dictionary that allow to get the items information by command name.
        /// </summary>
        private static Dictionary<string, PaletteItem> _items;

        /// <summary>
        /// Parses the structural connection palette's item definition.
        /// </summary>
        public static Dictionary<string, PaletteItem> GetItems()
        {
            // The catalogue is built once and cached. If the file is missing, the empty dictionary
            // is cached too and the file is not read again.
            if (_items == null)
            {
                _items = new Dictionary<string, PaletteItem>();
                PaletteData data = null;

                // The folder comes from the Advance Steel "DataPath" setting. The file name inside
                // it is fixed.
                var fileName = RevitLinkUtils.GetASSettingsValue("DataPath") + "\\SteelConnectionsData.xml";
                if (System.IO.File.Exists(fileName))
                    data = Autodesk.IndexingService.Utils.Deserialize<PaletteData>(fileName);

                if (data != null)
                    foreach (var category in data.Categories)
                        foreach (var item in category.Items)
                            _items.Add(item.Command.ToLower(), item);
            }

            return _items;
        }

        /// <summary>
        /// Gets the generation rule (Command) to use it for the model regeneration.
        /// </summary>
        /// <param name="conn">The structural connection handler instance.</param>
        /// <param name="doc">The document instance.</param>
        /// <returns>A command/generation rule for the model regeneration.</returns>
        public static string GetConnectionRule(this StructuralConnectionHandler conn, RevitDB.Document doc)
        {
            var paletteItem = GetConnectionHandlerTypeData(conn, doc);

            // Callers get an empty string, never null, when the type has no catalogue entry.
            return paletteItem != null ? paletteItem.Command : "";
        }

        /// <summary>
        /// Gets the palette item data of the structural connection handler's type.
        /// </summary>
        /// <param name="conn">The structural connection handler instance.</param>
        /// <param name="doc">The document instance.</param>
        public static PaletteItem GetConnectionHandlerTypeData(this StructuralConnectionHandler conn, Document doc)
        {
            var connTypeGuid = conn.GetConnectionHandlerTypeGuid(doc);
            if (connTypeGuid == Guid.Empty)
                return null;

            // With no match, FirstOrDefault yields a default pair whose Value is null. When
            // several items share a TypeId, the first in enumeration order wins.
            return GetItems().Where(x => x.Value.TypeId.Equals(connTypeGuid)).FirstOrDefault().Value;
        }

        /// <summary>
        /// Gets the Guid of the structural connection handler's type (e.g. "0; 0; {89de728d-3e35-4363-be65-5e7d045933cd}").
        /// </summary>
        /// <param name="conn">The structural connection handler instance.</param>
        /// <param name="doc">The document instance</param>
        /// <returns>The Guid of the structural connection handler's type.</returns>
        public static Guid GetConnectionHandlerTypeGuid(this StructuralConnectionHandler conn, Document doc)
        {
            if (conn == null || doc == null)
                return Guid.Empty;

            var typeId = conn.GetTypeId();
            if (typeId == ElementId.InvalidElementId)
                return Guid.Empty;

            // The cast throws if the element is not a handler type. A missing element becomes
            // Guid.Empty through the null-conditional.
            var connType = (StructuralConnectionHandlerType)doc.GetElement(typeId);
            var connGuid = connType?.ConnectionGuid ?? Guid.Empty;
            if (connGuid == Guid.Empty)
                return Guid.Empty;

            return connGuid;
        }

        /// <summary>
        /// Gets the built-in category from the object style name.
        /// </summary>
        /// <param name="rvtObjectStyle">The name of the built-in category.</param>
        /// <returns>The parsed category, or the structural connections category.</returns>
        public static BuiltInCategory GetConnectionCategory(string rvtObjectStyle)
        {
            var objStyle = BuiltInCategory.OST_StructConnections;

            if (String.IsNullOrEmpty(rvtObjectStyle))
                objStyle = BuiltInCategory.OST_StructConnections;
            else
            {
                // Enum.Parse is case-sensitive and also accepts numeric strings. Any failure keeps
                // the structural connections default.
                try { objStyle = (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), rvtObjectStyle); }
                catch (Exception) { }
            }

            return objStyle;
        }
    }
}
