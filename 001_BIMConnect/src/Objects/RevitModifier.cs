/*
 * Stands for an object that exists only as a Revit reference, with no data of its own. It creates
 * nothing in Revit and adds nothing to the exchange model. On export it returns the existing GREX
 * object whose ID equals the value stored for the reference, or null when that value is not
 * positive or nothing matches.
 */
using System.Linq;

using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.FamilyMapping;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using BIMConnect.ExtensibleStorage;

using ADVANCEEXCHANGEMODELLib16;

namespace BIMConnect.Objects
{
    public class RevitModifier : RevitObject
    {
        public Reference Reference { get; set; }

        public override SyncObjectType SyncType => SyncObjectType.Modifier;

        public override Element CreateToRevit(UIApplication app, Element element)
        {
            return null;
        }

        public override IGREXObject GetGTCObject(GREXModel model)
        {
            IGREXObject geo = null;
            var gtcObjects = ((object[])model.Objects).OfType<IGREXObject>();
            var id = StorageTableUtils.GetValue(Reference);
            if (id > 0)
                geo = gtcObjects.FirstOrDefault(x => x.ID == id);
            return geo;
        }

        public override bool SetFromGTC(IGREXObject grexObject)
        {
            return base.SetFromGTC(grexObject);
        }

        public override bool SetFromRevit(Document doc, Reference reference)
        {
            // Only the reference is kept, and the base class is not called here.
            Reference = reference;
            return true;
        }
    }
}
