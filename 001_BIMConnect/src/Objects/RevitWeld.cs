/*
 * Carries a weld point between an Advance Steel weld pattern in a Revit document, a GREX exchange
 * weld, and the properties held here. Imports fill the properties through SetFromRevit or
 * SetFromGTC, and CreateToRevit or GetGTCObject write them out. Lengths are held in millimetres
 * and converted to metres at the GREX boundary. Only the principal seam's weld type and face shape
 * are transferred.
 */
using System.Linq;

using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.FamilyMapping;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Steel;
using Autodesk.Revit.UI;

using BIMConnect.ExtensibleStorage;
using BIMConnect.Utils;

using RvtDwgAddon;

using ADVANCEEXCHANGEMODELLib16;

namespace BIMConnect.Objects
{
    public class RevitWeld : RevitObject
    {
        /// <summary>
        /// Defaults describe an unconnected full-penetration factory weld with no surface shape.
        /// </summary>
        public RevitWeld()
        {
            CS = new  Matrix3d();
            ConnectedElementIds = new System.Collections.Generic.List<Reference>();
            AssemblyLocation = ePlaceOfAssembly.eFactory;
            AdditionalData = string.Empty;
            Thickness = 0.0;
            Point = new Point3d();
            ContourPoints = new System.Collections.Generic.List<Point3d>();
            WeldType = WeldPattern.eWeldType.kFullPenetration;
            SurfaceType = WeldPattern.eWeldSurface.kNone;
            WeldPreparation = string.Empty;
        }

        public override SyncObjectType SyncType => SyncObjectType.Weld;

        public Matrix3d CS { get; set; }

        public ePlaceOfAssembly AssemblyLocation { get; set; }

        public string AdditionalData { get; set; }

        public double Thickness { get; set; }

        public Point3d Point { get; set; }

        public System.Collections.Generic.List<Reference> ConnectedElementIds { get; set; }

        public WeldPattern.eWeldType WeldType { get; set; }

        public System.Collections.Generic.List<Point3d> ContourPoints { get; set; }

        public WeldPattern.eWeldSurface SurfaceType { get; set; }

        public string WeldPreparation { get; set; }

        public override Element CreateToRevit(UIApplication app, Element element)
        {
            var document = RevitLinkUtils.getActiveDocument(app);
            var id = System.Guid.Empty;
            using (var tr = new FabricationTransaction(document, false, BIMConnectResManager.GetString("R205"), true))
            {
                CS.GetCoordSystem(out var p, out var x, out var y, out var z);

                // The weld point sits at the CS origin and takes its orientation from the CS x and
                // y axes.
                var point = new WeldPoint(p, x, y);
                point.WriteToDb();
                var attaching = new System.Collections.Generic.HashSet<FilerObject>(SteelUtils.AddFabricationInformationForRevitElements(document, ConnectedElementIds));
                // Connecting is skipped when no connected element resolves. Site assembly maps to
                // the first assembly location, everything else to the second.
                if (attaching != null && attaching.Count > 0)
                    point.Connect(attaching, this.AssemblyLocation == ePlaceOfAssembly.eSite ? AtomicElement.eAssemblyLocation.kFirstAssembly : AtomicElement.eAssemblyLocation.kSecondAssembly);
                point.SetCS(CS);
                point.AdditionalData = AdditionalData;
                point.Thickness = Thickness;
                // Weld type and face shape are set on the principal seam only.
                point.SetWeldType(WeldPattern.eSeamPosition.kPrincipal, WeldType);
                point.SetFaceShape(WeldPattern.eSeamPosition.kPrincipal, SurfaceType);
                point.Coating = Coating;
                point.Assembly = Phase;
                point.Note = PostIt;
                point.Role = JointTransferID;

                // The id is read before commit and used afterwards to return the Revit element.
                id = point.GetUniqueId();
                tr.Commit();
            }

            return SteelUtils.GetElement(document, id);
        }

        public override IGREXObject GetGTCObject(GREXModel model)
        {
            // Exactly one GREX weld is created and added to the model per call.
            var geo = new GREXWeldClass();
            SetInfo(geo);
            geo.PlaceOfAssembly = AssemblyLocation;
            geo.AdditionalData = AdditionalData;
            geo.FaceType = (int)SurfaceType;
            geo.PlaceOfAssembly = AssemblyLocation;
            // The exchange point is the CS origin converted to metres.
            geo.Point = CS.GetOrigin().MMToMeter().ToGeometryPoint();
            geo.AddPoint(Point3d.kOrigin.ToGeometryPoint());
            geo.Thickness = Thickness.MMToMeter();
            geo.WeldPreparation = WeldPreparation;
            // Both enums cross as plain integers, and SetFromGTC casts them back, so the round
            // trip depends on the numeric values matching on both sides.
            geo.WeldType = (int)WeldType;

            foreach (var gtcObject in ConnectedElementIds.GetConnectedMembers(model))
            {
                geo.AddConnectedObject(gtcObject);
            }

            model.AddObject(geo);
            return geo;
        }

        public override bool SetFromGTC(IGREXObject grexObject)
        {
            base.SetFromGTC(grexObject);

            var geo = grexObject as GREXWeld;
            // The CS is rebuilt from the exchange point with world axes. Both the CS origin and
            // Point come from that same point, converted to millimetres.
            CS = new Matrix3d().SetCoordSystem(geo.Point.ToPoint3d().MeterToMM(), Vector3d.kXAxis, Vector3d.kYAxis, Vector3d.kZAxis);
            AdditionalData = geo.AdditionalData;
            Thickness = geo.Thickness.MeterToMM();
            Point = geo.Point.ToPoint3d().MeterToMM();
            AssemblyLocation = geo.PlaceOfAssembly;
            SurfaceType = (WeldPattern.eWeldSurface)geo.FaceType;
            WeldType = (WeldPattern.eWeldType)geo.WeldType;

            // References of the connected GREX objects are appended through the storage table, and
            // objects with none are skipped.
            for (var i = 0; i < geo.NbOfConnectedObjects; i++)
            {
                var member = geo.get_ConnectedObject(i);
                if (member != null)
                {
                    var references = StorageTableUtils.GetReferences(member.ID);
                    if (references.Count != 0)
                        ConnectedElementIds.AddRange(references);
                }
            }
            return true;
        }

        public override bool SetFromRevit(Document doc, Reference reference)
        {
            base.SetFromRevit(doc, reference);

            var success = false;

            using (var tr = new FabricationTransaction(doc, true, BIMConnectResManager.GetString("R207")))
            {
                var fo = SteelUtils.GetFilerObject(doc, reference);
                // success is true only when the reference resolves to a filer object.
                if (fo != null) {
                    success = true;
                    var weld = fo as WeldPattern;
                    CS = weld.CS;
                    AdditionalData = weld.AdditionalData;
                    // The second assembly location becomes factory and anything else becomes site,
                    // the inverse of CreateToRevit.
                    AssemblyLocation = weld.AssemblyLocation == AtomicElement.eAssemblyLocation.kSecondAssembly ? ePlaceOfAssembly.eFactory : ePlaceOfAssembly.eSite;
                    Thickness = weld.Thickness;
                    Point = weld.CenterPoint;
                    WeldType = weld.GetWeldType(WeldPattern.eSeamPosition.kPrincipal);
                    SurfaceType = weld.GetFaceShape(WeldPattern.eSeamPosition.kPrincipal);
                    // Both assembly locations are queried, and Union removes ids that appear in
                    // both.
                    weld.GetConnectedObjects(out var connected, AtomicElement.eAssemblyLocation.kSecondAssembly);
                    weld.GetConnectedObjects(out var connectedFirst, AtomicElement.eAssemblyLocation.kFirstAssembly);
                    var all = connected.Union(connectedFirst);
                    foreach (var id in all)
                    {
                        var obj = DatabaseManager.Open(id);
                        // Anchor patterns and ids that fail to open are skipped, and only objects
                        // with a Revit reference are kept.
                        if (obj != null && !(obj is AnchorPattern))
                        {
                            var reff = SteelElementProperties.GetReference(doc, obj.GetUniqueId());
                            if (reff != null)
                                ConnectedElementIds.Add(reff);
                        }
                    }
                }
            }
            return success;
        }
    }
}
