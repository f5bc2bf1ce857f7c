/*
 * Builds the family-templates folder path next to the running assembly, ending in a backslash; the
 * app argument is not used.
 */
using System.IO;
using System.Reflection;
using Autodesk.Revit.UI;

namespace BIMConnect.Utils
{
    static internal class FamilyTemplates
    {
        public static string GetDirectory(UIApplication app)
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + HardcodedValues.FamilyTemplatesDir + "\\";
        }
    }
}
