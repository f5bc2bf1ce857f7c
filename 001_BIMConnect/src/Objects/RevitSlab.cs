/*
 * Carries a slab's contour, thickness, offset, name, role and number between the exchange model
 * and Revit. Lengths are kept in feet here and in meters in the exchange slab. SetFromGTC or
 * SetFromRevit fill the properties. GetGTCObject writes them to a new exchange slab, and
 * CreateToRevit builds a Revit floor or foundation slab from them. A FeaturesManager carries the
 * slab's features along these paths, and a created floor's analytical projection is derived from
 * how offset and thickness place the slab against its contour.
 */
using System;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.FamilyMapping;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BIMConnect.Objects.Features;
using BIMConnect.Utils;
using ADVANCEEXCHANGEMODELLib16;

namespace BIMConnect.Objects
{
    public class RevitSlab : RevitObject
    {
        #region PRIVATE MEMBERS
        /// <summary>
        /// GetGTCObject and SetFromGTC each point it at their own exchange slab through a new
        /// SlabAdapter before using it.
        /// </summary>
        FeaturesManager<GREXSlab> _featManager;
        #endregion

        #region CONSTRUCTORS
        public RevitSlab()
        {
            Contour = new Polyline3d();
            Name = String.Empty;
            // Defaults in feet, the internal unit, until one of the Set methods overwrites them.
            Thickness = 0.2;
            Offset = 0.0;
            Role = "Standard";
            _featManager = new FeaturesManager<GREXSlab>();
        }
        #endregion

        #region PRIVATE METHODS

        /// <summary>
        /// CreateToRevit passes the contour's lowest z as dfBaseAltitude. The slab top is then at
        /// dfBaseAltitude + Offset + Thickness, the same value set as the floor's height above its
        /// level.
        /// </summary>
        void SetAlignmentMethodAndProjection(ref Autodesk.Revit.DB.Floor createdFloor, double dfBaseAltitude, UIApplication app)
        {
            //We set here a new enumerator on Analytical/APS elevation alignment
            Autodesk.Revit.DB.Structure.AnalyticalModel pAnalModel = createdFloor.GetAnalyticalModel();
            if (pAnalModel != null)
            {
                Parameter pParamAnalMethod = pAnalModel.get_Parameter(BuiltInParameter.STRUCTURAL_ANALYTICAL_MODEL_ALIGNMENT);
                if (pParamAnalMethod != null)
                    pParamAnalMethod.Set(1);
                Parameter pParamElevMethod = pAnalModel.get_Parameter(BuiltInParameter.STRUCTURAL_ANALYTICAL_PROJECT_FLOOR_PLANE);
                if (pParamElevMethod != null)
                {
                    // The three tests reduce to Offset + Thickness, Offset + Thickness/2 or Offset
                    // being zero, meaning the contour lies at the top, middle or bottom face.
                    // Example: Thickness 0.5 and Offset -0.25 put toff 0.25 above the base, toff -
                    // 0.25 equals it, so the center is picked.
                    double toff = dfBaseAltitude + Offset + Thickness;
                    if (RevitLinkUtils.ISEQUAL(toff, dfBaseAltitude))
                        pParamElevMethod.Set(new ElementId(-2)); //top of slab
                    else if (RevitLinkUtils.ISEQUAL(toff - Thickness / 2.0, dfBaseAltitude))
                        pParamElevMethod.Set(new ElementId(-3)); //center of slab
                    else if (RevitLinkUtils.ISEQUAL(toff - Thickness, dfBaseAltitude))
                        pParamElevMethod.Set(new ElementId(-4)); //bottom of slab
                    else
                    {
                        // Otherwise a level is looked up at the base altitude, and it is used only
                        // when its elevation matches that altitude within ISEQUAL.
                        var level = RevitLevels.GetRevitLevel(app, dfBaseAltitude, 0);
                        if (level != null)
                        {
                            if (RevitLinkUtils.ISEQUAL(level.ProjectElevation, dfBaseAltitude))
                            {
                                pParamElevMethod.Set(level.Id);
                            }
                            else
                            {
                                pParamElevMethod.Set(new ElementId(-1));//level datum is not similar to the BaseAltitude calculated
                            }   
                        }
                        else
                        {
                            pParamElevMethod.Set(new ElementId(-1));//level datum is not similar to the BaseAltitude calculated
                        }
                    }       
                    
                }
            }
        }
        #endregion
        #region PUBLIC METHODS
        public override IGREXObject GetGTCObject(GREXModel model)
        {
            GREXSlab gtcSlab = new GREXSlabClass();
            SetInfo(gtcSlab);
            RevitLevels.LevelsTable.TryGetValue(LevelId, out LevelStructure revitlevel);
            // When the level record has no exchange level, the level part of the folder falls back
            // to resource string R210. The folder reads R140/level/project name.
            var strLevel = (revitlevel.GTCLevel != null) ? revitlevel.GTCLevel.Name : BIMConnectResManager.GetString("R210");
            gtcSlab.Folder = BIMConnectResManager.GetString("R140") + @"/" + strLevel + @"/" + model.ProjectName;
            gtcSlab.Normal = Normal.ToGeometryVector();
            gtcSlab.Thickness = Thickness.FeetToMeter();
            gtcSlab.Offset = Offset.FeetToMeter();

            // Contour, thickness and offset are converted from feet to meters on the way out.
            gtcSlab.AddPolyline(Contour.FeetToMeter());
            gtcSlab.Role = Role;
            gtcSlab.Name = Name;
            gtcSlab.Number = Number;

            // The adapter must target this new slab before SaveToGTC so the features are written
            // onto it. The slab is added to the model last.
            _featManager.SetAdapter(new SlabAdapter(gtcSlab));
            _featManager.SaveToGTC(model);
            model.AddObject(gtcSlab);
            return gtcSlab;
        }

        public override bool SetFromGTC(IGREXObject grexObject)
        {
            base.SetFromGTC(grexObject);
            GREXSlab gtcSlab = (GREXSlab)grexObject;
            // Mirrors GetGTCObject: lengths come back from meters into feet, then the features are
            // read through an adapter on the incoming slab.
            Contour = gtcSlab.ToPolyline().MeterToFeet();
            Thickness = gtcSlab.Thickness.MeterToFeet();
            Name = gtcSlab.Name;
            Role = gtcSlab.Role;
            Offset = gtcSlab.Offset.MeterToFeet();
            Number = gtcSlab.Number;
            _featManager.SetAdapter(new SlabAdapter(gtcSlab));
            _featManager.SetFromGTC();
            return true;
        }

        public override bool SetFromRevit(Document doc, Reference reference)
        {
            base.SetFromRevit(doc, reference);
            var rvtElem = doc.GetElement(reference);
            if (rvtElem == null)
                return false;
            // Features are read before the cast below, with an identity transform.
            _featManager.SetFromRevit(doc, reference, Matrix3d.kIdentity);
            // The explicit cast throws if the element is not a Floor. Only a missing element
            // yields false.
            var floor = (Autodesk.Revit.DB.Floor)rvtElem;
            double offset = 0.0;
            // A null contour keeps the previous one. Offset is taken from the helper's ref value
            // in either case, starting from 0.
            var contour = RevitGeometryUtils.GetContourFromHostObject(rvtElem as HostObject, ref offset);
            if (contour != null)
                Contour = contour;
            Offset = offset;
            // Thickness comes from the floor type's default thickness, not from the instance. If
            // the parameter is missing, the previous Thickness stays.
            var param = floor.FloorType.get_Parameter(BuiltInParameter.FLOOR_ATTR_DEFAULT_THICKNESS_PARAM);
            if (param != null)
                Thickness = param.AsDouble();
            Name = floor.Name;
            param = rvtElem.get_Parameter(BuiltInParameter.ELEM_PARTITION_PARAM);
            if (param != null)
                Number = param.AsInteger();
            return true;
        }

        public override Autodesk.Revit.DB.Element CreateToRevit(UIApplication app, Autodesk.Revit.DB.Element element)
        {
            Autodesk.Revit.DB.Floor createdFloor = null;
            var activeDoc = app.getActiveDocument();
            try
            {
                var loop = Contour.ToCurveLoop().ToCurveArray();
                // An empty contour, no symbol or no level each return null before anything is
                // created.
                if (loop is null || loop.Size == 0)
                    return null;
                Contour.GetExtents(out var minp, out var maxp);
                var dfMinAlt = minp.z;
                var dfMaxAlt = maxp.z;


                var symbol = RevitSymbols.GetOrCreateSymbol<Autodesk.Revit.DB.FloorType>(app, this);
                if (symbol is null)
                    return null;
                var level = RevitLevels.GetRevitLevel(app, dfMinAlt, dfMaxAlt);
                if (level is null)
                    return null;
                // The symbol decides the kind of element, and only a foundation slab also takes
                // the contour normal.
                if(symbol.IsFoundationSlab)
                    createdFloor = activeDoc.Create.NewFoundationSlab(loop, symbol, level, true, Normal.ToXYZ());
                else createdFloor = activeDoc.Create.NewFloor(loop, symbol, level, true);
                if(createdFloor is null)
                    return null;
                activeDoc.Regenerate();
                // Sets the top of the floor above its level. Example: contour lowest z 10, level
                // elevation 8, Offset 0 and Thickness 1 give 10 - 8 + 0 + 1 = 3.
                createdFloor.get_Parameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM).Set(dfMinAlt - level.ProjectElevation + Offset + Thickness);
                createdFloor.get_Parameter(BuiltInParameter.ELEM_PARTITION_PARAM).Set(Number);

                // Projection is set after the height so it matches the placement just chosen.
                // Features are then created on the new floor.
                SetAlignmentMethodAndProjection(ref createdFloor, dfMinAlt, app);
                _featManager.CreateToRevit(activeDoc, new Reference(createdFloor));
            }
            catch (Exception)
            {
                // A floor that failed part way is removed, so the failure is reported and nothing
                // half-made stays.
                if (createdFloor != null)
                    activeDoc.Delete(createdFloor.Id);
                return null;
            }
            return createdFloor;
        }

        public override SyncObjectType SyncType => SyncObjectType.Slab;

        #endregion

        #region PROPERTIES

        public Polyline3d Contour { get; set; }
        public string Role { get; set; }
        public string Name { get; set; }
        public double Thickness { get; set; }
        public double Offset { get; set; }


        /// <summary>
        /// Derived from the contour on each read, so it follows any change to Contour.
        /// </summary>
        public Vector3d Normal => Contour.Normal;

        public int Number { get; set; }
        #endregion

    }

}
