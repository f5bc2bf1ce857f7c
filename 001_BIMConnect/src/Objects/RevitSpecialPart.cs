/*
 * Exchanges a Revit element as a special part whose geometry travels as an ACIS .sat file.
 * SetFromRevit takes the name and writes the element's solid through AcisExporter. GetGTCObject
 * then builds the exchange part and links the file only if that write succeeded. Importing takes
 * just the name, and nothing is created in Revit.
 */
using System;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.FamilyMapping;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BIMConnect.Utils;
using BIMConnect.ExtensibleStorage;
using ADVANCEEXCHANGEMODELLib16;


namespace BIMConnect.Objects
{
    class RevitSpecialPart : RevitObject
    {
        #region PRIVATE MEMBERS
        private bool _wasExported;
        private string _filePath;
        #endregion
        #region CONSTRUCTORS
        public RevitSpecialPart()
        {
            Name = string.Empty;
            Role = "Standard";
            _wasExported = false;
            _filePath = String.Empty;
        }
        #endregion

        public override bool SetFromGTC(IGREXObject grexObject)
        {
            base.SetFromGTC(grexObject);
            var special = (GREXSpecialPart)grexObject;
            Name = special.Name;
            return true;
        }

        public override bool SetFromRevit(Document doc, Reference reference)
        {
            base.SetFromRevit(doc, reference);
            var rvtElem = doc.GetElement(reference);
            if (rvtElem == null)
                return false;
            Name = rvtElem.Name;
            var typeName = rvtElem.GetType().Name.Replace("Revit", "");
            // The file name is the element's class name with "Revit" removed, plus its id. For
            // example, a Floor with id 123 gives Floor_123.sat.
            _filePath = typeName + "_" + rvtElem.Id.ToString() + ".sat";
            _wasExported = AcisExporter.Instance.Export(rvtElem,AcisExporter.Instance.SavePath,_filePath);
            return true;
        }

        /// <summary>
        /// The exchange special part, linked to its solid file when the solid was written.
        /// </summary>
        public override IGREXObject GetGTCObject(GREXModel model)
        {
            GREXSpecialPart part = new GREXSpecialPartClass();
            SetInfo(part);
            part.Name = Name;
            part.Role = Role;
            // The path is rebuilt from AcisExporter's current SavePath. Without a successful
            // export, the part is added to the model with no link.
            if (_wasExported)
                RevitLinkUtils.LinkWithExternalReference(part, model, System.IO.Path.Combine(AcisExporter.Instance.SavePath, _filePath));
            model.AddObject(part);
            return part;
        }

        public override Element CreateToRevit(UIApplication app, Element element)
        {
            return null;
        }

        public override SyncObjectType SyncType => SyncObjectType.SpecialPart;

        public string Name { get; set; }
        public string Role { get; set; }
    }
}
