/*
 * Moves a steel plate between an exchange-model plate object and Revit, in both directions.
 * SetFromGTC reads an exchange plate into millimetre geometry: normal, a plate coordinate system
 * shifted by the offset, the outer contour, cut-outs and holes. It also records the raw exchange
 * values for extensible storage. CreateToRevit then either places an adaptive component at the
 * contour vertices or generates and loads a one-off extrusion family, and adds cut-out and hole
 * void instances, the material and the stored data. SetFromRevit and GetGTCObject run the reverse
 * path. All steps share the private geometry fields, so the order in which they are set matters.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Autodesk.Revit.Creation;
using BIMConnect.Utils;

namespace BIMConnect.Objects
{
    public class RevitPlateObsolete : RevitObject
    {
        /// <summary>
        /// Template used only for non-adaptive plates; GetFamilyPath looks for it in the English_I
        /// folder beside the current family template folder.
        /// </summary>
        public const string ImperialFamilyTemplate = "Structural Framing - Complex and Trusses.rft";
        /// <summary>
        /// Prefix for plate family names; adaptive plates append the vertex count (plate_4),
        /// generated plates append the exchange ID.
        /// </summary>
        public const string FamilyPlate = "plate_";
        /// <summary>
        /// Prefix for void cut-out families, followed by the contour vertex count, e.g. void_4.rfa.
        /// </summary>
        public const string FamilyFeature = "void_";
        public const string ParamThickness = "thickness";
        public const string ParamMaterial = "Structural Material";
        /// <summary>
        /// Symbol name that marks a round-hole void family; it decides whether a cutting void is
        /// read back as a hole or as a cut-out.
        /// </summary>
        public const string HoleFamilyName = "hole";
        public const string ParamHoleRadius = "radius";
        public const string PlateSchemaName = "ASPlate";

        /// <summary>
        /// Holds millimetres after SetFromGTC and is converted with MMToFeet when written to Revit;
        /// SetFromRevit stores the parameter value converted from feet to meters.
        /// </summary>
        double _thickness;
        /// <summary>
        /// Offset along the normal, in millimetres; SetFromGTC folds it into _CS and SetFromRevit
        /// subtracts it from the read-back contour.
        /// </summary>
        double _offset;
        /// <summary>
        /// Exchange object ID, used only to name the generated family in CreatePlateOnTheFly.
        /// </summary>
        long _id;
        /// <summary>
        /// True when the plate is or becomes an adaptive component (at most 10 straight-edged
        /// vertices). When false, the plate is built as a generated extrusion family and exported
        /// from stored data.
        /// </summary>
        bool _isAdaptive;

        Autodesk.AdvanceSteel.Geometry.Vector3d _normal;
        /// <summary>
        /// Plate frame: origin at the first contour point, X toward the second point, Z along
        /// _normal. GetAugPolygonFromGTCElement, GetHoles, CreateExtrusion and
        /// FillExtensibleStorageData all read it, so it must be set before them.
        /// </summary>
        Autodesk.AdvanceSteel.Geometry.Matrix3d _CS;
        Autodesk.AdvanceSteel.Geometry.Polyline3d _outerContour;
        List<Autodesk.AdvanceSteel.Geometry.Polyline3d> _innerContours;
        /// <summary>
        /// Cut-out contours in model millimetres; GetHoles also adds one circular contour per hole
        /// location here.
        /// </summary>
        List<BIMConnect.Objects.Features.RevitCutOut> _features;
        /// <summary>
        /// One round hole per exchange hole, each possibly with several locations.
        /// </summary>
        List<BIMConnect.Objects.Features.RevitHole> _holes;
        /// <summary>
        /// Raw exchange-unit copy of the plate; it stays null until SetFromGTC fills it or
        /// SetFromRevit reads it from the element.
        /// </summary>
        BIMConnect.Utils.ExensibleStoragePlateData _plateData;

        /// <summary>
        /// Defaults: 10 mm thick, no offset, empty geometry, adaptive and no stored data. A plate
        /// built this way exports through the adaptive branch of GetGTCObject with no points.
        /// </summary>
        public RevitPlateObsolete() : base()
        {
            _thickness = 10.0f;
            _offset = 0.0f;

            _normal = new Autodesk.AdvanceSteel.Geometry.Vector3d();
            _CS = new Autodesk.AdvanceSteel.Geometry.Matrix3d();
            _outerContour = new Autodesk.AdvanceSteel.Geometry.Polyline3d();
            _innerContours = new List<Autodesk.AdvanceSteel.Geometry.Polyline3d>();
            _features = new List<BIMConnect.Objects.Features.RevitCutOut>();
            _id = 0;
            _holes = new List<BIMConnect.Objects.Features.RevitHole>();
            _plateData = null;

            this._isAdaptive = true;
        }

        /// <summary>
        /// Builds the exchange plate from this object and registers it, with its cut-outs and
        /// holes, in the model. With a null model the empty plate is returned without being
        /// registered; a non-adaptive plate without stored data gives null.
        /// </summary>
        public override ADVANCEEXCHANGEMODELLib16.IGREXObject GetGTCObject(ADVANCEEXCHANGEMODELLib16.GREXModel model)
        {
            ADVANCEEXCHANGEMODELLib16.GREXPlate grexPlate = new ADVANCEEXCHANGEMODELLib16.GREXPlateClass();
            if (model == null)
                return grexPlate;

            if (_isAdaptive)
            {
                // Thickness and normal are copied as held; the offset is converted from
                // millimetres to meters (5 mm gives 0.005).
                grexPlate.Thickness = _thickness;
                grexPlate.Normal = _normal.ToGeometryVector();
                grexPlate.Offset = _offset / 1000.0f;
                // Segment i runs from vertex i to vertex (i+1) mod count, so with 4 vertices the
                // last bulge describes the closing edge from vertex 3 back to vertex 0.
                for (int i = 0; i < _outerContour.VertexCount; i++)
                {
                    Autodesk.AdvanceSteel.Geometry.Point3d p1 = _outerContour.Vertices[i];
                    Autodesk.AdvanceSteel.Geometry.Point3d p2 = _outerContour.Vertices[(i + 1) % _outerContour.VertexCount];
                    double bulge = _outerContour.VertexInformation[i].GetBulge(p1, p2, _normal);

                    grexPlate.AddPoint(p1.MMToMeter().ToGeometryPoint());
                    grexPlate.AddBulge(bulge);            
                }
            }
            else
            {
                // Non-adaptive plates are not read back from Revit geometry. They are rebuilt from
                // the data stored on the element; without it there is nothing to export.
                if (_plateData == null)
                    return null;
                // Also resets _normal from the stored data, which GetPlateCS below needs for its Y
                // and Z axes.
                FillGTCPlateFromExtensibleStorage(ref grexPlate, ref model);
            }

            // Material lookup by key; when no entry exists, the plate keeps whatever material the
            // exchange class defaults to.
            BIMConnect.Utils.MaterialStructure grMaterial = BIMConnect.Utils.RevitMaterials.GetByKey(this.MaterialId);
            if (grMaterial != null)
            {
                grexPlate.Material = grMaterial.GTCMaterial;
            }

            // Recomputed from the points just written to the exchange plate, so for the adaptive
            // branch the frame is in meters. Its inverse maps model positions into plate-local
            // ones.
            _CS = GetPlateCS(grexPlate);       

            Autodesk.AdvanceSteel.Geometry.Matrix3d tMatrix = _CS.GetInverse();
            // Each cut-out contour gets a frame in model meters from GetGREXContourFromFeature.
            // That frame is moved into the plate frame, given an exchange ID, added to the model
            // and then attached to the plate.
            foreach (BIMConnect.Objects.Features.RevitCutOut feature in _features)
            {
                ADVANCEEXCHANGEMODELLib16.GREXContour gContour = GetGREXContourFromFeature(feature);
                //move contours and holes in the plate cs
                if (gContour != null)
                {
                    gContour.CoordinateSystem = gContour.CoordinateSystem.TransformBy(tMatrix);
                    BIMConnect.ExtensibleStorage.StorageTableUtils.SetGTCId(gContour, model);
                    model.AddObject(gContour);
                    grexPlate.AddCutOut(gContour);
                }
            }

            foreach (BIMConnect.Objects.Features.RevitHole hole in _holes)
            {
                ADVANCEEXCHANGEMODELLib16.GREXHole gHole = GetGREXHoleFromRvtHole(hole);
                if (gHole != null)
                {
                    // Hole origins are read as feet and converted to meters, matching holes read
                    // back by GetHolesInformation, before being moved into the plate frame.
                    Autodesk.AdvanceSteel.Geometry.Point3d centerHole = ((ADVANCEEXCHANGEMODELLib16.IGREXCoordinateSystem)gHole.CoordinateSystem).Origin.ToPoint3d().FeetToMeter();
                    centerHole.TransformBy(tMatrix);
                    ((ADVANCEEXCHANGEMODELLib16.IGREXCoordinateSystem)gHole.CoordinateSystem).Origin = centerHole.ToGeometryPoint();

                    BIMConnect.ExtensibleStorage.StorageTableUtils.SetGTCId(gHole, model);
                    model.AddObject(gHole);
                    grexPlate.AddHole(gHole);
                }
            }

            // The plate is registered after its cut-outs and holes, which were added to the model
            // individually above.
            model.AddObject(grexPlate);

            return grexPlate;
        }

        public override bool SetFromGTC(ADVANCEEXCHANGEMODELLib16.IGREXObject grexObject)
        {
            // The base class reads the shared member data first; the cast below assumes the object
            // is a plate.
            base.SetFromGTC(grexObject);

            ADVANCEEXCHANGEMODELLib16.IGREXPlate grexPlate = (ADVANCEEXCHANGEMODELLib16.IGREXPlate)grexObject;

            _id = grexPlate.ID;
            // Exchange values are in meters and stored here in millimetres, e.g. 0.012 m becomes
            // 12 mm.
            _thickness = grexPlate.Thickness.MeterToMM();
            _offset = grexPlate.Offset.MeterToMM();

            // The normal must be set before GetPlateCS, which builds the Y axis as normal × X and
            // uses the normal as Z.
            _normal = grexPlate.Normal.ToVector3d();
            // Translation by offset × normal: a 5 mm offset with normal (0,0,1) moves the frame
            // origin 5 mm up, and every contour is then projected onto that shifted plane.
            Autodesk.AdvanceSteel.Geometry.Matrix3d translationM = Autodesk.AdvanceSteel.Geometry.Matrix3d.GetTranslation(_normal * _offset);

            _CS = GetPlateCS(grexPlate, true);
            _CS = _CS.TransformBy(translationM);

            // Needs _CS and _normal from the lines above, because every point is projected onto
            // the plane through the frame origin.
            _outerContour = GetAugPolygonFromGTCElement(grexObject);

            //get the features (obsolete)
            long nrOfCutOuts = grexPlate.NbOfCutOuts;
            // Only cut-outs that are contours become features; other cut-out kinds are ignored
            // here.
            for (int i = 0; i < nrOfCutOuts; i++)
            {
                ADVANCEEXCHANGEMODELLib16.IGREXCutOut gCutOut = grexPlate.get_CutOut(i);
                if (gCutOut is ADVANCEEXCHANGEMODELLib16.GREXContour)
                {
                    Autodesk.AdvanceSteel.Geometry.Polyline3d innerContour = GetAugPolygonFromGTCElement(gCutOut);

                    BIMConnect.Objects.Features.RevitCutOut cutOut = new Features.RevitCutOut();
                    cutOut.Contour = innerContour;
                    _features.Add(cutOut);
                }
            }
            //get the holes
            GetHoles(grexPlate);

            // Only the outer contour decides; the circular hole contours contain arcs but do not
            // affect this flag.
            _isAdaptive = CanCreateContour(_outerContour);

            // Keeps the raw exchange data so that a non-adaptive plate can later be exported
            // without reading Revit geometry.
            FillExtensibleStorageData(grexPlate);
            return true;
        }

        public override bool SetFromRevit(Autodesk.Revit.DB.Document doc, Autodesk.Revit.DB.Reference reference)
        {
            base.SetFromRevit(doc, reference);

            Autodesk.Revit.DB.Element elem = doc.GetElement(reference);
            if (elem == null)
                return false;

            // Decided by the element's family symbol, not by the stored data.
            _isAdaptive = IsAdaptiveComponent(elem);            

            // Fills _plateData when the element carries the plate schema; the result is not
            // checked, so _plateData may stay null.
            ReadDataFromExtensibleStorage(elem);

            if (_isAdaptive)
            {
                // Contour points come from the adaptive placement points, converted from feet to
                // millimetres, all as straight edges.
                if (!GetGeometryFromAdaptiveComponent(elem, ref _outerContour))
                    return false;
             
                _normal = _outerContour.Normal;

                Autodesk.Revit.DB.Parameter revitThickness = elem.LookupParameter(ParamThickness);
                // The thickness parameter is read in Revit internal feet and converted to meters
                // here.
                _thickness = Autodesk.FamilyMapping.Utils.ParameterUtils.GetParameterValue<double>(revitThickness).FeetToMeter();
                _offset = 0;
                // Without stored data the offset is taken as zero.
                if (_plateData != null)
                {
                    _offset = _plateData.Offset.MeterToMM();
                }
                // Moves the contour back by the offset against the normal, the opposite of the
                // shift SetFromGTC applied to _CS before the vertices were placed.
                _outerContour.TransformBy(Autodesk.AdvanceSteel.Geometry.Matrix3d.GetTranslation(_normal * -_offset));
            }

            //get Voids (obsolete)
            ICollection<Autodesk.Revit.DB.ElementId> features = InstanceVoidCutUtils.GetCuttingVoidInstances(elem);
            // Each cutting void is classified: an adaptive family not named hole becomes a
            // cut-out, and a hole family with three placement points becomes a round hole.
            // GetGeometryFromAdaptiveComponent returns false for hole families, so they reach the
            // second test.
            foreach (Autodesk.Revit.DB.ElementId elementId in features)
            {
                Autodesk.Revit.DB.Element e = BIMConnect.Utils.RevitLinkUtils.GetElement(elementId, doc);
                if (e != null)
                {
                    Autodesk.AdvanceSteel.Geometry.Polyline3d innerContour = null;
                    BIMConnect.Objects.Features.RevitRoundHole hole = null;

                    if (GetGeometryFromAdaptiveComponent(e, ref innerContour))
                    {
                        BIMConnect.Objects.Features.RevitCutOut cutOut = new Features.RevitCutOut();
                        cutOut.Contour = innerContour;
                        _features.Add(cutOut);
                    }
                    else if (GetHolesInformation(e, ref hole))
                    {
                        _holes.Add(hole);
                    }                   
                }
            }

            return true;
        }

        public override Autodesk.Revit.DB.Element CreateToRevit(Autodesk.Revit.UI.UIApplication app, Autodesk.Revit.DB.Element element)
        {
            FamilyInstance revitElement = null;
            try
            {
                Autodesk.Revit.DB.Document revitDoc = BIMConnect.Utils.RevitLinkUtils.getActiveDocument(app);

                // For adaptive plates this is plate_N.rfa in the family directory, where N is the
                // vertex count (4 vertices give plate_4.rfa); otherwise it is the imperial framing
                // template.
                string familyTemplate = GetFamilyPath(app, _outerContour.VertexCount);
                if (_isAdaptive)
                {
                    //load family symbol
                    string strFamilyName = FamilyPlate + _outerContour.VertexCount.ToString();
                    // The vertex count picks the family, so its placement-point count matches the
                    // contour; CreateAdaptiveComponent assigns vertices to placement points by
                    // index.
                    FamilySymbol fs = RevitFamily.LoadFamily(revitDoc, familyTemplate, strFamilyName);
                    if (fs != null)
                    {
                        //create Adaptive Component
                        revitElement = CreateAdaptiveComponent(fs, revitDoc, _outerContour.Vertices);
                    }
                    if (revitElement != null)
                    {
                        //set plate thickness
                        Parameter instParameter = revitElement.LookupParameter(ParamThickness);
                        if (instParameter != null)
                        {
                            // Stored in millimetres, set in Revit feet.
                            instParameter.Set(_thickness.MMToFeet());
                        }

                        //add contours if any (obsolete)
                        DirectoryInfo dirInfo = System.IO.Directory.GetParent(familyTemplate);
                        // Only cut-outs with at most 10 straight edges become void instances; the
                        // circular hole contours are skipped there and handled by
                        // AddAdaptiveHoles.
                        AddFeatures(revitDoc, dirInfo, fs, ref revitElement);
                    }
                }
                else
                {
                    // Builds, saves and loads a dedicated extrusion family, then places it in the
                    // project.
                    revitElement = CreatePlateOnTheFly(app, revitDoc, familyTemplate);
                }

                //set the material
                if (revitElement != null)
                {
                    // The material is set only when the lookup has a Revit material and the
                    // instance exposes the structural material parameter.
                    Parameter materialParam = null;
                    BIMConnect.Utils.MaterialStructure grMaterial = BIMConnect.Utils.RevitMaterials.GetByKey(this.MaterialId);
                    if (grMaterial != null && grMaterial.RevitMaterial != null)
                    {
                        materialParam = revitElement.LookupParameter(ParamMaterial);
                        if (materialParam != null)
                            Autodesk.FamilyMapping.Utils.ParameterUtils.SetParameterValue<ElementId>(ref materialParam, grMaterial.RevitMaterial.Id);
                    }

                    //cut the plate with holes (obsolete method)
                    AddAdaptiveHoles(revitDoc, ref revitElement);

                    //save plate data to extensible storage
                    if (_plateData != null)
                    {
                        // Writes _plateData as an entity on the new element, so SetFromRevit can
                        // read it back and GetGTCObject can rebuild a non-adaptive plate.
                        BIMConnect.Utils.ExtensibleStoragePlateUtils es = new BIMConnect.Utils.ExtensibleStoragePlateUtils();
                        Schema schema = es.CreatePlateSchema(PlateSchemaName, _plateData);
                        if (schema != null)
                        {
                            Entity entity = es.SavePlateData(schema, _plateData);
                            if (revitElement != null && entity != null)
                            {
                                revitElement.SetEntity(entity);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // Any exception inside the block is swallowed, so the result can be null or an element
            // with only some settings applied.
            return revitElement;
        }

        public override Autodesk.FamilyMapping.SyncObjectType SyncType
        {
            get
            {
                return Autodesk.FamilyMapping.SyncObjectType.Plate;
            }
        }
        #region Methods

        /// <summary>
        /// Runs inside a committed transaction on the family document. The sketch plane passes
        /// through the _CS origin (millimetres converted to feet) with _normal as its normal. The
        /// solid is extruded by the plate thickness in feet.
        /// </summary>
        Element CreateExtrusion(UIApplication app, Autodesk.Revit.DB.Document doc)
        {
            return BIMConnect.Utils.TransactionManager.StartAndCommit<Autodesk.Revit.DB.Extrusion>(doc, BIMConnectResManager.GetString("R181"), () =>
            {
                FamilyItemFactory factory;
                factory = doc.FamilyCreate;
                if (factory == null)
                    return null;
                Extrusion extrusion = null;
                Autodesk.AdvanceSteel.Geometry.Point3d origin;
                Autodesk.AdvanceSteel.Geometry.Vector3d XAxis, YAxis, ZAxis;
                this._CS.GetCoordSystem(out origin, out XAxis, out YAxis, out ZAxis);

                XYZ normal = this._normal.ToXYZ();
                XYZ planeOrigin = origin.MMToFeet().ToXYZ();
                Autodesk.Revit.DB.Plane plane = Autodesk.Revit.DB.Plane.CreateByNormalAndOrigin(normal, planeOrigin);
                SketchPlane sp = Autodesk.Revit.DB.SketchPlane.Create(doc, plane);
                if (sp != null)
                {
                    // The outer loop comes first; each cut-out contour added after it becomes an
                    // inner loop, which makes an opening in the solid.
                    Autodesk.Revit.DB.CurveArray profile = CreateProfile(doc, _outerContour);

                    Autodesk.Revit.DB.CurveArrArray profiles = new Autodesk.Revit.DB.CurveArrArray();
                    profiles.Append(profile);

                    for (int i = 0; i < _features.Count; i++)
                    {
                        Autodesk.Revit.DB.CurveArray featProfile = CreateProfile(doc, _features[i].Contour);
                        if (featProfile != null)
                        {
                            profiles.Append(featProfile);
                        }
                    }

                    //try to create an extrusion with cutouts
                    try
                    {
                        // Cut-outs that fail here are dropped silently by the retry below, leaving
                        // a plate without openings.
                        extrusion = factory.NewExtrusion(true, profiles, sp, this._thickness.MMToFeet());
                    }
                    catch (Exception ex)
                    {

                    }
                    //failed, could be because the cutouts intersect the main boundary, try to create an extrusion without cutouts
                    if (extrusion == null)
                    {
                        Autodesk.Revit.DB.CurveArrArray outerProfile = new Autodesk.Revit.DB.CurveArrArray();
                        outerProfile.Append(profile);

                        extrusion = factory.NewExtrusion(true, outerProfile, sp, this._thickness.MMToFeet());
                    }
                }
                return extrusion;
            });
        }

        /// <summary>
        /// Turns a closed contour into Revit curves, wrapping the last vertex to the first. Arcs
        /// are passed as start, end and a point on the arc. Any exception returns null, so the
        /// caller skips that loop.
        /// </summary>
        Autodesk.Revit.DB.CurveArray CreateProfile(Autodesk.Revit.DB.Document doc, Autodesk.AdvanceSteel.Geometry.Polyline3d polygon)
        {
            Autodesk.Revit.DB.CurveArray profile = new Autodesk.Revit.DB.CurveArray();
            try
            {
                for (int i = 0; i < polygon.VertexCount; i++)
                {
                    Autodesk.AdvanceSteel.Geometry.VertexInfo vInfo = polygon.VertexInformation[i];
                    XYZ p1 = polygon.Vertices[i].ToXYZ();
                    XYZ p2 = polygon.Vertices[(i + 1) % polygon.VertexCount].ToXYZ();

                    //line
                    if (vInfo.Type == Autodesk.AdvanceSteel.Geometry.VertexInfo.VertexInfoType.Line)
                    {
                        profile.Append(RevitLinkUtils.CreateCurve(p1.MMToFeet(), p2.MMToFeet(), null));
                    }
                    else
                    {
                        // The arc midpoint comes from rotating the start radius vector by half the
                        // swept angle about the arc normal. Example: center (0,0), start (10,0),
                        // end (0,10) sweeps 90°, so the midpoint is at 45°, about (7.07,7.07).
                        Autodesk.AdvanceSteel.Geometry.Vector3d vr = polygon.Vertices[i].Subtract(vInfo.Center);
                        Autodesk.AdvanceSteel.Geometry.Vector3d vr2 = polygon.Vertices[(i + 1) % polygon.VertexCount].Subtract(vInfo.Center);
                        double angle = vr.GetAngleTo(vr2, vInfo.Normal)/2.0;
                        vr = vr.RotateBy(angle, vInfo.Normal);
                        Autodesk.AdvanceSteel.Geometry.Point3d pmid = new Autodesk.AdvanceSteel.Geometry.Point3d(vInfo.Center);
                        pmid.Add(vr);
                        XYZ pt = pmid.ToXYZ();
                        profile.Append(RevitLinkUtils.CreateCurve(p1.MMToFeet(), p2.MMToFeet(), pt.MMToFeet()));
                    }                 
                }            
            }
            catch (Exception ex)
            {
                return null;
            }
            return profile;
        }     

        /// <summary>
        /// Builds a millimetre polyline from an exchange plate or contour. It relies on _CS and
        /// _normal, so SetFromGTC sets both first. Any other object type gives an empty polyline.
        /// </summary>
        private Autodesk.AdvanceSteel.Geometry.Polyline3d GetAugPolygonFromGTCElement(ADVANCEEXCHANGEMODELLib16.IGREXObject grexObject)
        {
            Autodesk.AdvanceSteel.Geometry.Polyline3d newPoly = new Autodesk.AdvanceSteel.Geometry.Polyline3d();

            List<Autodesk.AdvanceSteel.Geometry.Point3d> pointsList = new List<Autodesk.AdvanceSteel.Geometry.Point3d>();
            List<Autodesk.AdvanceSteel.Geometry.VertexInfo> vertexInfo = new List<Autodesk.AdvanceSteel.Geometry.VertexInfo>();
            List<double> ListBulge = new List<double>();

            //get the coordSystem of the plate
            Autodesk.AdvanceSteel.Geometry.Point3d PlateOrigin;
            Autodesk.AdvanceSteel.Geometry.Vector3d XAxis, YAxis, ZAxis;
            this._CS.GetCoordSystem(out PlateOrigin, out XAxis, out YAxis, out ZAxis);
            Autodesk.AdvanceSteel.Geometry.Plane plane = new Autodesk.AdvanceSteel.Geometry.Plane(PlateOrigin, this._normal);

            if (grexObject is ADVANCEEXCHANGEMODELLib16.GREXPlate)
            {
                ADVANCEEXCHANGEMODELLib16.GREXPlate gPlate = (ADVANCEEXCHANGEMODELLib16.GREXPlate)grexObject;

                for (int i = 0; i < gPlate.NbOfPoints; i++)
                {
                    // Plate points are global meters; they are converted to millimetres and
                    // projected along the normal onto the shifted plate plane.
                    Autodesk.AdvanceSteel.Geometry.Point3d convPoint = gPlate.get_Point(i).ToPoint3d().MeterToMM();
                    convPoint = convPoint.Project(plane, this._normal);
                    
                    pointsList.Add(convPoint);

                    ListBulge.Add(gPlate.get_Bulge(i));
                }
            }
            else if (grexObject is ADVANCEEXCHANGEMODELLib16.GREXContour)
            {
                ADVANCEEXCHANGEMODELLib16.GREXContour gContour = (ADVANCEEXCHANGEMODELLib16.GREXContour)grexObject;
                // Contour points are local to the contour frame, which is itself local to the
                // plate. The combined _CS × localCS brings them into model millimetres before
                // projection.
                Autodesk.AdvanceSteel.Geometry.Matrix3d localCS = gContour.CoordinateSystem.ToMatrix3d().MeterToMM();
                Autodesk.AdvanceSteel.Geometry.Matrix3d mtxG = this._CS * localCS;

                for (int i = 0; i < gContour.NbOfPoints; i++)
                {
                    Autodesk.AdvanceSteel.Geometry.Point3d convPoint = gContour.get_Point(i).ToPoint3d().MeterToMM();
                    convPoint.TransformBy(mtxG);
                    convPoint = convPoint.Project(plane, this._normal);

                    pointsList.Add(convPoint);
                    ListBulge.Add(gContour.get_Bulge(i));
                }
            }
                     
            for (int i = 0; i < ListBulge.Count; i++)
            {
                double bulge = ListBulge[i];
               
                // A zero bulge gives a straight-edge vertex; a non-zero bulge builds an arc from
                // this point to the next one, wrapping at the end.
                if (RevitLinkUtils.ISEQUAL(bulge, 0))
                {
                    Autodesk.AdvanceSteel.Geometry.VertexInfo vInfo = new Autodesk.AdvanceSteel.Geometry.VertexInfo();
                    vertexInfo.Add(vInfo);
                }
                else
                {
                    Autodesk.AdvanceSteel.Geometry.VertexInfo vInfo = new Autodesk.AdvanceSteel.Geometry.VertexInfo(pointsList[i], pointsList[(i + 1) % pointsList.Count], this._normal, bulge, 0.2);
                    vertexInfo.Add(vInfo);
                }
            }

            newPoly.CreateFrom(pointsList.ToArray(), vertexInfo.ToArray(), true, true);
            return newPoly;
        }

        /// <summary>
        /// The plane is the plate frame origin moved one thickness along the normal. With a 10 mm
        /// plate and normal (0,0,1), every hole location is projected onto z = origin + 10.
        /// </summary>
        private void GetHoles(ADVANCEEXCHANGEMODELLib16.IGREXPlate grexPlate)
        {
            Autodesk.AdvanceSteel.Geometry.Point3d PlateOrigin;
            Autodesk.AdvanceSteel.Geometry.Vector3d XAxis, YAxis, ZAxis;
            this._CS.GetCoordSystem(out PlateOrigin, out XAxis, out YAxis, out ZAxis);
            Autodesk.AdvanceSteel.Geometry.Point3d PlateOrigin1 = new Autodesk.AdvanceSteel.Geometry.Point3d(PlateOrigin);
            PlateOrigin1.Add(_normal * _thickness);
            Autodesk.AdvanceSteel.Geometry.Plane planeZOrg = new Autodesk.AdvanceSteel.Geometry.Plane(PlateOrigin1, _normal);

            long holesCount = grexPlate.NbOfHoles;
            for (int i = 0; i < holesCount; i++)
            {
                ADVANCEEXCHANGEMODELLib16.IGREXHole gHole = grexPlate.get_Hole(i);
                Autodesk.AdvanceSteel.Geometry.Matrix3d holeCS = gHole.CoordinateSystem.ToMatrix3d();
                holeCS.GetCoordSystem(out PlateOrigin, out XAxis, out YAxis, out ZAxis);
                // Only the hole frame origin is scaled from meters to millimetres; the axes are
                // directions and stay unchanged.
                holeCS.SetCoordSystem(PlateOrigin.MeterToMM(), XAxis, YAxis, ZAxis);

                // The hole frame is local to the plate, so composing it with _CS gives model
                // millimetres.
                Autodesk.AdvanceSteel.Geometry.Matrix3d localCS = this._CS * holeCS;

                if (gHole != null)
                {
                    long locationsCount = gHole.NbOfLocations;

                    BIMConnect.Objects.Features.RevitRoundHole hole = new BIMConnect.Objects.Features.RevitRoundHole();
                    double diameter = gHole.Diameter.MeterToMM();
                    hole.Diameter = diameter;
                    hole.CS = localCS;

                    // Each location adds a point to the one RevitRoundHole and also a separate
                    // circular cut-out feature.
                    for (int j = 0; j < locationsCount; j++)
                    {
                        Autodesk.AdvanceSteel.Geometry.Point3d pointHole = gHole.get_Location(j).ToPoint3d().MeterToMM();
                        pointHole.TransformBy(localCS);
                        pointHole = pointHole.Project(planeZOrg, _normal);
                        hole.Locations.Add(pointHole);

                        #region 1 polyline

                        //save also the hole as polyline for second creation method (instance void cut)
                        Autodesk.AdvanceSteel.Geometry.Vector3d perpY = _normal.GetPerpVector().Normalize();
                        // The two points lie on opposite sides of the center along a direction
                        // perpendicular to the normal. For a 20 mm diameter each is 10 mm away,
                        // and both arcs share the center and a 10 mm radius.
                        perpY *= (diameter / 2.0);

                        Autodesk.AdvanceSteel.Geometry.Point3d point1 = new Autodesk.AdvanceSteel.Geometry.Point3d(pointHole);
                        point1.Add(perpY);
                        point1 = point1.Project(planeZOrg, _normal);

                        Autodesk.AdvanceSteel.Geometry.Point3d point2 = new Autodesk.AdvanceSteel.Geometry.Point3d(pointHole);                       
                        perpY.Negate();
                        point2.Add(perpY);
                        point2 = point2.Project(planeZOrg, _normal);

                        Autodesk.AdvanceSteel.Geometry.VertexInfo vInfo = new Autodesk.AdvanceSteel.Geometry.VertexInfo(diameter/2.0, pointHole, this._normal);
                        Autodesk.AdvanceSteel.Geometry.Polyline3d contour = new Autodesk.AdvanceSteel.Geometry.Polyline3d();
                        contour.Append(point1, vInfo, false);
                        contour.Append(point2, vInfo, false);

                        BIMConnect.Objects.Features.RevitCutOut feature = new BIMConnect.Objects.Features.RevitCutOut();
                        feature.Contour = contour;
                        this._features.Add(feature);
                        #endregion 1 polyline
                    }
                    this._holes.Add(hole);
                }              
            }
        }

        /// <summary>
        /// Needs at least two points, else the untouched new matrix is returned. Example: p0
        /// (0,0,0), p1 (2,0,0), normal (0,0,1) give X (1,0,0), Y (0,1,0), Z (0,0,1). bScaleToMM
        /// converts meter points to millimetres first.
        /// </summary>
        Autodesk.AdvanceSteel.Geometry.Matrix3d GetPlateCS(ADVANCEEXCHANGEMODELLib16.IGREXPlate grexPlate, bool bScaleToMM = false)
        {
            Autodesk.AdvanceSteel.Geometry.Matrix3d localCS = new Autodesk.AdvanceSteel.Geometry.Matrix3d();

            if(grexPlate.NbOfPoints > 1)
            {
                Autodesk.AdvanceSteel.Geometry.Point3d origin = grexPlate.get_Point(0).ToPoint3d();               
                Autodesk.AdvanceSteel.Geometry.Point3d xAx = grexPlate.get_Point(1).ToPoint3d();
                if (bScaleToMM)
                {
                    origin = origin.MeterToMM();
                    xAx = xAx.MeterToMM();
                }                
                Autodesk.AdvanceSteel.Geometry.Vector3d XAxis = xAx.Subtract(origin);
                XAxis.Normalize();
                Autodesk.AdvanceSteel.Geometry.Vector3d YAxis = _normal.CrossProduct(XAxis);
                localCS.SetCoordSystem(origin, XAxis, YAxis, _normal);
            }
            return localCS;
        }

        /// <summary>
        /// Returns false, with an empty contour, for hole families, so SetFromRevit can tell holes
        /// from cut-outs. An element that is not a FamilyInstance fails the cast, and the catch
        /// also returns false.
        /// </summary>
        private bool GetGeometryFromAdaptiveComponent(Autodesk.Revit.DB.Element elem, ref Autodesk.AdvanceSteel.Geometry.Polyline3d contour)
        {
            bool ret = false;
            try
            {
                contour = new Autodesk.AdvanceSteel.Geometry.Polyline3d();

                Autodesk.Revit.DB.Document doc = elem.Document;
                if (doc == null)
                    return false;

                Autodesk.Revit.DB.FamilyInstance famInst = (Autodesk.Revit.DB.FamilyInstance)elem;
                if (famInst == null)
                    return false;

                Autodesk.Revit.DB.FamilySymbol symbol = famInst.Symbol;
                if (symbol != null)
                {
                    if (symbol.Name == HoleFamilyName)
                        return false;
                    List<Autodesk.AdvanceSteel.Geometry.Point3d> points = new List<Autodesk.AdvanceSteel.Geometry.Point3d>();
                    List<Autodesk.AdvanceSteel.Geometry.VertexInfo> vInfos = new List<Autodesk.AdvanceSteel.Geometry.VertexInfo>();
                    IList<Autodesk.Revit.DB.ElementId> placementPtsIds = AdaptiveComponentInstanceUtils.GetInstancePlacementPointElementRefIds(famInst);
                    foreach (Autodesk.Revit.DB.ElementId elementId in placementPtsIds)
                    {
                        Autodesk.Revit.DB.ReferencePoint refPt = BIMConnect.Utils.RevitLinkUtils.GetElement(elementId, doc) as Autodesk.Revit.DB.ReferencePoint;
                        if (refPt != null)
                        {
                            // Each placement point that resolves to a reference point adds one
                            // straight-edge vertex; Revit feet are converted to millimetres.
                            points.Add(Utils.ExtensionMethods.FeetToMM(refPt.Position.ToPoint3d()));
                            vInfos.Add(new Autodesk.AdvanceSteel.Geometry.VertexInfo());
                        }
                    }
                    contour.CreateFrom(points.ToArray(), vInfos.ToArray(), true, true);
                    ret = true;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            return ret;
        }

        /// <summary>
        /// Accepts only an adaptive family named hole with exactly three placement points. Point 1
        /// is the center, point 2 sets X and point 3 sets Y. Positions and diameter stay in Revit
        /// feet, which GetGREXHoleFromRvtHole later converts to meters.
        /// </summary>
        private bool GetHolesInformation(Autodesk.Revit.DB.Element elem, ref BIMConnect.Objects.Features.RevitRoundHole hole)
        {
            hole = null;
            try
            {
                Autodesk.Revit.DB.Document doc = elem.Document;
                if (doc == null)
                    return false;

                Autodesk.Revit.DB.FamilyInstance famInst = (Autodesk.Revit.DB.FamilyInstance)elem;
                if (famInst == null)
                    return false;

                Autodesk.Revit.DB.FamilySymbol symbol = famInst.Symbol;
                if (symbol != null)
                {
                    if (symbol.Name != HoleFamilyName)
                        return false;

                    if (AdaptiveComponentInstanceUtils.IsAdaptiveFamilySymbol(symbol))
                    {
                        IList<Autodesk.Revit.DB.ElementId> idList = AdaptiveComponentInstanceUtils.GetInstancePlacementPointElementRefIds(famInst);
                        if (idList.Count == 3)
                        {
                            hole = new BIMConnect.Objects.Features.RevitRoundHole();
                            Autodesk.Revit.DB.ReferencePoint p1 = BIMConnect.Utils.RevitLinkUtils.GetElement(idList[0], doc) as Autodesk.Revit.DB.ReferencePoint;
                            Autodesk.Revit.DB.ReferencePoint p2 = BIMConnect.Utils.RevitLinkUtils.GetElement(idList[1], doc) as Autodesk.Revit.DB.ReferencePoint;
                            Autodesk.Revit.DB.ReferencePoint p3 = BIMConnect.Utils.RevitLinkUtils.GetElement(idList[2], doc) as Autodesk.Revit.DB.ReferencePoint;
                            if (p1 != null && p2 != null && p3 != null)
                            {
                                Autodesk.AdvanceSteel.Geometry.Point3d origin = p1.Position.ToPoint3d();
                                Autodesk.AdvanceSteel.Geometry.Point3d p2p = p2.Position.ToPoint3d();
                                Autodesk.AdvanceSteel.Geometry.Point3d p3p = p3.Position.ToPoint3d();

                                Autodesk.AdvanceSteel.Geometry.Vector3d xAx = p2p.Subtract(origin);
                                Autodesk.AdvanceSteel.Geometry.Vector3d yAx = p3p.Subtract(origin);
                                Autodesk.AdvanceSteel.Geometry.Vector3d zAx = xAx.CrossProduct(yAx);
                                Autodesk.AdvanceSteel.Geometry.Matrix3d localCS = new Autodesk.AdvanceSteel.Geometry.Matrix3d();
                                localCS.SetCoordSystem(origin, xAx, yAx, zAx);

                                hole.CS = localCS;
                                // The center is stored in the hole's own frame, where it maps to
                                // the frame origin.
                                origin.TransformBy(localCS.GetInverse());
                                hole.Locations.Add(origin);
                            }

                            Autodesk.Revit.DB.Parameter radiusParam = famInst.LookupParameter(ParamHoleRadius);
                            if(radiusParam != null)
                            {
                                // The radius parameter is in Revit internal units; the diameter is
                                // twice it.
                                hole.Diameter = 2.0 * radiusParam.AsDouble();
                            }
                            // Returns true once three placement points exist, even if one does not
                            // resolve to a reference point and the frame and location stay unset.
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
            return false;
        }

        /// <summary>
        /// Placement point i is moved to pts[i], converted from millimetres to feet. If the family
        /// has more placement points than pts, the index fails and the catch returns null.
        /// </summary>
        Autodesk.Revit.DB.FamilyInstance CreateAdaptiveComponent(Autodesk.Revit.DB.FamilySymbol symbol, Autodesk.Revit.DB.Document revitDoc, Autodesk.AdvanceSteel.Geometry.Point3d[] pts)
        {
            FamilyInstance revitElement = null;
            try
            {
                if (symbol != null)
                {
                    revitElement = AdaptiveComponentInstanceUtils.CreateAdaptiveComponentInstance(revitDoc, symbol);
                    if (revitElement != null)
                    {
                        IList<ElementId> ids = AdaptiveComponentInstanceUtils.GetInstancePlacementPointElementRefIds(revitElement);
                        for (int i = 0; i < ids.Count; i++)
                        {
                            Autodesk.Revit.DB.ReferencePoint refPt = BIMConnect.Utils.RevitLinkUtils.GetElement(ids[i], revitDoc) as Autodesk.Revit.DB.ReferencePoint;
                            refPt.Position = (pts[i].MMToFeet()).ToXYZ();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return null;
            }
            return revitElement;
        }

        /// <summary>
        /// Example: a 4-edge rectangle gives true; a 12-vertex outline or any contour with an arc
        /// (such as the hole circles) gives false.
        /// </summary>
        bool CanCreateContour(Autodesk.AdvanceSteel.Geometry.Polyline3d poly)
        {
            bool ret = true;
            int nr = poly.VertexInformation.Length;

            //contour has more than 10 vertices, don't create adaptive component
            if (nr > 10)
                ret = false;

            if (ret)
            {
                for (int i = 0; i < nr; i++)
                {
                    //the contour contains bulge, don't create adaptive component
                    if (poly.VertexInformation[i].Type == Autodesk.AdvanceSteel.Geometry.VertexInfo.VertexInfoType.Arc)
                    {
                        ret = false;
                        break;
                    }
                }
            }            
            return ret;
        }

        /// <summary>
        /// Each qualifying contour loads void_N for its vertex count, places it at the contour
        /// vertices, forces the plate thickness on it and tries to cut the plate. Failures are
        /// skipped one by one, and the method returns true in every case.
        /// </summary>
        bool AddFeatures(Autodesk.Revit.DB.Document revitDoc, DirectoryInfo dirInfo, Autodesk.Revit.DB.FamilySymbol symbol, ref Autodesk.Revit.DB.FamilyInstance revitElement)
        {
            int nrOfFeatures = _features.Count;

            for (int i = 0; i < nrOfFeatures; i++)
            {
                Autodesk.AdvanceSteel.Geometry.Polyline3d contour = _features[i].Contour;
                if (CanCreateContour(contour))
                {
                    string strFamilyName = FamilyFeature + contour.VertexCount.ToString();
                    string strFamilyTemplate = BIMConnect.Utils.FamilyTemplates.GetDirectory(new UIApplication(revitDoc.Application)) + strFamilyName + ".rfa";

                    FamilyInstance cutOutInstance = null;
                    FamilySymbol revitSymbol = RevitFamily.LoadFamily(revitDoc, strFamilyTemplate, strFamilyName);
                    if (symbol != null)
                    {
                        cutOutInstance = CreateAdaptiveComponent(revitSymbol, revitDoc, contour.Vertices);
                    }

                    if (cutOutInstance != null)
                    {
                        //force plate thickness
                        Parameter instParameter = cutOutInstance.LookupParameter(ParamThickness);
                        if (instParameter != null)
                        {
                            instParameter.Set(this._thickness.MMToFeet());
                        }
                    }
 
                    //try to void the plate (will fail in not solid union in link document, or not element from same category)
                    try
                    {
                        if (cutOutInstance != null && InstanceVoidCutUtils.CanBeCutWithVoid(revitElement))
                        {
                            InstanceVoidCutUtils.AddInstanceVoidCut(revitDoc, revitElement, cutOutInstance);
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                }             
            }
            return true;
        }

        /// <summary>
        /// Loads the hole family once per location and places three points: the center, the center
        /// plus radius along the hole X axis, and the center plus radius along Y. Example: a 20 mm
        /// diameter puts the second and third points 10 mm from the center.
        /// </summary>
        bool AddAdaptiveHoles(Autodesk.Revit.DB.Document revitDoc, ref Autodesk.Revit.DB.FamilyInstance revitElement)
        {
            string strFamilyTemplate = BIMConnect.Utils.FamilyTemplates.GetDirectory(new UIApplication(revitDoc.Application));

            strFamilyTemplate += "hole.rfa";

            for (int i = 0; i < _holes.Count; i++)
            {
                // The cast requires every entry in _holes to be a RevitRoundHole.
                BIMConnect.Objects.Features.RevitRoundHole cylinderHole = (BIMConnect.Objects.Features.RevitRoundHole)_holes[i];
                for (int j = 0; j < cylinderHole.Locations.Count; j++)
                {
                    FamilyInstance holeInstance = null;

                    FamilySymbol symbol = RevitFamily.LoadFamily(revitDoc, strFamilyTemplate, HoleFamilyName);
                    if (symbol != null)
                    {
                        holeInstance = AdaptiveComponentInstanceUtils.CreateAdaptiveComponentInstance(revitDoc, symbol);
                        if (holeInstance != null)
                        {
                            IList<ElementId> ids = AdaptiveComponentInstanceUtils.GetInstancePlacementPointElementRefIds(holeInstance);
                            if (ids.Count > 2)
                            {
                                Autodesk.Revit.DB.ReferencePoint refPt = BIMConnect.Utils.RevitLinkUtils.GetElement(ids[0], revitDoc) as Autodesk.Revit.DB.ReferencePoint;
                                Autodesk.AdvanceSteel.Geometry.Point3d ptHole = new Autodesk.AdvanceSteel.Geometry.Point3d(cylinderHole.Locations[j]);
                                refPt.Position = (ptHole.MMToFeet()).ToXYZ();

                                Autodesk.Revit.DB.ReferencePoint refPt2 = BIMConnect.Utils.RevitLinkUtils.GetElement(ids[1], revitDoc) as Autodesk.Revit.DB.ReferencePoint;
                                Autodesk.AdvanceSteel.Geometry.Point3d ptHole2 = new Autodesk.AdvanceSteel.Geometry.Point3d(cylinderHole.Locations[j]);
                                Autodesk.AdvanceSteel.Geometry.Point3d orig;
                                Autodesk.AdvanceSteel.Geometry.Vector3d XAxis, YAxis, ZAxis;
                                cylinderHole.CS.GetCoordSystem(out orig, out XAxis, out YAxis, out ZAxis);
                                Autodesk.AdvanceSteel.Geometry.Vector3d trVec = new Autodesk.AdvanceSteel.Geometry.Vector3d(XAxis);
                                trVec *= cylinderHole.Diameter/2.0;
                                ptHole2.Add(trVec);
                                refPt2.Position = (ptHole2.MMToFeet()).ToXYZ();

                                Autodesk.Revit.DB.ReferencePoint refPt3 = BIMConnect.Utils.RevitLinkUtils.GetElement(ids[2], revitDoc) as Autodesk.Revit.DB.ReferencePoint;
                                Autodesk.AdvanceSteel.Geometry.Point3d ptHole3 = new Autodesk.AdvanceSteel.Geometry.Point3d(cylinderHole.Locations[j]);
                                Autodesk.AdvanceSteel.Geometry.Vector3d trVec2 = new Autodesk.AdvanceSteel.Geometry.Vector3d(YAxis);
                                trVec2 *= cylinderHole.Diameter/2.0;
                                ptHole3.Add(trVec2);
                                refPt3.Position = (ptHole3.MMToFeet()).ToXYZ();
                            }
                            Parameter instParameter = holeInstance.LookupParameter(ParamThickness);
                            if (instParameter != null)
                            {
                                // The void depth is set 0.5 mm larger than the plate thickness,
                                // converted to feet.
                                instParameter.Set((_thickness + 0.5).MMToFeet());
                            }

                            Parameter instParameter2 = holeInstance.LookupParameter(ParamHoleRadius);
                            if (instParameter2 != null)
                            {
                                instParameter2.Set((cylinderHole.Diameter/2.0).MMToFeet());
                            }
                            try
                            {
                                if (InstanceVoidCutUtils.CanBeCutWithVoid(revitElement))
                                {
                                    InstanceVoidCutUtils.AddInstanceVoidCut(revitDoc, revitElement, holeInstance);
                                }
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                    }                 
                }
            }
            return true;
        }

        /// <summary>
        /// Adaptive: family directory plus plate_N.rfa. Otherwise the last folder of the family
        /// template path is replaced: a path ending in …\English becomes …\English_I\ plus the
        /// imperial template. With no backslash past index 0 the result is an empty string.
        /// </summary>
        private string GetFamilyPath(Autodesk.Revit.UI.UIApplication app, int nrPoint)
        {
            string strFilePath = "";
            if (_isAdaptive)
            {
                string strFamilyName = FamilyPlate + nrPoint.ToString();
                strFilePath = BIMConnect.Utils.FamilyTemplates.GetDirectory(app) + strFamilyName + ".rfa";
            }
            else
            {
                string famPath = app.Application.FamilyTemplatePath;
                int lastChar = famPath.LastIndexOf('\\');
                if (lastChar > 0)
                {
                    famPath = famPath.Substring(0, lastChar);
                    strFilePath = famPath + "\\English_I\\";
                    strFilePath += ImperialFamilyTemplate;
                }
            }
            return strFilePath;
        }

        /// <summary>
        /// Creates a family document from the template and builds the extrusion in it. It then
        /// saves the family as plate_&lt;ID&gt;, loads it and places one instance at the project
        /// origin, so the extrusion stays at the coordinates it was sketched at. The saved file is
        /// deleted afterwards.
        /// </summary>
        private FamilyInstance CreatePlateOnTheFly(UIApplication app, Autodesk.Revit.DB.Document revitDoc, string strFamilyTemplate)
        {
            FamilyInstance revitElement = null;
            try
            {
                Autodesk.Revit.DB.Document familyDoc = app.Application.NewFamilyDocument(strFamilyTemplate);
                if (familyDoc == null)
                    return revitElement;

                Element ext = CreateExtrusion(app, familyDoc);
                if (ext != null)
                {
                    string strFamilyName = FamilyPlate + _id.ToString();
                    string familyFilePath = RevitFamily.SaveAsFamily(familyDoc, strFamilyName);

                    FamilySymbol familySymbol = RevitFamily.LoadFamily(revitDoc, familyFilePath, strFamilyName);
                    if (familySymbol != null)
                    {
                        // A symbol must be active before instances of it can be created.
                        if (!familySymbol.IsActive)
                        {
                            familySymbol.Activate();
                        }
                        StructuralType structuralType = Autodesk.Revit.DB.Structure.StructuralType.UnknownFraming;
                        Autodesk.Revit.DB.XYZ xyz = new Autodesk.Revit.DB.XYZ(0f, 0f, 0f);
                        revitElement = revitDoc.Create.NewFamilyInstance(xyz, familySymbol, structuralType);
                    }
                    RevitFamily.DeleteFamilyFile(familyFilePath);
                }
                else
                {
                    // Without an extrusion the family document is closed unsaved and no element is
                    // created.
                    familyDoc.Close(false);
                }
            }
            catch (Exception ex)
            {

            }
            return revitElement;
        }

        /// <summary>
        /// Copies the plate in exchange units (meters), apart from cut-out frames, which are moved
        /// from plate-local into model coordinates. Needs _CS from SetFromGTC. Any exception leaves
        /// _plateData partly filled.
        /// </summary>
        private void FillExtensibleStorageData(ADVANCEEXCHANGEMODELLib16.IGREXPlate plate)
        {
            try
            {
                _plateData = new BIMConnect.Utils.ExensibleStoragePlateData();
                long nrPts = plate.NbOfPoints;
                for (int i = 0; i < nrPts; i++)
                {
                    _plateData.Points.Add(plate.get_Point(i).ToXYZ());
                    _plateData.Bulges.Add(plate.get_Bulge(i));
                }
                _plateData.Normal = plate.Normal.ToXYZ();
                _plateData.Thickness = plate.Thickness;
                _plateData.Offset = plate.Offset;

                int nrBoundaryHoles = plate.NbOfCutOuts;

                Autodesk.AdvanceSteel.Geometry.Point3d orig;
                Autodesk.AdvanceSteel.Geometry.Vector3d xAxis, yAxis, zAxis;
                this._CS.GetCoordSystem(out orig, out xAxis, out yAxis, out zAxis);
                Autodesk.AdvanceSteel.Geometry.Matrix3d localCS = new Autodesk.AdvanceSteel.Geometry.Matrix3d();
                // _CS is in millimetres, so its origin is converted to meters to match the
                // exchange contour frames.
                localCS.SetCoordSystem(orig.MMToMeter(), xAxis, yAxis, zAxis);

                for (int i = 0; i < nrBoundaryHoles; i++)
                {
                    ADVANCEEXCHANGEMODELLib16.IGREXCutOut cutOut = plate.get_CutOut(i);
                    if (cutOut != null && cutOut is ADVANCEEXCHANGEMODELLib16.GREXContour)
                    {
                        ADVANCEEXCHANGEMODELLib16.GREXContour contour = (ADVANCEEXCHANGEMODELLib16.GREXContour)cutOut;
                        List<XYZ> pts = new List<XYZ>();
                        List<double> blgs = new List<double>();
                        long nrCont = contour.NbOfPoints;
                        for (int j = 0; j < nrCont; j++)
                        {
                            pts.Add(contour.get_Point(j).ToXYZ());
                            blgs.Add(contour.get_Bulge(j));
                        }
                        _plateData.FeaturesPoints.Add(pts);
                        _plateData.FeaturesBulges.Add(blgs);                        

                        ADVANCEEXCHANGEMODELLib16.GREXCoordinateSystem cutOffCS = contour.CoordinateSystem;
                        if(cutOffCS != null)
                        {
                            cutOffCS = cutOffCS.TransformBy(localCS);
                            _plateData.featCSOrig.Add(cutOffCS.Origin.ToXYZ());
                            _plateData.featCSxAxis.Add(cutOffCS.Xaxis.ToXYZ());
                            _plateData.featCSyAxis.Add(cutOffCS.Yaxis.ToXYZ());
                        }                        
                        // Counts stored contours; FillGTCPlateFromExtensibleStorage loops over
                        // this count and indexes the point, bulge and frame lists with it.
                        _plateData.NoOfFeatures++;
                    }                  
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Reverse of FillExtensibleStorageData. It writes the stored points and values onto the
        /// plate, rebuilds the plate frame from them, and moves each stored model-space contour
        /// frame back into plate-local coordinates. A feature whose point and bulge counts differ
        /// is skipped.
        /// </summary>
        private void FillGTCPlateFromExtensibleStorage(ref ADVANCEEXCHANGEMODELLib16.GREXPlate plate, ref ADVANCEEXCHANGEMODELLib16.GREXModel model)
        {
            plate.Thickness = _plateData.Thickness;
            plate.Offset = _plateData.Offset;
            plate.Normal = _plateData.Normal.ToGeometryVector();
            // Set before GetPlateCS, which builds its axes from _normal.
            this._normal = _plateData.Normal.ToVector3d();

            long nrPts = _plateData.Points.Count;
            for (int i = 0; i < nrPts; i++)
            {
                plate.AddPoint(_plateData.Points[i].ToGeometryPoint());
                plate.AddBulge(_plateData.Bulges[i]);
            }

            Autodesk.AdvanceSteel.Geometry.Matrix3d localCS = new Autodesk.AdvanceSteel.Geometry.Matrix3d(GetPlateCS(plate));

            int totalFeatures = _plateData.NoOfFeatures;
            for (int i = 0; i < totalFeatures; i++)
            {
                List<XYZ> featureCsPts = _plateData.FeaturesPoints[i];
                List<double> featureCsBul = _plateData.FeaturesBulges[i];
                if (featureCsPts.Count == featureCsBul.Count)
                {
                    ADVANCEEXCHANGEMODELLib16.GREXContour featureContour = new ADVANCEEXCHANGEMODELLib16.GREXContourClass();
                    for (int j = 0; j < featureCsPts.Count; j++)
                    {
                        featureContour.AddPoint(featureCsPts[j].ToGeometryPoint());
                        featureContour.AddBulge(featureCsBul[j]);
                    }
                    ADVANCEEXCHANGEMODELLib16.GREXCoordinateSystem cs = new ADVANCEEXCHANGEMODELLib16.GREXCoordinateSystemClass();
                    cs.Origin = _plateData.featCSOrig[i].ToGeometryPoint();
                    cs.Xaxis = _plateData.featCSxAxis[i].ToGeometryVector();
                    cs.Yaxis = _plateData.featCSyAxis[i].ToGeometryVector();
                    cs = cs.TransformBy(localCS.GetInverse());

                    featureContour.CoordinateSystem = cs;
                    BIMConnect.ExtensibleStorage.StorageTableUtils.SetGTCId(featureContour, model);
                    plate.AddCutOut(featureContour);
                    model.AddObject(featureContour);
                }              
            }
        }

        /// <summary>
        /// Returns true only when the element has the schema, an entity and readable plate data;
        /// exceptions give false.
        /// </summary>
        private bool ReadDataFromExtensibleStorage(Autodesk.Revit.DB.Element elem)
        {
            bool ret = false;
            try
            {         
                BIMConnect.Utils.ExtensibleStoragePlateUtils esUtils = new BIMConnect.Utils.ExtensibleStoragePlateUtils();
                Schema schema = esUtils.GetSchema(elem);
                if (schema != null)
                {
                    Entity entity = elem.GetEntity(schema);
                    if (entity != null)
                    {
                        if (esUtils.ReadPlateData(schema, entity, out _plateData))
                        {
                            ret = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
            return ret;
        }

        /// <summary>
        /// A null cut-out or contour gives an empty contour rather than null. The frame origin is
        /// the first vertex in meters. X points from the second vertex (or, for a circle, from the
        /// center) toward the first, and Y is normal × X.
        /// </summary>
        private ADVANCEEXCHANGEMODELLib16.GREXContour GetGREXContourFromFeature(BIMConnect.Objects.Features.RevitCutOut cutOut)
        {
            ADVANCEEXCHANGEMODELLib16.GREXContour gContour = new ADVANCEEXCHANGEMODELLib16.GREXContourClass();
            if (cutOut == null)
                return gContour;

            Autodesk.AdvanceSteel.Geometry.Polyline3d poly = cutOut.Contour;
            if (poly == null)
                return gContour;

            Autodesk.AdvanceSteel.Geometry.Point3d origin = poly.Vertices[0].MMToMeter();
            Autodesk.AdvanceSteel.Geometry.Point3d p2 = poly.Vertices[1].MMToMeter();
            if(poly.IsCircle)
                p2 = poly.VertexInformation[0].Center.MMToMeter();
            Autodesk.AdvanceSteel.Geometry.Vector3d xAx = origin.Subtract(p2).Normalize();
            Autodesk.AdvanceSteel.Geometry.Vector3d yAx = poly.Normal.CrossProduct(xAx).Normalize();

            ADVANCEEXCHANGEMODELLib16.GREXCoordinateSystem contourCS = new ADVANCEEXCHANGEMODELLib16.GREXCoordinateSystemClass();
            contourCS.Origin = origin.ToGeometryPoint();
            contourCS.Xaxis = xAx.ToGeometryVector();
            contourCS.Yaxis = yAx.ToGeometryVector();
            gContour.CoordinateSystem = contourCS;

            Autodesk.AdvanceSteel.Geometry.Matrix3d tMatrix = new Autodesk.AdvanceSteel.Geometry.Matrix3d();
            // The inverse of the contour frame maps model meters into contour-local coordinates.
            tMatrix.SetCoordSystem(origin, xAx, yAx, xAx.CrossProduct(yAx)).Invert();

            if (poly.IsCircle)
            {
                Autodesk.AdvanceSteel.Geometry.Point3d pCenter = poly.VertexInformation[0].Center.MMToMeter();
                pCenter.TransformBy(tMatrix);

                // A circle is written as one point at its local center, with the radius as its
                // bulge value. Example: a 10 mm radius gives bulge 0.01, the distance from first
                // vertex to center in meters.
                double radius = origin.DistanceTo(p2);
                gContour.AddPoint(pCenter.ToGeometryPoint());
                gContour.AddBulge(radius);
            }
            else
            {
                for (int i = 0; i < poly.VertexCount; i++)
                {
                    Autodesk.AdvanceSteel.Geometry.Point3d p1 = poly.Vertices[i];
                    Autodesk.AdvanceSteel.Geometry.Point3d p2T = poly.Vertices[(i + 1) % poly.VertexCount];
                    double bulge = poly.VertexInformation[i].GetBulge(p1, p2T, poly.Normal);

                    gContour.AddPoint(p1.MMToMeter().TransformBy(tMatrix).ToGeometryPoint());
                    gContour.AddBulge(bulge);
                }
            }
            
            // Both Z clips are turned off for every exported contour.
            gContour.Zclip1Distance = 0;
            gContour.Zclip2Distance = 0;
            gContour.HasZclip1 = 0;
            gContour.HasZclip2 = 0;

            return gContour;
        }

        /// <summary>
        /// True only when the element's family symbol is adaptive; the explicit cast needs a
        /// FamilyInstance.
        /// </summary>
        private static bool IsAdaptiveComponent(Autodesk.Revit.DB.Element elem)
        {
            bool ret = false;
            Autodesk.Revit.DB.Document doc = elem.Document;
            if (doc == null)
                return false;

            Autodesk.Revit.DB.FamilyInstance famInst = (Autodesk.Revit.DB.FamilyInstance)elem;
            if (famInst == null)
                return false;

            Autodesk.Revit.DB.FamilySymbol symbol = famInst.Symbol;
            if (symbol != null)
            {
                if (AdaptiveComponentInstanceUtils.IsAdaptiveFamilySymbol(symbol))
                    ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Only round holes are filled in; any other hole type is returned with default values.
        /// Diameter and locations are treated as feet and converted to meters, and the frame is
        /// converted unchanged.
        /// </summary>
        private ADVANCEEXCHANGEMODELLib16.GREXHole GetGREXHoleFromRvtHole(BIMConnect.Objects.Features.RevitHole hole)
        {
            if (hole == null)
                return null;

            ADVANCEEXCHANGEMODELLib16.GREXHole gHole = new ADVANCEEXCHANGEMODELLib16.GREXHoleClass();

            if (hole is BIMConnect.Objects.Features.RevitRoundHole)
            {
                BIMConnect.Objects.Features.RevitRoundHole roundHole = (BIMConnect.Objects.Features.RevitRoundHole)hole;
                gHole.CoordinateSystem = roundHole.CS.ToCoordinateSystem();
                gHole.Diameter = roundHole.Diameter.FeetToMeter();
                foreach (Autodesk.AdvanceSteel.Geometry.Point3d p in roundHole.Locations)
                {
                    gHole.AddLocation(p.FeetToMeter().ToGeometryPoint());
                }
            }
            return gHole;
        }
          
        #endregion Methods

        #region Properties       
        /// <summary>
        /// Setting this does not update the contour, _CS or the stored data; it takes effect at the
        /// next Revit creation.
        /// </summary>
        public double Thickness
        {
            get
            {
                return _thickness;
            }
            set
            {
                _thickness = value;
            }
        }

        public double Offset
        {
            get
            {
                return _offset;
            }
            set
            {
                _offset = value;
            }
        }

        public Autodesk.AdvanceSteel.Geometry.Vector3d Normal
        {
            get
            {
                return _normal;
            }
            set
            {
                _normal = value;
            }
        }

        public Autodesk.AdvanceSteel.Geometry.Polyline3d OuterContour
        {
            get
            {
                return _outerContour;
            }
            set
            {
                _outerContour = value;
            }
        }

        /// <summary>
        /// GetGTCObject and SetFromGTC overwrite this with a frame they compute.
        /// </summary>
        public Autodesk.AdvanceSteel.Geometry.Matrix3d CS
        {
            get
            {
                return _CS;
            }
            set
            {
                _CS = value;
            }
        }

        #endregion Properties

        /// <summary>
        /// Replaces an existing plate element with a fresh import of the exchange object. It
        /// registers the plate material first if it is unknown. It then removes the element's void
        /// cuts, the cutting instances, the element and, for generated plates, their family, and
        /// re-imports. Returns false only when no material is found.
        /// </summary>
        public static bool ConvertOldPlateToASPlate(Autodesk.Revit.DB.Document doc, ADVANCEEXCHANGEMODELLib16.IGREXPlate fileObject, Element element, UIApplication app)
        {
            ADVANCEEXCHANGEMODELLib16.IGREXMember member = fileObject as ADVANCEEXCHANGEMODELLib16.IGREXMember;
            ADVANCEEXCHANGEMODELLib16.GREXMaterial material = BIMConnect.Utils.RevitLinkUtils.TryCatch<ADVANCEEXCHANGEMODELLib16.GREXMaterial>(() => member.Material);
            if (material == null)
                return false;

            BIMConnect.Utils.MaterialStructure matStruct = BIMConnect.Utils.RevitMaterials.GetByKey(material.Name);
            if (matStruct == null)
            {
                BIMConnect.Utils.RevitMaterials.SetFromGTC(new List<ADVANCEEXCHANGEMODELLib16.IGREXObject>() { material });
                BIMConnect.Utils.RevitMaterials.SaveToRevit(app);
            }

            //element will be deleted and created from ASObject
            ElementId elementId = element.Id;
            ElementId familyElementId = ((FamilyInstance)element).Symbol.Family.Id;
            // Read before the delete below, because the element cannot be queried afterwards.
            bool isAdaptiveComponent = IsAdaptiveComponent(element);

            ICollection<Autodesk.Revit.DB.ElementId> features = InstanceVoidCutUtils.GetCuttingVoidInstances(element);
            foreach (Autodesk.Revit.DB.ElementId elementId2 in features)
            {
                Autodesk.Revit.DB.Element e = BIMConnect.Utils.RevitLinkUtils.GetElement(elementId2, doc);
                if (e != null)
                {
                    InstanceVoidCutUtils.RemoveInstanceVoidCut(doc, element, e);
                    doc.Delete(elementId2);
                }
            }
            doc.Delete(elementId);
            // Non-adaptive plates use a family generated for this one plate, so that family is
            // removed too; adaptive plate families are shared and kept.
            if (!isAdaptiveComponent)
                doc.Delete(familyElementId);

            BIMConnectImporter importer = new BIMConnectImporter(false);
            importer.ImportElement(fileObject, app, true);

            return true;
        }
    }
}
