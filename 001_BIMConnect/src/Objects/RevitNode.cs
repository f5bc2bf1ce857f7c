/*
 * Turns a Revit hub into an analysis node and adds it to a GREX model with per-load-case efforts
 * for each connected line. SetFromRevit reads the hub origin and fills ConnectedObjects by calling
 * the analyser's GetResultsAccessFromHub through reflection. GetGTCObject then maps each connected
 * element to its stored id, finds the matching line already in the model, and adds one effort per
 * result tuple. SetFromRevit must run first, and the connected lines must already be in the model
 * with ids in the storage table, or no node is added.
 */
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.FamilyMapping;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BIMConnect.ExtensibleStorage;
using BIMConnect.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BIMConnect.Objects
{
    public class RevitNode : RevitObject
    {
        #region Constructor

        public RevitNode() : base()
        {
            Origin = new XYZ();
            // Starts empty so GetGTCObject returns null until SetFromRevit has filled it.
            ConnectedObjects = new Dictionary<ElementId, List<object[]>>();

        }
        #endregion

        #region RevitObject Implementations


        public override SyncObjectType SyncType
        {
            get
            {
                return SyncObjectType.Node;
            }
        }


        public XYZ Origin { get; set; }

        /// <summary>
        /// Keyed by the connected element, with one result tuple per list entry in the layout
        /// described inside GetGTCObject.
        /// </summary>
        public Dictionary<ElementId, List<object[]>> ConnectedObjects { get; private set; }

        public override IGREXObject GetGTCObject(GREXModel model)
        {
            // With no model or no connections nothing is added to the model and null is returned.
            if (model == null || ConnectedObjects.Count == 0)
                return null;
            //get active document
            var revitDoc = RevitLinkUtils.getActiveDocument(RevitLinkUtils.App);


            var allObjects = (object[])model.Objects;
            var lines = allObjects.OfType<IGREXLine>();

            var node = new GREXNodeClass();
            SetInfo(node);
            node.Origin = Origin.ToGeometryPoint();
            bool foundConnection = false;
            foreach (var item in ConnectedObjects)
            {
                var resultElement = revitDoc.GetElement(item.Key);
                // A stored id of zero or less means the element has no exported counterpart, so it
                // is skipped.
                int gtcId = StorageTableUtils.GetValue(resultElement.UniqueId);
                if (gtcId <= 0)
                    continue;
                var link = lines.FirstOrDefault(x => x.ID == gtcId);
                if (link == null)
                    continue;


                //calculate direction
                var distOrigenStart = this.Origin.DistanceTo(link.CADStart.ToXYZ());
                var distOrigenEnd = this.Origin.DistanceTo(link.CADEnd.ToXYZ());
                // True when the origin is nearer the line's CADStart, for example distances 0.1
                // and 5.0 give true; the family mapping setting then inverts it.
                bool direction = distOrigenStart < distOrigenEnd;
                if (BIMConnectSettings.AllowFamilyMapping == true)
                    direction = !direction;


                int loadCaseNumber = 0;
                // Each tuple holds the load case name at index 0. Odd indices 1 to 11 give Mx, My,
                // Mz, Fx, Fy, Fz for one end, and even indices 2 to 12 give them for the other.
                foreach (var tuple in item.Value)
                {
                    GREXEffort effort = new GREXEffortClass();
                    effort.LoadCase = (string)tuple[0];
                    // Numbering restarts at zero for each connected element, so efforts from
                    // different links reuse the same numbers passed to AddEffort.
                    effort.LoadCaseNumber = loadCaseNumber++;
                    effort.Link = link;
                    //calculate torsor
                    var torsor = new GREXGeometryTorsorClass();
                    // True reads the odd indices and records LinkFrom, false reads the even ones
                    // and records LinkTo; the relation is added once per tuple, not once per link.
                    if (direction)
                    {
                        torsor.Fx += (double)tuple[7];
                        torsor.Fy += (double)tuple[9];
                        torsor.Fz += (double)tuple[11];
                        torsor.Mx += (double)tuple[1];
                        torsor.My += (double)tuple[3];
                        torsor.Mz += (double)tuple[5];
                        node.AddNodeRelation(eNodeRelation.eNR_LinkFrom);
                    }
                    else
                    {
                        torsor.Fx += (double)tuple[8];
                        torsor.Fy += (double)tuple[10];
                        torsor.Fz += (double)tuple[12];
                        torsor.Mx += (double)tuple[2];
                        torsor.My += (double)tuple[4];
                        torsor.Mz += (double)tuple[6];
                        node.AddNodeRelation(eNodeRelation.eNR_LinkTo);
                    }
                    effort.Torsor = torsor;
                    node.AddEffort(effort.LoadCaseNumber, effort);
                }
                node.AddLink(link);
                foundConnection = true;
            }

            // When no connected element matched a line in the model, the node is not added and
            // null is returned.
            if (!foundConnection)
                return null;

            model.AddObject(node);
            return node;

        }

        public override bool SetFromGTC(IGREXObject grexObject)
        {
            // Defers entirely to the base class; the origin and connections are not read back from
            // GREX.
            return base.SetFromGTC(grexObject);
        }

        public override bool SetFromRevit(Document doc, Reference reference)
        {
            var isSet = base.SetFromRevit(doc, reference);

            var element = doc.GetElement(reference);

            if (element != null)
            {
                // The cast throws if the referenced element is not a Hub.
                var hub = (Hub)element;

                var ptOrigin = hub.GetOrigin();
                if (ptOrigin != null)
                {
                    // When the hub gives no origin, Origin keeps its zero default.
                    Origin = ptOrigin.FeetToMeter();
                }

                //connections
                ConnectedObjects = GetResultsAccess(BIMConnectExporter.Analyser, doc, hub);

            }

            return isSet;
        }



        /// <summary>
        /// Creating a node in Revit is not supported, so this always returns null.
        /// </summary>
        public override Element CreateToRevit(Autodesk.Revit.UI.UIApplication app, Element element)
        {
            return null;
        }

        #endregion

        public static Dictionary<ElementId, List<object[]>> GetResultsAccess(object analyser, Document doc, Hub hub)
        {
            if (analyser == null || doc == null || hub == null)
                return new Dictionary<ElementId, List<object[]>>();

            Dictionary<ElementId, List<object[]>> results = null;
            try
            {
                // The method is found by name; if the analyser lacks it, the result stays null and
                // an empty dictionary is returned.
                var method = analyser.GetType().GetMethod("GetResultsAccessFromHub");
                if (method != null)
                {
                    // The third slot stands for an out parameter, which Invoke writes back into
                    // this array; a value of any other type yields an empty dictionary.
                    var parameters = new object[] { doc, hub, null };
                    method.Invoke(analyser, parameters);
                    if (parameters != null && parameters.Length > 2 && parameters[2] != null)
                    {
                        results = parameters[2] as Dictionary<ElementId, List<object[]>>;
                        if (results == null)
                            return new Dictionary<ElementId, List<object[]>>();
                    }
                }
            }
            // A reader that fails is the node's export failing, not a node without results.
            catch (Exception) { throw; }
            // Callers never receive null, so ConnectedObjects.Count is always safe to read.
            return results ?? new Dictionary<ElementId, List<object[]>>();
        }
    }
}
