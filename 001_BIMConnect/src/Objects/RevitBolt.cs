/*
 * Carries a steel bolt pattern between three forms: an Advance Steel bolt pattern inside a Revit
 * document, a GREX exchange-model bolt pattern, and the plain properties held here. SetFromRevit
 * or SetFromGTC fill the properties, and CreateToRevit or GetGTCObject then write them out to the
 * other side. Lengths are kept in millimetres and are converted to metres only at the GREX
 * boundary. Connected members travel as Revit references. Origins matter only for export, where
 * each entry becomes one exchange pattern.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.CADLink.Database;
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
    public class RevitBolt : RevitObject
    {
        /// <summary>
        /// Counts start at 1 and spacings at 0, so an unfilled pattern is a single bolt. The lists
        /// start empty so that the later Add and AddRange calls have something to append to.
        /// </summary>
        public RevitBolt()
        {
            ConnectedElementIds = new List<Reference>();
            Standard = string.Empty;
            Assembly = string.Empty;
            Grade = string.Empty;
            Diameter = 0.0;
            Length = 0.0;
            DistanceOnX = 0.0;
            DistanceOnY = 0.0;
            NumberOnX = 1;
            NumberOnY = 1;
            CS = new Matrix3d();
            AssemblyLocation = ePlaceOfAssembly.eFactory;
            Origins = new List<Point3d>();
        }

        public override SyncObjectType SyncType => SyncObjectType.Bolt;

        /// <summary>
        /// Revit references of the members the bolts join. SetFromGTC and SetFromRevit append to
        /// this list and never clear it.
        /// </summary>
        public List<Reference> ConnectedElementIds { get; set; }

        public string Standard { get; set; }

        public string Assembly { get; set; }

        public string Grade { get; set; }

        public double Diameter { get; set; }

        public double Length { get; set; }

        public double DistanceOnX { get; set; }

        public double DistanceOnY { get; set; }

        public int NumberOnX { get; set; }

        public int NumberOnY { get; set; }

        public Matrix3d CS { get; set; }

        /// <summary>
        /// Centres of the exchange patterns to emit. In this file only SetFromRevit adds to it.
        /// </summary>
        public List<Point3d> Origins { get; set; }

        public ePlaceOfAssembly AssemblyLocation { get; set; }

        public override Element CreateToRevit(UIApplication app, Element element)
        {
            var document = RevitLinkUtils.getActiveDocument(app);
            var id = Guid.Empty;
            using (var tr = new FabricationTransaction(document, false, BIMConnectResManager.GetString("R195"), true))
            {
                CS.GetCoordSystem(out var p, out var x, out var y, out var z);

                // Span of the rectangle between its corner points. With NumberOnX = 4 and
                // DistanceOnX = 50 the span is 3 × 50 = 150. Below three bolts the span is a
                // single spacing, so both 1 and 2 bolts at 50 give 50.
                var lengthX = NumberOnX < 3 ? DistanceOnX : (NumberOnX - 1) * DistanceOnX;
                var lengthY = NumberOnY < 3 ? DistanceOnY : (NumberOnY - 1) * DistanceOnY;
                var p1 = new Point3d(p);
                var p2 = new Point3d(p);
                // p1 and p2 are opposite corners centred on the CS origin. With p.x = 0 and a span
                // of 150 they sit at -75 and +75. The offsets are applied to the raw x and y
                // coordinates, and the orientation comes from the later SetCS call.
                p1.x -= lengthX / 2.0;
                p1.y -= lengthY / 2.0;
                p2.x += lengthX / 2.0;
                p2.y += lengthY / 2.0;
                var bolt = new FinitRectScrewBoltPattern(p1, p2, Vector3d.kXAxis, Vector3d.kYAxis);
                bolt.WriteToDb();
                bolt.Coating = Coating;
                bolt.Assembly = Phase;
                bolt.Note = PostIt;
                bolt.Role = JointTransferID;
                //set fabrication information
                bolt.SetCS(CS);
                bolt.Standard = Standard;
                bolt.BoltAssembly = Assembly;
                bolt.Grade = Grade;
                bolt.ScrewDiameter = Diameter;
                bolt.ScrewLength = Length;
                bolt.Nx = NumberOnX;
                bolt.Ny = NumberOnY;
                bolt.Dx = DistanceOnX;
                bolt.Dy = DistanceOnY;

                // The connected Revit elements are resolved to filer objects, and the hash set
                // drops any duplicates before connecting.
                var attaching = new HashSet<FilerObject>(SteelUtils.AddFabricationInformationForRevitElements(document, ConnectedElementIds));
                // Site assembly maps to the first assembly location and everything else maps to
                // the second. SetFromRevit applies the inverse mapping.
                bolt.Connect(attaching, this.AssemblyLocation == ePlaceOfAssembly.eSite ? AtomicElement.eAssemblyLocation.kFirstAssembly : AtomicElement.eAssemblyLocation.kSecondAssembly);

                bolt.Role = JointTransferID;

                // The unique id is read inside the transaction, then used after the commit to look
                // up the resulting Revit element.
                id = bolt.GetUniqueId();
                tr.Commit();
            }

            return SteelUtils.GetElement(document, id);
        }

        public override IGREXObject GetGTCObject(GREXModel model)
        {
            // Only the axes are reused; each exported pattern replaces the origin with an entry
            // from Origins.
            CS.GetCoordSystem(out var p, out var x, out var y, out var z);

            GREXBoltPattern geo = null;
            // One GREX pattern is created and added per origin, and only the last one is returned.
            // An empty Origins list adds nothing and returns null.
            foreach (var origin in Origins)
            {
                var boltCS = new Matrix3d();
                boltCS.SetCoordSystem(origin, x, y, z);

                var gtcBolt = new GREXBoltPatternClass();
                SetInfo(gtcBolt);
                gtcBolt.CoordinateSystem = boltCS.MMToMeter().ToCoordinateSystem();
                gtcBolt.Norm = Standard;
                gtcBolt.BoltSet = Assembly;
                gtcBolt.Material = Grade;
                // Millimetre values become metres here, and SetFromGTC reverses each conversion.
                gtcBolt.Diameter = Diameter.MMToMeter();
                gtcBolt.Length = Length.MMToMeter();
                gtcBolt.PlaceOfAssembly = AssemblyLocation;
                gtcBolt.NumberOnX = NumberOnX;
                gtcBolt.NumberOnY = NumberOnY;
                gtcBolt.DistanceOnX = DistanceOnX.MMToMeter();
                gtcBolt.DistanceOnY = DistanceOnY.MMToMeter();
                // Connected members are looked up again for every origin, so each emitted pattern
                // gets the same member set.
                var connectedElements = ConnectedElementIds.GetConnectedMembers(model);
                foreach (var gtcObject in connectedElements)
                {
                    gtcBolt.AddConnectedObject(gtcObject);
                }

                model.AddObject(gtcBolt);
                geo = gtcBolt;
            }
            return geo;
        }

        public override bool SetFromGTC(IGREXObject grexObject)
        {
            base.SetFromGTC(grexObject);

            var bolt = grexObject as GREXBoltPattern;
            CS = bolt.CoordinateSystem.ToMatrix3d().MeterToMM();
            Standard = bolt.Norm;
            Assembly = bolt.BoltSet;
            Grade = bolt.Material;
            Diameter = bolt.Diameter.MeterToMM();
            Length = bolt.Length.MeterToMM();

            AssemblyLocation = bolt.PlaceOfAssembly;
            NumberOnX = bolt.NumberOnX;
            NumberOnY = bolt.NumberOnY;
            DistanceOnX = bolt.DistanceOnX.MeterToMM();
            DistanceOnY = bolt.DistanceOnY.MeterToMM();

            // Each connected GREX object is mapped back to Revit references through the storage
            // table. Objects with no stored references are skipped, and the new references are
            // appended to any already present.
            for (var i = 0; i < bolt.NbOfConnectedObjects; i++)
            {
                var member = bolt.get_ConnectedObject(i);
                if (member != null)
                {
                    var references = StorageTableUtils.GetReferences(member.ID);
                    if (references.Count != 0)
                        ConnectedElementIds.AddRange(references);
                }
            }
            // Reports success whatever the connected-object lookup found.
            return true;
        }

        public override bool SetFromRevit(Document doc, Reference reference)
        {
            base.SetFromRevit(doc, reference);

            var success = false;
            using (var tr = new FabricationTransaction(doc, true, BIMConnectResManager.GetString("R194")))
            {
                var fo = SteelUtils.GetFilerObject(doc, reference);
                // success becomes true only when the reference resolves to a filer object;
                // otherwise every property keeps its earlier value.
                if (fo != null)
                {
                    success = true;
                    var screw = fo as ScrewBoltPattern;
                    CS = screw.CS;
                    Standard = screw.Standard;
                    Assembly = screw.BoltAssembly;
                    Grade = screw.Grade;
                    Diameter = screw.ScrewDiameter;
                    Length = screw.ScrewLength;
                    AssemblyLocation = screw.AssemblyLocation == AtomicElement.eAssemblyLocation.kSecondAssembly ? ePlaceOfAssembly.eFactory : ePlaceOfAssembly.eSite;

                    // A countable pattern contributes a single origin at its centre, plus its grid
                    // counts and spacings.
                    if (fo is CountableScrewBoltPattern) {
                        var matrix = fo as CountableScrewBoltPattern;
                        Origins.Add(screw.CenterPoint);
                        NumberOnX = matrix.Nx;
                        NumberOnY = matrix.Ny;
                        DistanceOnX = matrix.Dx;
                        DistanceOnY = matrix.Dy;
                    }
                    else if (fo is CircleScrewBoltPattern)
                    {
                        screw.GetMidpoints(out var points);
                        Origins.AddRange(points);
                    }

                    // Connections are gathered from both assembly locations. Union removes any id
                    // that appears in both lists.
                    screw.GetConnectedObjects(out var connected, AtomicElement.eAssemblyLocation.kSecondAssembly);
                    screw.GetConnectedObjects(out var connectedFirst, AtomicElement.eAssemblyLocation.kFirstAssembly);
                    var all = connected.Union(connectedFirst);
                    foreach (var id in all)
                    {
                        var obj = DatabaseManager.Open(id);
                        // Other bolt patterns and ids that fail to open are skipped. Only objects
                        // that map to a Revit reference are recorded.
                        if (obj != null && !(obj is ScrewBoltPattern))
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
