/*
 * Converts a contour cut-out between Advance Steel notches, a GREX contour exchange object and a
 * Revit opening. SetFromAS or SetFromGTC fill the contour in feet together with the z-clip flags,
 * distances and normals, and BuildContourType sorts the contour into rectangular, circular or
 * polygonal. The lower and upper ranges read by CalculateClips stay 0.0 unless
 * CalculateAdditionalParameters has run against the host surface. CreateToRevit first tries a
 * native wall or floor opening. If that fails, it builds a mass family holding a void extrusion,
 * loads it, places it and cuts the host with it.
 */
using System;
using System.IO;
using System.Linq;
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.AdvanceSteel.ConstructionHelper;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.FamilyMapping;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using BIMConnect.Utils;
using RevitAPI = Autodesk.Revit.DB;

namespace BIMConnect.Objects.Features
{
    /// <summary>
    /// Cut-out whose contour becomes either a hosted Revit opening or a void mass instance cut into
    /// its host.
    /// </summary>
    public class RevitCutOut : RevitFeatureBase
    {
        #region private fields

        /// <summary>
        /// Cached classification of _contour. It stays NotSet until BuildContourType sees a valid
        /// contour, and the Shape getter retries that lazily.
        /// </summary>
        private CutOutShape _featureType;
        /// <summary>
        /// Boundary of the cut-out in feet, in model coordinates once SetFromGTC or SetFromAS has
        /// converted it.
        /// </summary>
        private Polyline3d _contour;

        /// <summary>
        /// Z positions of the host surface's two faces, measured in the contour's own frame.
        /// CalculateAdditionalParameters sets them and CalculateClips uses them as extrusion bounds
        /// when no z-clip is given.
        /// </summary>
        private double _upperRange;
        private double _lowerRange;

        #endregion

        #region enumerations

        /// <summary>
        /// Shape classes produced by BuildContourType. NotSet marks a contour that has not been
        /// classified or is invalid.
        /// </summary>
        public enum CutOutShape
        {
            NotSet = -1,
            Rectangular = 0,
            Polygonal = 1,
            Circular = 2
        }

        #endregion

        #region Constructors and destructors

        /// <summary>
        /// Starts with an empty contour, all clip flags cleared and zero ranges. The null normal is
        /// never stored because the NONE case creates fresh vectors.
        /// </summary>
        public RevitCutOut() : base()
        {
            _contour = new Polyline3d();
            this.BuildClips(eZClip.NONE, 0, 0, null);
            _featureType = CutOutShape.NotSet;

            _upperRange = 0.0;
            _lowerRange = 0.0;
        }

        /// <summary>
        /// Like the default constructor, but takes the given contour and classifies it at once.
        /// </summary>
        public RevitCutOut(Polyline3d contour) : base()
        {
            _contour = new Polyline3d(contour);
            this.BuildClips(eZClip.NONE, 0, 0, null);
            _featureType = CutOutShape.NotSet;
            _upperRange = 0.0;
            _lowerRange = 0.0;

            this.BuildContourType();
        }

        #endregion
        #region properties

        #region override properties

        public override FeatureType FeatType => FeatureType.CutOut;

        public override SyncObjectType SyncType => SyncObjectType.Opening;

        #endregion

        #region own properties

        /// <summary>
        /// Every assignment reclassifies the shape, so Shape always matches the contour set here.
        /// </summary>
        public Polyline3d Contour
        {
            get => _contour;
            set
            {
                _contour = new Polyline3d(value);
                this.BuildContourType();
            }
        }

        /// <summary>
        /// Classifies on first read if still NotSet. For a null or invalid contour the result
        /// remains NotSet.
        /// </summary>
        public CutOutShape Shape
        {
            get
            {
                if (_featureType == CutOutShape.NotSet)
                {
                    this.BuildContourType();
                }

                return _featureType;
            }
        }

        /// <summary>
        /// Clip 1 holds the upper z-clip and clip 2 the lower one, as BuildClips assigns them from
        /// the Advance Steel clip type.
        /// </summary>
        public bool HasZClip1 { get; set; }
        public bool HasZClip2 { get; set; }
        public double ZClip1Distance { get; set; }

        public double ZClip2Distance { get; set; }

        public Vector3d ZClip1Normal { get; set; }

        public Vector3d ZClip2Normal { get; set; }

        #endregion properties

        #endregion properties

        #region own methods

        /// <summary>
        /// Leaves _featureType untouched when the contour is null or invalid, so a previous
        /// classification survives.
        /// </summary>
        private void BuildContourType()
        {
            if (_contour != null && _contour.IsValid)
            {
                var vertexCount = _contour.VertexCount;
                var isArced = _contour.VertexInformation.Any(x => x.Type == VertexInfo.VertexInfoType.ARC_DEFINE);

                // Four straight vertices count as rectangular only when opposite sides are
                // parallel and adjacent sides perpendicular within 1e-5; otherwise they are
                // polygonal.
                if (vertexCount == 4 && isArced == false)
                {
                    var p1 = _contour.Vertices[0];
                    var p2 = _contour.Vertices[1];
                    var p3 = _contour.Vertices[2];
                    var p4 = _contour.Vertices[3];

                    // line1 and line2 are the opposite sides p2→p1 and p3→p4, line3 and line4 the
                    // other pair. For (0,0),(2,0),(2,1),(0,1), line1=line2=(-2,0) and
                    // line3=line4=(0,-1), so the contour is rectangular.
                    var line1 = p1.Subtract(p2);
                    var line2 = p4.Subtract(p3);
                    var line3 = p2.Subtract(p3);
                    var line4 = p1.Subtract(p4);
                    var tol = new Tol(0.00001, 0.00001);
                    if (line1.IsParallelTo(line2, tol) && line3.IsParallelTo(line4, tol) &&
                        line1.IsPerpendicularTo(line3, tol))
                    {
                        _featureType = CutOutShape.Rectangular;
                    }
                    else
                    {
                        _featureType = CutOutShape.Polygonal;
                    }
                }
                else if (vertexCount == 1 && isArced)
                {
                    _featureType = CutOutShape.Circular;
                }
                else
                {
                    _featureType = CutOutShape.Polygonal;
                }
            }
        }

        /// <summary>
        /// Copies an Advance Steel clip type into the z-clip properties. Cleared slots get zero
        /// distance and a new zero vector. Both active slots share the notch normal, and an unknown
        /// clip type leaves the properties as they were.
        /// </summary>
        private void BuildClips(eZClip clip, double upperClip, double lowerClip, Vector3d notchNormal)
        {
            switch (clip)
            {
                case eZClip.NONE:
                    HasZClip1 = false;
                    HasZClip2 = false;
                    ZClip1Distance = 0;
                    ZClip2Distance = 0;
                    ZClip1Normal = new Vector3d();
                    ZClip2Normal = new Vector3d();
                    break;

                case eZClip.BOTH:
                    HasZClip1 = true;
                    HasZClip2 = true;
                    ZClip1Distance = upperClip;
                    ZClip2Distance = lowerClip;
                    ZClip1Normal = notchNormal;
                    ZClip2Normal = notchNormal;
                    break;

                case eZClip.UPPER:
                    HasZClip1 = true;
                    HasZClip2 = false;
                    ZClip1Distance = upperClip;
                    ZClip2Distance = 0;
                    ZClip1Normal = notchNormal;
                    ZClip2Normal = new Vector3d();
                    break;

                case eZClip.LOWER:
                    HasZClip1 = false;
                    HasZClip2 = true;
                    ZClip1Distance = 0;
                    ZClip2Distance = lowerClip;
                    ZClip1Normal = new Vector3d();
                    ZClip2Normal = notchNormal;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Returns null whenever no native opening applies: the host is neither wall nor floor, a
        /// z-clip is set, a wall cut-out is not rectangular, or Revit throws. CreateToRevit then
        /// falls back to a void extrusion.
        /// </summary>
        private Opening CreateOpening(Document doc, Element element)
        {
            Opening opening = null;

            //create an opening in any host which is either a wall or a floor
            //only rectangular and polygonal ones will work
            if (element is Wall && HasZClip1 == false && HasZClip2 == false && Shape == CutOutShape.Rectangular)
            {
                // Vertices 0 and 2 of a four-vertex rectangle are diagonal corners, which is what
                // the wall opening call takes.
                var p1 = _contour.Vertices[0].ToXYZ();
                var p2 = _contour.Vertices[2].ToXYZ();

                try
                {
                    opening = doc.Create.NewOpening((Wall)element, p1, p2);

                    var baseLevelId = element.get_Parameter(BuiltInParameter.WALL_BASE_CONSTRAINT).AsElementId();
                    var topLevelId = element.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE).AsElementId();

                    var baseLevel = doc.GetElement(baseLevelId) as Level;
                    var topLevel = doc.GetElement(topLevelId) as Level;

                    opening.get_Parameter(BuiltInParameter.INSTANCE_HEAD_LEVEL_PARAM).Set(baseLevel.Id);
                    opening.get_Parameter(BuiltInParameter.INSTANCE_SILL_LEVEL_PARAM).Set(topLevel.Id);
                    // Each height is the corner z minus the elevation of the level assigned just
                    // above. With both levels at elevation 0 and corners at z 3 and 6, the sill
                    // becomes 3 and the head 6.
                    opening.get_Parameter(BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM)
                        .Set(Math.Min(p1.Z, p2.Z) - topLevel.ProjectElevation);
                    opening.get_Parameter(BuiltInParameter.INSTANCE_HEAD_HEIGHT_PARAM)
                        .Set(Math.Max(p1.Z, p2.Z) - baseLevel.ProjectElevation);
                }
                catch (Exception)
                {
                    opening = null;
                }
            }
            else if (element is Floor && HasZClip1 == false && HasZClip2 == false)
            {
                // Any contour shape is accepted for floors because the whole curve loop is passed.
                // The true argument asks Revit to cut perpendicular to the face.
                var contour = _contour.ToCurveLoop().ToCurveArray();
                try
                {
                    //this will create a floor opening painting a hole in the floor. But the shape is not flexible. It just cuts in a shape
                    // of the boundry curves in the contour
                    opening = doc.Create.NewOpening((Floor)element, contour, true);
                }
                catch (Exception)
                {
                    opening = null;
                }
            }

            return opening;
        }

        /// <summary>
        /// Runs inside the mass family document on a copy of the contour, so _contour itself is not
        /// moved. Returns false if no sketch plane is made, otherwise whether the form was created.
        /// </summary>
        private bool CreateExtrusionOpening(Document doc)
        {
            var contourCopy = new Polyline3d(_contour);
            var normal = contourCopy.Normal.Normalize();
            double upper;
            double lower;
            this.CalculateClips(out upper, out lower);

            //offset countour by lower value and extrusion from it will start at the lower only. Used when a lower or no Zclip is available
            //the length of tyhe extrusion is calculate accordingly
            var translationMatrix = Matrix3d.GetTranslation(normal * (lower));
            // The copy is shifted by lower along its unit normal and extruded by upper minus
            // lower. For example, lower -0.1 and upper 0.6 shift it 0.1 ft against the normal and
            // extrude 0.7 ft along it.
            contourCopy.TransformBy(translationMatrix);
            var extrusionOffset = (upper - lower) * normal;

            //get a sketch plane for the contour
            var contourNormal = contourCopy.Normal.ToXYZ();
            var contourOrigin = contourCopy.Vertices[0].ToXYZ();
            var plane = RevitAPI.Plane.CreateByNormalAndOrigin(contourNormal, contourOrigin);
            var sketchPlane = SketchPlane.Create(doc, plane);

            if (sketchPlane == null)
            {
                return false;
            }

            var curveArray = contourCopy.ToCurveLoop().ToCurveArray();
            var arr = new ReferenceArray();
            // Each non-null curve becomes a model curve on the sketch plane, and the references of
            // these curves form the extrusion profile.
            foreach (Curve curve in curveArray)
            {
                if (curve != null)
                {
                    var mc = doc.FamilyCreate.NewModelCurve(curve, sketchPlane);
                    arr.Append(mc.GeometryCurve.Reference);
                }
            }

            // A false first argument makes a void form, which is what allows the instance to cut
            // its host later.
            var form = doc.FamilyCreate.NewExtrusionForm(false, arr, extrusionOffset.ToXYZ());
            return form != null;
        }

        /// <summary>
        /// Chooses the extrusion bounds along the contour normal. Given clip distances are used as
        /// they are, and a missing bound comes from the host face ranges pushed 0.1 ft outward.
        /// </summary>
        private void CalculateClips(out double upper, out double lower)
        {
            var topClip = _upperRange;
            var bottomClip = _lowerRange;

            //the top clip position and bootm clip positions are the same. This can happen if same surface is selected for calculating both
            //the clips. Add a little bit to the top and a little bit to the bottom of the clip ranges. This will make sure that the top and bottom of the
            //Extrusion form does not overlap
            if (Math.Abs(topClip - bottomClip) < 0.01)
            {
                // Equal ranges take the else branch. Top and bottom both at 1.0 become 0.95 and
                // 1.05, and the no-clip case below then gives upper 0.85 and lower 1.15.
                if (topClip > bottomClip)
                {
                    topClip += 0.05;
                    bottomClip -= 0.05;
                }
                else
                {
                    topClip -= 0.05;
                    bottomClip += 0.05;
                }
            }

            //0.1 feet is added to the lower and upper if no  clip is availabe
            var adder = 0.1;

            // With both clips set, the surface ranges are ignored entirely.
            if (HasZClip1 && HasZClip2)
            {
                upper = ZClip1Distance;
                lower = ZClip2Distance;
            }
            else if (HasZClip1)
            {
                // Only an upper clip is set. The lower bound is the bottom face moved 0.1 ft
                // further away from the top face, whichever way the range runs.
                upper = ZClip1Distance;
                lower = bottomClip;
                if (bottomClip < topClip)
                {
                    lower -= adder;
                }
                else
                {
                    lower = lower + adder;
                }
            }
            else if (HasZClip2)
            {
                // Only a lower clip is set. The upper bound is the top face moved 0.1 ft further
                // away from the bottom face.
                lower = ZClip2Distance;
                upper = topClip;
                if (topClip > bottomClip)
                {
                    upper = upper + adder;
                }
                else
                {
                    upper -= adder;
                }
            }
            else
            {
                // No clips are set, so both faces are widened by 0.1 ft. Bottom 0 and top 0.5 give
                // lower -0.1 and upper 0.6.
                lower = bottomClip;
                upper = topClip;
                if (lower < upper)
                {
                    lower -= adder;
                    upper += adder;
                }
                else
                {
                    lower += adder;
                    upper -= adder;
                }
            }
        }

        #region help methods

        /// <summary>
        /// Dividing by thickness, adding 1 and then undoing both reduces to the offset in feet.
        /// Thickness 0.5 ft and offset -0.25 ft give index 0.5 and a lower face at -0.25.
        /// </summary>
        private double GetLowerZPos(IGREXSurface surface)
        {
            var thickness = surface.Thickness.MeterToFeet();
            var index = surface.Offset.MeterToFeet() / thickness + 1.0;
            return thickness * (index - 1);
        }

        /// <summary>
        /// Same index as GetLowerZPos, one thickness higher. With the numbers above the upper face
        /// is at 0.25.
        /// </summary>
        private double GetUpperZPos(IGREXSurface surface)
        {
            var thickness = surface.Thickness.MeterToFeet();
            var index = surface.Offset.MeterToFeet() / thickness + 1.0;
            return thickness * (index);
        }

        #endregion

        #endregion own methods

        #region interface implementations

        #region ISyncPair

        /// <summary>
        /// A null host gives null. Otherwise the result is a native opening, a void mass instance,
        /// or null when the fallback fails.
        /// </summary>
        public override Element CreateToRevit(UIApplication app, Element element)
        {
            if (element == null)
            {
                return null;
            }

            var doc = RevitLinkUtils.getActiveDocument(app);

            //if possible create a proper opening otherwise creation will continue as a generic extrusion
            Element opening = CreateOpening(doc, element);
            if (opening != null)
            {
                return opening;
            }

            // The metric mass template is preferred, and the imperial one is used when the metric
            // file is absent.
            var templatePath = Path.Combine(app.Application.FamilyTemplatePath, @"Conceptual Mass\Metric Mass.rft");
            if (!File.Exists(templatePath))
            {
                templatePath = Path.Combine(app.Application.FamilyTemplatePath, @"Conceptual Mass\Mass.rft");
            }

            FamilyInstance inst = null;
            Document familyDoc = null;
            try
            {
                familyDoc = app.Application.NewFamilyDocument(templatePath);

                RevitFamily.SetFamilyOptions(familyDoc);

                // The extrusion is built from this cut-out's contour and clips, so the clip ranges
                // must already be set at this point.
                var success = familyDoc.StartAndCommit(BIMConnectResManager.GetString("R179"),
                    () => CreateExtrusionOpening(familyDoc));

                // The family name includes the host id and the cut-out's id, so each cut-out gets
                // its own opening family.
                var familyName = "Opening_" + element.Id + "_" + Id;
                // The family file is saved, loaded into the project and then deleted, whether or
                // not the extrusion succeeded.
                var famFile = RevitFamily.SaveAsFamily(familyDoc, familyName);
                var symbol = RevitFamily.LoadFamily(doc, famFile, familyName);

                RevitFamily.DeleteFamilyFile(famFile);
                if (success && symbol != null)
                {
                    if (symbol.IsActive == false)
                    {
                        symbol.Activate();
                    }

                    // Placed at the origin, so the void keeps the position its contour coordinates
                    // gave it in the family.
                    inst = doc.Create.NewFamilyInstance(XYZ.Zero, symbol, StructuralType.NonStructural);

                    if (inst != null)
                    {
                        // The document is regenerated so the new instance's geometry is current
                        // before the void cut is added.
                        doc.Regenerate();

                        // A host that cannot be cut with a void still has the instance returned,
                        // just without the cut.
                        if (InstanceVoidCutUtils.CanBeCutWithVoid(element))
                        {
                            InstanceVoidCutUtils.AddInstanceVoidCut(doc, element, inst);
                        }

                        opening = inst;
                    }
                }
            }
            catch (Exception)
            {
                // A failure gives null and leaves no uncut instance behind, nor an open family
                // document.
                if (inst != null)
                    doc.Delete(inst.Id);
                if (familyDoc != null && familyDoc.IsValidObject)
                    familyDoc.Close(false);
            }

            return opening;
        }

        #endregion ISyncPair

        #region IFeature

        /// <summary>
        /// Returns null for a missing or invalid contour. The points are written in meters, local
        /// to the contour's own coordinate system, which is stored combined with the owner's
        /// system.
        /// </summary>
        public override IGREXObject GetGTCObject(GREXModel model)
        {
            if (_contour == null || !_contour.IsValid)
            {
                return null;
            }

            var contour = new GREXContourClass();

            SetInfo(contour);
            var con = new Polyline3d(_contour).FeetToMeter();
            contour.Zclip1Distance = ZClip1Distance.FeetToMeter();
            contour.Zclip2Distance = ZClip2Distance.FeetToMeter();

            var cs = con.GetCS();
            con.TransformBy(cs.GetInverse());
            contour.CoordinateSystem = (OwnerCS.FeetToMeter() * cs).ToCoordinateSystem();

            // A circle is written as one center point with its radius in the bulge slot.
            // SetFromGTC reads this back when the point count is 1.
            if (con.IsCircle)
            {
                var vertex = con.VertexInformation[0];
                var center = vertex.Center;
                var radius = vertex.Radius;

                contour.AddPoint(center.ToGeometryPoint());
                contour.AddBulge(radius);
            }
            else
            {
                // Each vertex is written with the bulge of the arc to the next vertex, and the
                // modulo wraps the last vertex to the first. Straight segments get a bulge of 0.
                for (var index = 0; index < con.VertexCount; index++)
                {
                    var pt1 = con.Vertices[index];
                    var pt2 = con.Vertices[(index + 1) % con.VertexCount];
                    var bulge = 0.0;
                    var vertex = con.VertexInformation[index];
                    if (vertex.Type == VertexInfo.VertexInfoType.ARC_DEFINE)
                    {
                        bulge = vertex.GetBulge(pt1, pt2, con.Normal);
                    }

                    contour.AddPoint(pt1.ToGeometryPoint());
                    contour.AddBulge(bulge);
                }
            }

            // The clip flags are written as 0 or 1.
            contour.HasZclip1 = Convert.ToInt32(HasZClip1);
            contour.HasZclip2 = Convert.ToInt32(HasZClip2);
            return contour;
        }

        /// <summary>
        /// Points are appended to the existing _contour in the contour's local frame and in meters,
        /// and only then scaled and placed. Always returns true. The shape is classified later by
        /// the Shape getter.
        /// </summary>
        public override bool SetFromGTC(IGREXObject grexObject)
        {
            //set Base
            base.SetFromGTC(grexObject);

            var contour = grexObject as GREXContour;
            var normal = new Vector3d(0, 1, 0);
            var planeNormal = new Vector3d(0, 0, 1);
            var count = contour.NbOfPoints;
            if (count == 1)
            {
                var center = contour.get_Point(0).ToPoint3d();
                var radius = contour.get_Bulge(0);
                // The circle is rebuilt as one arc vertex on the (0,0,1) plane, starting at center
                // plus radius along +Y. A radius of 2 around the origin starts at (0,2,0).
                var info = new VertexInfo(radius, center, planeNormal);
                var p = center + normal * radius;
                _contour.Append(p, info);
                _contour.IsClosed = true;
            }
            else
            {
                for (var index = 0; index < count; index++)
                {
                    var pt1 = contour.get_Point(index).ToPoint3d();
                    var pt2 = contour.get_Point((index + 1) % count).ToPoint3d();
                    var bulge = contour.get_Bulge(index);
                    // A bulge that counts as zero under ISEQUAL gives a straight vertex. Any other
                    // bulge defines an arc from this point to the next one, wrapping at the end.
                    if (!RevitLinkUtils.ISEQUAL(bulge, 0))
                    {
                        var info = new VertexInfo(pt1, pt2, planeNormal, bulge);
                        _contour.Append(pt1, info);
                    }
                    else
                    {
                        _contour.Append(pt1);
                    }
                }
            }

            // The contour is first scaled to feet, then placed by its own coordinate system (also
            // converted to feet), and finally by the owner's system. This reverses the steps in
            // GetGTCObject.
            var cs = contour.CoordinateSystem.ToMatrix3d().MeterToFeet();
            _contour = _contour.MeterToFeet();
            _contour.TransformBy(cs);
            _contour.TransformBy(OwnerCS);
            HasZClip1 = (bool)Convert.ChangeType(contour.HasZclip1, typeof(bool));
            HasZClip2 = (bool)Convert.ChangeType(contour.HasZclip2, typeof(bool));

            // A cleared flag leaves the matching distance and normal at whatever value they held
            // before.
            if (HasZClip1)
            {
                ZClip1Distance = contour.Zclip1Distance.MeterToFeet();
                ZClip1Normal = contour.Zclip1Normal.ToVector3d();
            }

            if (HasZClip2)
            {
                ZClip2Distance = contour.Zclip2Distance.MeterToFeet();
                ZClip2Normal = contour.Zclip2Normal.ToVector3d();
            }

            Id = contour.ID;

            return true;
        }

        /// <summary>
        /// Set from Advance Steel object. Only objects of BeamMultiContourNotch or PlateContourNotch are taken into account.
        /// </summary>
        public override void SetFromAS(Document doc, FeatureObject fo)
        {
            //set sbase
            base.SetFromAS(doc, fo);

            //contour
            if (fo is BeamMultiContourNotch)
            {
                var feature = fo as BeamMultiContourNotch;
                var polygon = feature.GetPolygon();
                // A non-zero gap enlarges the polygon before the millimeter-to-feet conversion, so
                // the gap is applied in the notch's own units.
                if (feature.UseGap && !RevitLinkUtils.ISEQUAL(feature.Gap, 0.0))
                {
                    polygon.Expand(feature.Gap);
                }

                _contour = polygon.MMToFeet();
                // The clip distances are converted from millimeters to feet to match the contour.
                this.BuildClips(feature.ClipType, feature.GetUpperClip().MMToFeet(), feature.GetLowerClip().MMToFeet(), feature.Normal);
                this.BuildContourType();
            }
            else if (fo is PlateContourNotch)
            {
                // Same handling as the beam notch. Feature objects of any other type change
                // nothing beyond what base.SetFromAS sets.
                var feature = fo as PlateContourNotch;
                var polygon = feature.GetPolygon();
                if (feature.UseGap && !RevitLinkUtils.ISEQUAL(feature.Gap, 0.0))
                {
                    polygon.Expand(feature.Gap);
                }

                _contour = polygon.MMToFeet();
                this.BuildClips(feature.ClipType, feature.GetUpperClip().MMToFeet(), feature.GetLowerClip().MMToFeet(), feature.Normal);
                this.BuildContourType();
            }
        }

        public override bool CalculateAdditionalParameters<T>(FeatureAdapter<T> adapter)
        {
            // Returns false, leaving both ranges unchanged, if the base fails, the item is not an
            // IGREXSurface or its outline is invalid.
            var ret = base.CalculateAdditionalParameters(adapter);
            if (!ret)
            {
                return ret;
            }

            var item = adapter.GetItem();
            if (!(item is IGREXSurface))
            {
                return false;
            }

            var surface = item as IGREXSurface;
            var plate = surface.ToPolyline().MeterToFeet();
            if (!plate.IsValid)
            {
                return false;
            }

            var surfaceNormal = surface.Normal.ToVector3d();
            var firstVertex = plate.Vertices.FirstOrDefault();
            var firstVertexTranslated = new Point3d();
            // When the contour normal points along the surface normal, the upper face goes to
            // firstVertexTranslated. Otherwise the two faces are swapped, so the translated point
            // is always the face the contour normal points toward.
            if (_contour.Normal.DotProduct(surfaceNormal) > 0)
            {
                firstVertexTranslated = firstVertex + (surfaceNormal * this.GetUpperZPos(surface));
                firstVertex = firstVertex + (surfaceNormal * this.GetLowerZPos(surface));
            }
            else
            {
                firstVertexTranslated = firstVertex + (surfaceNormal * this.GetLowerZPos(surface));
                firstVertex = firstVertex + (surfaceNormal * this.GetUpperZPos(surface));
            }

            //get the Cs of the surface and contour. Compare it and make a transformation matrix to bring both of them to one plane
            //this will bring the both featrures to one plane and hence coplanar (icnliuded in the distance calculation)
            var cs1 = plate.GetCS();
            // The surface's frame is inverted and combined with the contour's frame so both face
            // points can be expressed in the contour's coordinates.
            var inv = cs1.GetInverse();
            var cs2 = _contour.GetCS();
            cs2 = cs2.TransformBy(inv);
            cs2 = inv.PreMultBy(cs2.WCS2This());
            firstVertex.TransformBy(cs2);
            firstVertexTranslated.TransformBy(cs2);

            // After the transform the z values measure distance along the contour's frame. They
            // become the lower and upper ranges that CalculateClips and CreateExtrusionOpening
            // use.
            _lowerRange = firstVertex.z;
            _upperRange = firstVertexTranslated.z;

            return true;
        }

        #endregion IFeature

        #endregion interface implementation
    }
}
