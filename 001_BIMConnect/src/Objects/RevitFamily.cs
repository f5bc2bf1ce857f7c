using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.FamilyMapping.Utils;
using Autodesk.Revit.DB;
using BIMConnect.Utils;

namespace BIMConnect.Objects
{
    /// <summary>
    /// Loads family files into a document and saves family documents made by the add-in. A family already in the
    /// document under the file's name is used as it is.
    /// </summary>
    public static class RevitFamily
    {
        /// <summary>
        /// Loads the family file and gives the ids of its types, the one named name first. A category other than
        /// INVALID becomes the family's category.
        /// </summary>
        public static List<ElementId> LoadEntireFamily(Document doc, string filePath, string name, BuiltInCategory category)
        {
            Family family = Load(doc, filePath);
            if (family == null)
                return new List<ElementId>();
            if (category != BuiltInCategory.INVALID)
                family.FamilyCategory = Category.GetCategory(doc, category);
            return family.GetFamilySymbolIds().OrderBy(id => doc.GetElement(id).Name == name ? 0 : 1).ToList();
        }

        /// <summary>
        /// Loads the family file and gives its type of the family's name, else its first type.
        /// </summary>
        public static FamilySymbol LoadFamily(Document doc, string filePath, string familyName)
        {
            return LoadEntireFamily(doc, filePath, familyName, BuiltInCategory.INVALID).Select(id => doc.GetElement(id) as FamilySymbol).FirstOrDefault();
        }

        /// <summary>
        /// Saves the family document under the name in the temporary folder, closes it and gives the file's path.
        /// </summary>
        public static string SaveAsFamily(Document familyDoc, string name)
        {
            string path = Path.Combine(Path.GetTempPath(), name + ".rfa");
            DeleteFamilyFile(path);
            familyDoc.SaveAs(path);
            familyDoc.Close(false);
            return path;
        }

        public static void DeleteFamilyFile(string filePath)
        {
            if (File.Exists(filePath))
                File.Delete(filePath);
        }

        /// <summary>
        /// Lets the family's voids cut the element it is placed in.
        /// </summary>
        public static void SetFamilyOptions(Document familyDoc)
        {
            TransactionManager.StartAndCommit(familyDoc, BIMConnectResManager.GetString("R179"), () =>
            {
                Parameter parameter = familyDoc.OwnerFamily.get_Parameter(BuiltInParameter.FAMILY_ALLOW_CUT_WITH_VOIDS);
                ParameterUtils.SetParameterValue(ref parameter, 1);
                return true;
            });
        }

        private static Family Load(Document doc, string filePath)
        {
            string familyName = Path.GetFileNameWithoutExtension(filePath);
            Family family = Utilities.GetElementsFromModel<Family>(doc).FirstOrDefault(f => f.Name == familyName);
            if (family != null || !File.Exists(filePath))
                return family;
            if (doc.IsModifiable)
                doc.LoadFamily(filePath, out family);
            else
                TransactionManager.StartAndCommit(doc, BIMConnectResManager.GetString("R113"), () => doc.LoadFamily(filePath, out family));
            return family;
        }
    }
}
