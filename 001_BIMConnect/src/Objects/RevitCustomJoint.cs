using Autodesk.FamilyMapping;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using BIMConnect.ExtensibleStorage;
using BIMConnect.Utils;

namespace BIMConnect.Objects
{
    /// <summary>
    /// Groups the components of a joint, each paired with the reference of its design model
    /// element, so they export together.
    /// </summary>
    public class RevitCustomJoint : RevitObject
    {
        public RevitCustomJoint()
            : base()
        {
            Components = new Dictionary<RevitObject, Reference>();
        }

        public override SyncObjectType SyncType
        {
            get { return SyncObjectType.CustomJoint; }
        }

        public override Element CreateToRevit(UIApplication app, Element element)
        {
            return null;
        }

        public override ADVANCEEXCHANGEMODELLib16.IGREXObject GetGTCObject(ADVANCEEXCHANGEMODELLib16.GREXModel model)
        {
            ADVANCEEXCHANGEMODELLib16.IGREXObject grx = null;
            foreach (var c in Components)
            {
                // A component the model already holds under its stored id (exported as an element of its own) is
                // not exported twice.
                if (model.GetObjectFromId(StorageTableUtils.GetValue(c.Value)) != null)
                    continue;
                // Every other component is exported, but only the last non-null result is returned, or
                // the last result when none succeeds.
                grx = c.Key.GetGTCObject(model);
                // Components that fail to export get no stored id link.
                if(grx != null)
                    StorageTableUtils.SetGTCId(c.Value, grx, model);
            }

            return grx;
        }

        /// <summary>
        /// The components are the objects the connection's joint created, each with the reference of its element,
        /// read and ranked as a joint reads its created objects.
        /// </summary>
        public override bool SetFromRevit(Document doc, Reference reference)
        {
            var joint = new RevitJoint();
            if (!joint.SetFromRevit(doc, reference))
                return false;
            Components = joint.Components;
            return true;
        }

        public override bool SetFromGTC(ADVANCEEXCHANGEMODELLib16.IGREXObject grexObject)
        {
            return base.SetFromGTC(grexObject);
        }

        public Dictionary<RevitObject, Reference> Components { get; set; }
    }
}
