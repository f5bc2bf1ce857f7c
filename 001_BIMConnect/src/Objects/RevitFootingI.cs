/*
 * Maps an isolated footing between a placed Revit family instance and the exchange model's footing
 * object. The shared state is the size (Length, Width, Height), the plan rotation Angle and the
 * insertion Origin, and the constructor seeds 0.8 × 0.8 × 0.4 with zero angle. SetFromRevit reads
 * that state from an instance, converting feet to meters. GetGTCObject writes it into a new
 * exchange footing, filed under a folder built from the level and project name, and adds that
 * footing to the model. SetFromGTC reads an exchange footing back, converting meters to feet, and
 * CreateToRevit places a footing instance from the state and then sets its offset, material and
 * rotation.
 */
using Autodesk.FamilyMapping;
using Autodesk.FamilyMapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BIMConnect.Utils;
using GRExchange = ADVANCEEXCHANGEMODELLib16;
using System;

namespace BIMConnect.Objects
{
    public class RevitFootingI : RevitObject
    {
        public RevitFootingI() : base()
        {   
            this.Length = 0.8;
            this.Width = 0.8;
            this.Height = 0.4;
            this.Angle = 0.0;
            this.Origin = new XYZ();
        }

        #region Sync
        /// <summary>
        /// Values go into the exchange object as stored, with no unit conversion here.
        /// </summary>
        public override GRExchange.IGREXObject GetGTCObject(GRExchange.GREXModel model)
        {
            GRExchange.GREXFootingI grexFootingI = new GRExchange.GREXFootingIClass();

            //Info
            this.SetInfo(grexFootingI);

            LevelStructure levelStructure;
            // TryGetValue leaves levelStructure null for an unknown LevelId, so the folder falls
            // back to resource string R210 rather than throwing.
            RevitLevels.LevelsTable.TryGetValue(this.LevelId, out levelStructure);
            string bimLevel = levelStructure != null && levelStructure.GTCLevel != null ? levelStructure.GTCLevel.Name : BIMConnectResManager.GetString("R210");

            // The folder path is built as R138, then the level name, then the project name,
            // separated by slashes.
            grexFootingI.Folder = BIMConnectResManager.GetString("R138") + "/" + bimLevel + "/" + model.ProjectName;

            //Dimension
            grexFootingI.put_Volume(this.Width, this.Length, this.Height);
            grexFootingI.Origin = this.Origin.ToGeometryPoint();
            grexFootingI.Angle = this.Angle;

            //Add GTC Obj
            model.AddObject(grexFootingI);

            return grexFootingI;
        }

        public override bool SetFromGTC(GRExchange.IGREXObject grexObject)
        {
            base.SetFromGTC(grexObject);

            // The cast throws InvalidCastException when the object is not a GREXFootingI.
            GRExchange.GREXFootingI grexFootingI = (GRExchange.GREXFootingI)grexObject;

            //Dimension
            double width, length, height;
            // The out order width, length, height matches the put_Volume call in GetGTCObject, so
            // the values round-trip to the same properties.
            grexFootingI.get_Volume(out width, out length, out height);
            // Update from Meter to Foot
            this.Length = length.MeterToFeet();
            this.Width = width.MeterToFeet();
            this.Height = height.MeterToFeet();

            this.Origin = grexFootingI.Origin.ToXYZ().MeterToFeet();
            // Angle is copied as is; only the lengths and the origin are converted.
            this.Angle = grexFootingI.Angle;

            return true;
        }
        #endregion

        #region Revit
        public override bool SetFromRevit(Document doc, Autodesk.Revit.DB.Reference reference)
        {
            base.SetFromRevit(doc, reference);

            Element element = doc.GetElement(reference);
            if (element == null) return false;
            // The cast throws when the referenced element is not a FamilyInstance.
            FamilyInstance elementIns = (FamilyInstance)element;

            //Length
            Parameter param = null;
            // The type parameter is tried first, and the instance parameter is used only when the
            // type has none.
            param = elementIns.Symbol.get_Parameter(BuiltInParameter.STRUCTURAL_FOUNDATION_WIDTH);
            if (param == null)
                param = elementIns.get_Parameter(BuiltInParameter.STRUCTURAL_FOUNDATION_WIDTH);
            this.Length = param.GetParameterValue<double>().FeetToMeter();

            //Width
            param = elementIns.Symbol.get_Parameter(BuiltInParameter.STRUCTURAL_FOUNDATION_LENGTH);
            if (param == null)
                param = elementIns.get_Parameter(BuiltInParameter.STRUCTURAL_FOUNDATION_LENGTH);
            this.Width = param.GetParameterValue<double>().FeetToMeter();

            // Thickness is looked up by name, on the instance first and then on its type.
            param = RevitLinkUtils.ParameterByName(elementIns, "Thickness");
            if (param == null)
            {
                param = RevitLinkUtils.ParameterByName(elementIns.Symbol, "Thickness");
            }
            if (param == null)
            {
                // With no Thickness, height is computed volume divided by plan area. For example,
                // 0.64 m³ over 1.6 × 0.8 = 1.28 m² gives 0.5 m. The zero checks prevent division
                // by zero, and in that case Height keeps its earlier value.
                param = elementIns.get_Parameter(BuiltInParameter.HOST_VOLUME_COMPUTED);
                double footingVol = param.GetParameterValue<double>().FeetCubeToMeterCube();
                if (!RevitLinkUtils.ISEQUAL(this.Length, 0) && !RevitLinkUtils.ISEQUAL(this.Width, 0) && !RevitLinkUtils.ISEQUAL(footingVol, 0))
                    this.Height = footingVol / (this.Length * this.Width);
            }
            else
            {
                this.Height = param.GetParameterValue<double>().FeetToMeter();
            }

            //Default Value
            if (RevitLinkUtils.ISEQUAL(this.Length, 0)) this.Length = 0.8;
            // Readings of zero fall back to the same sizes the constructor seeds.
            if (RevitLinkUtils.ISEQUAL(this.Width, 0)) this.Width = 0.8;
            if (RevitLinkUtils.ISEQUAL(this.Height, 0)) this.Height = 0.4;

            //Origin
            this.Origin = GetOrigin(elementIns).FeetToMeter();

            //Angle
            if (elementIns.Location != null && elementIns.Location is LocationPoint)
            {
                // Rotation is the instance's turn about its location point, in radians.
                this.Angle = (elementIns.Location as LocationPoint).Rotation;
            }

            return true;
        }

        public override Autodesk.Revit.DB.Element CreateToRevit(UIApplication app, Autodesk.Revit.DB.Element element)
        {
            Document doc = RevitLinkUtils.getActiveDocument(app);

            //Get Level from Level Name
            Autodesk.Revit.DB.Level level = null;
            // A level found by LevelId wins. Otherwise the level is picked from the origin's Z
            // elevation.
            LevelStructure levelStructure = RevitLevels.GetLevelByName(this.LevelId);
            if (levelStructure != null)
            {
                level = levelStructure.RevitLevel as Level;
            }
            else
            {
                level = RevitLevels.GetRevitLevel(app, this.Origin.Z);
            }

            //Component(GetOrCreateSymbol)
            FamilySymbol fs = RevitSymbols.GetOrCreateSymbol<FamilySymbol>(app, this);
            if (fs == null) return null;
            // An inactive symbol is activated before placement, since Revit needs an active symbol
            // to place an instance.
            if (!fs.IsActive) fs.Activate();
            // Origin is passed exactly as stored. Offset and rotation are applied only after the
            // instance exists.
            FamilyInstance fi = doc.Create.NewFamilyInstance(this.Origin, fs, level, StructuralType.Footing);
            if (fi == null) return null;

            //Offset(Elevation)
            SetOffset(fi, level);

            //Material
            SetMaterial(fi);

            //Angle
            SetAngle(fi);

            return fi;
        }
        #endregion

        #region Property
        public override Autodesk.FamilyMapping.SyncObjectType SyncType { get { return SyncObjectType.IsolatedFooting; } }

        public double Length { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Angle { get; set; }
        public XYZ Origin { get; set; }
        #endregion

        #region Util func
        /// <summary>
        /// Starts from the location point. If the point lies outside the bounding box in plan, X
        /// and Y move to the box centre and Z is kept. If Z then lies outside the box's height
        /// range, it snaps to the box top.
        /// </summary>
        private XYZ GetOrigin(FamilyInstance element)
        {
            //Origin
            XYZ origin = new XYZ();
            Location location = element.Location;
            if (location == null) return origin;

            //Case Location => LocationPoint
            if (location is LocationPoint)
                origin = (location as LocationPoint).Point;

            // The bounding box is taken in the active view of the active document, not in a view
            // tied to the element's document.
            View view = RevitLinkUtils.App.ActiveUIDocument.Document.ActiveView;           
            BoundingBoxXYZ Bbox = element.get_BoundingBox(view);
            if (Bbox == null) return origin;

            if (RevitLinkUtils.ISSMALLER(origin.X, Bbox.Min.X) || RevitLinkUtils.ISSMALLER(Bbox.Max.X, origin.X) ||
                RevitLinkUtils.ISSMALLER(origin.Y, Bbox.Min.Y) || RevitLinkUtils.ISSMALLER(Bbox.Max.Y, origin.Y))
            {
                double zValue = origin.Z;
                origin = RevitLinkUtils.GetMidPoint(Bbox.Min, Bbox.Max);
                origin = new XYZ(origin.X, origin.Y, zValue);
            }

            double panelTop = Bbox.Max.Z; // maximum height is the top
            double panelBottom = Bbox.Min.Z; // minimum height is the bottom

            // For example, with the box spanning Z 0 to 1.2 and the origin at Z 3, the origin
            // becomes Z 1.2.
            if (origin.Z > panelTop || origin.Z < panelBottom)
            {
                origin = new XYZ(origin.X, origin.Y, panelTop);
            }
            return origin;
        }

        /// <summary>
        /// Writes Origin.Z minus the level's project elevation as the free host offset. For
        /// example, 10.0 − 8.5 gives 1.5. Nothing is written when the element or the level is null.
        /// </summary>
        private void SetOffset(FamilyInstance element, Level level)
        {
            Parameter param = null;
            if (element != null && level != null)
            {
                double levelElevation = level.ProjectElevation;
                param = element.get_Parameter(BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM);
                ParameterUtils.SetParameterValue<double>(ref param, this.Origin.Z - levelElevation);
            }
        }

        private void SetAngle(FamilyInstance element)
        {
            double rotationAngle = 0.0;
            // An instance facing +Y gets a quarter turn of π/2 first. For example, with Angle 0.3
            // the total is about 1.8708.
            if (element.FacingOrientation.IsAlmostEqualTo(XYZ.BasisY)) rotationAngle = Math.PI / 2.0;
            // The footing's own angle is added to that turn.
            rotationAngle = rotationAngle + this.Angle;

            // A null Location casts to null and skips rotation, but a non-point Location makes the
            // cast throw.
            LocationPoint location = (LocationPoint)element.Location;
            if (location != null && !RevitLinkUtils.ISEQUAL(rotationAngle, 0))
            {
                // The rotation axis is vertical through Origin, so the footing turns in plan about
                // its insertion point.
                Line rotationAxis = Line.CreateUnbound(this.Origin, XYZ.BasisZ);
                if (rotationAxis != null) location.Rotate(rotationAxis, rotationAngle);
            }
        }
        #endregion
    }
}
