/*
 * Carries an anchor bolt pattern between Advance Steel AnchorPattern objects in a Revit document
 * and GREX exchange model objects. SetFromRevit and SetFromGTC fill the public properties from one
 * side, and CreateToRevit and GetGTCObject write them out to the other. Lengths pass through
 * MMToMeter when written to GREX and through MeterToMM when read back. The two private
 * GetOrientation overloads translate between the two orientation enumerations in each direction.
 */
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.AdvanceSteel.Arrangement;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.CADLink.Database;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modelling;
using BIMConnect.ExtensibleStorage;
using BIMConnect.Utils;
using Autodesk.FamilyMapping;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Steel;
using Autodesk.Revit.UI;
using RvtDwgAddon;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BIMConnect.Objects
{
    /// <summary>
    /// Holds one anchor pattern's settings, its connected element references, and the point and
    /// vector lists read from Revit, all as public properties shared by the four conversion
    /// methods.
    /// </summary>
    public class RevitAnchor : RevitObject
    {
        /// <summary>
        /// Lists start empty rather than null, so the Add, AddRange and foreach calls in the other
        /// methods need no null checks. Both counts start at 1, which is one bolt in each
        /// direction.
        /// </summary>
        public RevitAnchor() : base()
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
            AssemblyLocation = ePlaceOfAssembly.eSite;
            Orientation = eOrientationType.OrientationIndividual;
            Origins = new List<Point3d>();
            Locations = new List<Point3d>();
            OrientationVectors = new List<Vector3d>();
        }

        public override SyncObjectType SyncType
        {
            get
            {
                return SyncObjectType.Anchor;
            }
        }

        /// <summary>
        /// Builds a new AnchorPattern from the properties inside a fabrication transaction and
        /// connects it to the referenced elements. After the commit, it returns the Revit element
        /// found through the pattern's unique id.
        /// </summary>
        public override Element CreateToRevit(UIApplication app, Element element)
        {
            Autodesk.Revit.DB.Document doc = RevitLinkUtils.getActiveDocument(app);
            Guid uniqueId = Guid.Empty;
            using (FabricationTransaction trans = new FabricationTransaction(doc, false, BIMConnectResManager.GetString("R205"), true))
            {
                // calculate the extent of the anchor bolt pattern around its origin
                Point3d origin;
                Vector3d xAxis, yAxis, zAxis;
                CS.GetCoordSystem(out origin, out xAxis, out yAxis, out zAxis);
                // With fewer than three bolts the extent is one spacing, otherwise it is (count -
                // 1) * spacing. For example, NumberOnX = 4 and DistanceOnX = 100 give dx = 300,
                // and NumberOnX = 2 gives dx = 100.
                double dx = NumberOnX < 3 ? DistanceOnX : (NumberOnX - 1) * DistanceOnX;
                double dy = NumberOnY < 3 ? DistanceOnY : (NumberOnY - 1) * DistanceOnY;

                Point3d high_left_rear = new Point3d(origin); // high left retaining point 
                Point3d low_right_front = new Point3d(origin); // low right front retaining point

                // The two corners sit half the extent either side of the CS origin, along world x
                // and y rather than the CS axes. For dx = 300 they are at origin.x - 150 and
                // origin.x + 150.
                high_left_rear.x = high_left_rear.x - dx / 2;
                high_left_rear.y = high_left_rear.y - dy / 2;
                low_right_front.x = low_right_front.x + dx / 2;
                low_right_front.y = low_right_front.y + dy / 2;

                // The pattern is built with world X and Y axes and written to the database first.
                // Its coordinate system and the remaining settings are then assigned on the stored
                // object.
                AnchorPattern anchorPattern = new AnchorPattern(high_left_rear, low_right_front, Vector3d.kXAxis, Vector3d.kYAxis);
                anchorPattern.WriteToDb();
                anchorPattern.ArrangerType = Arranger.eArrangerType.AT_Individual;
                anchorPattern.SetCS(CS);
                anchorPattern.Standard = Standard;
                anchorPattern.BoltAssembly = Assembly;
                anchorPattern.Grade = Grade;
                anchorPattern.ScrewDiameter = Diameter;
                anchorPattern.ScrewLength = Length;
                anchorPattern.Nx = NumberOnX;
                anchorPattern.Ny = NumberOnY;
                anchorPattern.Dx = DistanceOnX;
                anchorPattern.Dy = DistanceOnY;
                // Converts the exchange orientation to the AnchorPattern enumeration through the
                // overload that takes eOrientationType.
                anchorPattern.OrientationType = GetOrientation(Orientation);
                anchorPattern.Coating = Coating;
                anchorPattern.Assembly = Phase;
                anchorPattern.Note = PostIt;
                anchorPattern.Role = JointTransferID;

                // The HashSet drops duplicates when two references yield the same fabrication
                // object, so each member is connected once.
                HashSet<FilerObject> members = new HashSet<FilerObject>(SteelUtils.AddFabricationInformationForRevitElements(doc, ConnectedElementIds));
                anchorPattern.Connect(members, AssemblyLocation == ePlaceOfAssembly.eFactory ? Autodesk.AdvanceSteel.ConstructionTypes.AtomicElement.eAssemblyLocation.kFactory : Autodesk.AdvanceSteel.ConstructionTypes.AtomicElement.eAssemblyLocation.kSite);
                anchorPattern.Role = JointTransferID;
                // The unique id is read before the transaction ends because the Revit element is
                // looked up only after the using block closes.
                uniqueId = anchorPattern.GetUniqueId();
                trans.Commit();
            }
            return SteelUtils.GetElement(doc, uniqueId);
        }

        /// <summary>
        /// Writes one GREX anchor pattern per entry in Origins and adds each one to the model.
        /// Every copy gets the same settings, locations, orientation vectors and connected members.
        /// It returns only the last object created, or null when Origins is empty.
        /// </summary>
        public override IGREXObject GetGTCObject(GREXModel model)
        {
            Point3d origin;
            Vector3d xAxis, yAxis, zAxis;
            CS.GetCoordSystem(out origin, out xAxis, out yAxis, out zAxis);
            GREXAnchorPatternClass anchor = null;
            foreach (Point3d loc in Origins)
            {
                Matrix3d cs = new Matrix3d();
                // Each copy keeps the axes of CS but is moved to its own origin. The origin read
                // from CS is not used here.
                cs.SetCoordSystem(loc, xAxis, yAxis, zAxis);
                anchor = new GREXAnchorPatternClass();
                SetInfo(anchor);
                anchor.CoordinateSystem = cs.MMToMeter().ToCoordinateSystem();
                anchor.AnchorType = this.Standard;
                anchor.AnchorSet = this.Assembly;
                anchor.Material = this.Grade;
                anchor.Diameter = this.Diameter.MMToMeter();
                anchor.Length = this.Length.MMToMeter();
                anchor.PlaceOfAssembly = this.AssemblyLocation;
                anchor.NumberOnX = this.NumberOnX;
                anchor.NumberOnY = this.NumberOnY;
                anchor.DistanceOnX = this.DistanceOnX.MMToMeter();
                anchor.DistanceOnY = this.DistanceOnY.MMToMeter();
                anchor.Orientation = this.Orientation;

                // Locations are converted to meters. Orientation vectors are passed through
                // unscaled, since they are directions.
                foreach (Point3d p in Locations)
                    anchor.AddLocation(p.MMToMeter().ToGeometryPoint());

                foreach (Vector3d v in OrientationVectors)
                    anchor.AddOrientationVector(v.ToGeometryVector());

                // The connected members are resolved again for every origin, so each GREX copy
                // references the same members.
                var members = ConnectedElementIds.GetConnectedMembers(model);
                foreach (IGREXMember m in members)
                {
                    anchor.AddConnectedObject(m);
                }

                model.AddObject(anchor);
            }

            return anchor;
        }

        /// <summary>
        /// Expects a GREXAnchorPattern. Any other type makes the cast yield null, and the next line
        /// then throws. It does not fill Origins, Locations or OrientationVectors. Connected
        /// references are appended to the list, and the method always returns true.
        /// </summary>
        public override bool SetFromGTC(IGREXObject grexObject)
        {
            base.SetFromGTC(grexObject);

            GREXAnchorPattern anchor = grexObject as GREXAnchorPattern;
            this.CS = anchor.CoordinateSystem.ToMatrix3d().MeterToMM();
            this.Standard = anchor.AnchorType;
            this.Assembly = anchor.AnchorSet;
            this.Grade = anchor.Material;
            this.Diameter = anchor.Diameter.MeterToMM();
            this.Length = anchor.Length.MeterToMM();
            this.AssemblyLocation = anchor.PlaceOfAssembly;
            this.NumberOnX = anchor.NumberOnX;
            this.NumberOnY = anchor.NumberOnY;
            this.DistanceOnX = anchor.DistanceOnX.MeterToMM();
            this.DistanceOnY = anchor.DistanceOnY.MeterToMM();
            this.Orientation = anchor.Orientation;
            for (int i = 0; i < anchor.NbOfConnectedObjects; i++)
            {
                IGREXMember member = anchor.get_ConnectedObject(i);
                if (member != null)
                {
                    // Members are mapped back to Revit references through the storage table by
                    // their ID. A member with no stored references adds nothing.
                    List<Reference> references = StorageTableUtils.GetReferences(member.ID);
                    if (references.Count > 0)
                        ConnectedElementIds.AddRange(references);
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the AnchorPattern behind the reference inside a fabrication transaction. It
        /// returns false only when no filer object is found, and it expects that object to be an
        /// AnchorPattern. All list properties are appended to, so a second call adds the same
        /// entries again.
        /// </summary>
        public override bool SetFromRevit(Autodesk.Revit.DB.Document doc, Autodesk.Revit.DB.Reference reference)
        {
            base.SetFromRevit(doc, reference);

            bool isOK = false;
            using (FabricationTransaction trans = new FabricationTransaction(doc, true, BIMConnectResManager.GetString("R206")))
            {
                var ab = SteelUtils.GetFilerObject(doc, reference);
                if (ab != null)
                {
                    isOK = true;
                    AnchorPattern pattern = ab as AnchorPattern;
                    CS = pattern.CS;
                    Standard = pattern.Standard;
                    Assembly = pattern.BoltAssembly;
                    Grade = pattern.Grade;
                    Diameter = pattern.ScrewDiameter;
                    Length = pattern.ScrewLength;
                    // kSite becomes eSite and anything else eFactory; CreateToRevit sends eFactory
                    // to kFactory and the rest to kSite.
                    AssemblyLocation = pattern.AssemblyLocation == AtomicElement.eAssemblyLocation.kSite ? ePlaceOfAssembly.eSite : ePlaceOfAssembly.eFactory;
                    Orientation = GetOrientation(pattern.OrientationType);

                    // Each midpoint adds one orientation vector and one location, so Locations and
                    // OrientationVectors stay index-aligned.
                    Point3d[] mids;
                    pattern.GetMidpoints(out mids);
                    foreach (Point3d m in mids)
                        OrientationVectors.Add(pattern.GetOrientationVector(m));

                    Locations.AddRange(mids);

                    // A line arranger turns every midpoint into an origin, so three midpoints
                    // later yield three GREX objects, each carrying all three locations. Any other
                    // arranger stores only the center point with its grid counts and spacings. The
                    // line case leaves the counts and spacings unchanged.
                    if (pattern.ArrangerType == Arranger.eArrangerType.AT_Line)
                        Origins.AddRange(mids);
                    else
                    {
                        Origins.Add(pattern.CenterPoint);
                        NumberOnX = pattern.Nx;
                        NumberOnY = pattern.Ny;
                        DistanceOnX = pattern.Dx;
                        DistanceOnY = pattern.Dy;
                    }

                    IEnumerable<ObjectId> connectedFactoryObjects;
                    IEnumerable<ObjectId> connectedSiteOblects;
                    // Site and factory connections are merged with Union, which removes duplicate
                    // ids. Other anchor patterns, and objects with no Revit reference, are not
                    // added.
                    pattern.GetConnectedObjects(out connectedSiteOblects, AtomicElement.eAssemblyLocation.kSite);
                    pattern.GetConnectedObjects(out connectedFactoryObjects, AtomicElement.eAssemblyLocation.kFactory);
                    foreach (var id in connectedSiteOblects.Union(connectedFactoryObjects))
                    {
                        FilerObject cn = DatabaseManager.Open(id);
                        if (cn != null && !(cn is AnchorPattern))
                        {
                            var reference2 = SteelElementProperties.GetReference(doc, cn.GetUniqueId());
                            if (reference2 != null)
                                ConnectedElementIds.Add(reference2);
                        }
                    }
                }
            }

            return isOK;
        }

        /// <summary>
        /// Revit references of the members the pattern is connected to. CreateToRevit turns them
        /// into fabrication objects, and GetGTCObject turns them into GREX members.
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
        /// One origin per GREX object that GetGTCObject writes.
        /// </summary>
        public List<Point3d> Origins { get; set; }

        /// <summary>
        /// Bolt positions read from the pattern's midpoints. They are written to every GREX copy.
        /// </summary>
        public List<Point3d> Locations { get; set; }

        public ePlaceOfAssembly AssemblyLocation { get; set; }

        public eOrientationType Orientation { get; set; }

        public List<Vector3d> OrientationVectors { get; set; }

        /// <summary>
        /// Maps each of the seven AnchorPattern orientations to its exchange value. Any value
        /// outside these cases falls back to OrientationIndividual.
        /// </summary>
        private eOrientationType GetOrientation(AnchorPattern.eOrientationType eo)
        {
            eOrientationType type = eOrientationType.OrientationIndividual;
            switch (eo)
            {
                case AnchorPattern.eOrientationType.kAllOpening:
                    type = eOrientationType.OrientationAllOpening;
                    break;

                case AnchorPattern.eOrientationType.kHorizontal:
                    type = eOrientationType.OrientationHorizontal;
                    break;

                case AnchorPattern.eOrientationType.kOpeningRight:
                    type = eOrientationType.OrientationHorzOpeningRight;
                    break;

                case AnchorPattern.eOrientationType.kOpeningLeft:
                    type = eOrientationType.OrientationHorzOpeningleft;
                    break;

                case AnchorPattern.eOrientationType.kOpeningUp:
                    type = eOrientationType.OrientationVertOpeningUp;
                    break;

                case AnchorPattern.eOrientationType.kIndividual:
                    type = eOrientationType.OrientationIndividual;
                    break;

                case AnchorPattern.eOrientationType.kVertical:
                    type = eOrientationType.OrientationVertical;
                    break;
            }
            return type;
        }

        /// <summary>
        /// Reverse of the overload above. Any exchange value outside the seven cases falls back to
        /// kIndividual.
        /// </summary>
        private AnchorPattern.eOrientationType GetOrientation(eOrientationType orientation)
        {
            AnchorPattern.eOrientationType eo = AnchorPattern.eOrientationType.kIndividual;
            switch (orientation)
            {
                case eOrientationType.OrientationAllOpening:
                    eo = AnchorPattern.eOrientationType.kAllOpening;
                    break;

                case eOrientationType.OrientationHorizontal:
                    eo = AnchorPattern.eOrientationType.kHorizontal;
                    break;

                case eOrientationType.OrientationHorzOpeningRight:
                    eo = AnchorPattern.eOrientationType.kOpeningRight;
                    break;

                case eOrientationType.OrientationHorzOpeningleft:
                    eo = AnchorPattern.eOrientationType.kOpeningLeft;
                    break;

                case eOrientationType.OrientationVertOpeningUp:
                    eo = AnchorPattern.eOrientationType.kOpeningUp;
                    break;

                case eOrientationType.OrientationIndividual:
                    eo = AnchorPattern.eOrientationType.kIndividual;
                    break;

                case eOrientationType.OrientationVertical:
                    eo = AnchorPattern.eOrientationType.kVertical;
                    break;
            }
            return eo;
        }
    }
}
