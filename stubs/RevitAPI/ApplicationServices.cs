// Stand-in for the host application's application services (Autodesk.Revit.ApplicationServices): a plain stand-in
// of a host program.
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    public enum LanguageType
    {
        Unknown = -1,
        English_USA = 0,
        German = 1,
        Spanish = 2,
        French = 3,
        Italian = 4,
        Dutch = 5,
        Chinese_Simplified = 6,
        Chinese_Traditional = 7,
        Japanese = 8,
        Korean = 9,
        Russian = 10,
        Czech = 11,
        Polish = 12,
        Hungarian = 13,
        Brazilian_Portuguese = 14,
        English_GB = 15
    }

    /// <summary>What the host shares with applications at start-up and with commands later.</summary>
    public class ControlledApplication
    {
        public ControlledApplication(LanguageType language, string versionNumber, IDictionary<string, string> libraryPaths)
        {
            Language = language;
            VersionNumber = versionNumber;
            LibraryPaths = libraryPaths;
        }

        public LanguageType Language { get; }
        public string VersionNumber { get; }
        internal IDictionary<string, string> LibraryPaths { get; }

        public IDictionary<string, string> GetLibraryPaths() => new Dictionary<string, string>(LibraryPaths);
    }

    public class Application : ControlledApplication
    {
        private static readonly Dictionary<string, DefinitionFile> _definitionFiles = new Dictionary<string, DefinitionFile>();

        public Application(LanguageType language, string versionNumber, IDictionary<string, string> libraryPaths)
            : base(language, versionNumber, libraryPaths)
        {
            Create = new Creation.Application();
        }

        public Creation.Application Create { get; }

        /// <summary>The session's active document (a UIDocument) and Idling handlers, which every UIApplication of this
        /// application shares.</summary>
        internal object ActiveUIDocument { get; set; }
        internal List<Delegate> Idling { get; } = new List<Delegate>();
        public string SharedParametersFilename { get; set; } = string.Empty;

        /// <summary>The folder of the family templates; the host example sets it.</summary>
        public string FamilyTemplatePath { get; set; } = string.Empty;

        /// <summary>A new family document from a family template (a family file of the stand-in's form without
        /// types): the family gets the template's category.</summary>
        public Document NewFamilyDocument(string templateFileName)
        {
            var template = FamilyFile.Read(templateFileName);
            return new Document(this, "Family1", template.Category);
        }

        /// <summary>The stand-in keeps one definition set per existing file; it does not parse the file.</summary>
        public DefinitionFile OpenSharedParameterFile()
        {
            if (string.IsNullOrEmpty(SharedParametersFilename) || !File.Exists(SharedParametersFilename))
                return null;
            DefinitionFile file;
            if (!_definitionFiles.TryGetValue(SharedParametersFilename, out file))
                _definitionFiles[SharedParametersFilename] = file = new DefinitionFile(SharedParametersFilename);
            return file;
        }
    }
}
