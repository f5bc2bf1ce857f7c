// Small working replacement for Autodesk.IndexingService: an index of family files (family name, category, type names).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.IndexingService
{
    /// <summary>What the index knows of one family file.</summary>
    public class IndexedFamily
    {
        internal IndexedFamily(string fileName, string familyName, string category, IEnumerable<string> typeNames)
        {
            FileName = fileName;
            FamilyName = familyName;
            Category = category ?? string.Empty;
            TypeNames = typeNames.ToList();
        }

        public string FileName { get; }
        /// <summary>The file name without extension, as the host names a family loaded from it.</summary>
        public string FamilyName { get; }
        /// <summary>The family's category as written in the file (a host category name such as OST_StructuralFraming).</summary>
        public string Category { get; }
        public IReadOnlyList<string> TypeNames { get; }
    }

    /// <summary>
    /// The index of the family files of a folder. It holds the family files found in the folder and its subfolders
    /// when it is created, and the files added with IndexFile, which it keeps in FamilyIndex.xml in that folder so
    /// that a later index of the same folder still knows them.
    /// </summary>
    public class Service
    {
        private const string IndexFileName = "FamilyIndex.xml";
        private const string FamilyExtension = ".rfa";

        private readonly string _path;
        private readonly List<IndexedFamily> _families = new List<IndexedFamily>();

        public Service(string path)
        {
            _path = LocalPath(path);
            if (string.IsNullOrEmpty(_path) || !Directory.Exists(_path))
                return;
            foreach (var fileName in ReadStoredFileNames())
                Add(ReadFamilyFile(fileName));
            foreach (var fileName in Directory.GetFiles(_path, "*" + FamilyExtension, SearchOption.AllDirectories))
                Add(ReadFamilyFile(fileName));
        }

        /// <summary>
        /// Reads a family file and adds it to the index, replacing what was known of the same file. Returns false
        /// for a file that cannot be read as a family.
        /// </summary>
        public bool IndexFile(string fileName)
        {
            var family = ReadFamilyFile(fileName);
            if (family == null)
                return false;
            Add(family);
            Save();
            return true;
        }

        /// <summary>
        /// The indexed file of a family, by family name (case-insensitive); null when none. When several files
        /// hold a family of that name, the one indexed last is given.
        /// </summary>
        public IndexedFamily FindFamily(string familyName)
        {
            return _families.LastOrDefault(x => string.Equals(x.FamilyName, familyName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Reads the family name, category and type names of a family file; null when the file is missing or is
        /// not a family file.
        /// </summary>
        public static IndexedFamily ReadFamilyFile(string fileName)
        {
            fileName = LocalPath(fileName);
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                return null;
            try
            {
                var root = XDocument.Load(fileName).Root;
                if (root == null || root.Name.LocalName != "Family")
                    return null;
                var typeNames = root.Elements("Type").Select(x => (string)x.Attribute("Name"))
                                    .Where(x => !string.IsNullOrEmpty(x));
                return new IndexedFamily(Path.GetFullPath(fileName), Path.GetFileNameWithoutExtension(fileName),
                                         (string)root.Attribute("Category"), typeNames);
            }
            catch (Exception)
            {
                // Not an XML family file.
                return null;
            }
        }

        /// <summary>Paths may use either separator, as on the host's system.</summary>
        private static string LocalPath(string path)
        {
            return path?.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }

        private void Add(IndexedFamily family)
        {
            if (family == null)
                return;
            _families.RemoveAll(x => string.Equals(x.FileName, family.FileName, StringComparison.OrdinalIgnoreCase));
            _families.Add(family);
        }

        private string StorePath
        {
            get { return Path.Combine(_path, IndexFileName); }
        }

        private IEnumerable<string> ReadStoredFileNames()
        {
            if (!File.Exists(StorePath))
                return Enumerable.Empty<string>();
            try
            {
                return XDocument.Load(StorePath).Root.Elements("File").Select(x => (string)x.Attribute("Path"))
                                .Where(x => !string.IsNullOrEmpty(x)).ToList();
            }
            catch (Exception)
            {
                // A damaged index file is rebuilt by the next IndexFile.
                return Enumerable.Empty<string>();
            }
        }

        private void Save()
        {
            if (string.IsNullOrEmpty(_path))
                return;
            Directory.CreateDirectory(_path);
            var root = new XElement("FamilyIndex", _families.Select(x => new XElement("File", new XAttribute("Path", x.FileName))));
            new XDocument(root).Save(StorePath);
        }
    }
}
