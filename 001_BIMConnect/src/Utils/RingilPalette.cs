using System;
using System.Collections.Generic;
namespace BIMConnect.Utils
{
    /// <summary>
    /// Palette description loaded for the tool palette; the constructor sets every property to a
    /// non-null value.
    /// </summary>
    public class PaletteData
    {
        /// <summary>
        /// Main dll that holds all resources
        /// </summary>
        public string ResourceDll { get; set; }

        /// <summary>
        /// Dll that holds all preview resources
        /// </summary>
        public string PreviewResourceDll { get; set; }

        /// <summary>
        /// List of all categories that can be shown
        /// </summary>
        public List<PaletteCategory> Categories { get; set; }

        public PaletteData()
        {
            // Empty strings rather than null so that consumers can read the properties without
            // null checks.
            ResourceDll = "";
            PreviewResourceDll = "";
            Categories = new List<PaletteCategory>();
        }
    }

    public class PaletteItem
    {
        /// <summary>
        /// Description that will be displayed in the category
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The command that will be fired
        /// </summary>
        public string Command { get; set; }

        /// <summary>
        /// The TypeId of the command, when it creates an element
        /// </summary>
        public Guid TypeId { get; set; }

        /// <summary>
        /// The style that  will be displayed for elements
        /// </summary>
        public string RvtObjectStyle { get; set; }

        public PaletteItem()
        {
            Description = string.Empty;
            Command = string.Empty;
            // Guid.Empty stands for an item that creates no element.
            TypeId = Guid.Empty;
            RvtObjectStyle = string.Empty;
        }
    }

    public class PaletteCategory
    {
        /// <summary>
        /// Items that should be shown in the category
        /// </summary>
        public List<PaletteItem> Items { get; set; }

        public PaletteCategory()
        {
            // A new category starts with an empty, non-null item list.
            Items = new List<PaletteItem>();
        }
    }
}
