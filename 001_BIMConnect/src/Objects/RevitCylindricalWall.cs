/*
 * Maps a curved Revit wall to and from a GREXWall exchange object, keeping the cylinder's axis
 * origin, axis direction and centre-line radius alongside the base wall data. SetFromRevit builds
 * the contour from the wall's cylindrical side faces through ComputeContour, which pushes each
 * corner it appends onto the centre-line cylinder with ProjectPoint. GetGTCObject and SetFromGTC
 * copy the fields across, converting lengths between feet on the Revit side and meters on the
 * exchange side. CreateToRevit rebuilds the wall from the contour: GetCurve turns one horizontal
 * contour edge into an arc around the axis, and the contour's lowest and highest z pick the base
 * and top levels and their offsets.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.AdvanceSteel.DocumentManagement;
using Autodesk.AdvanceSteel.Connection;
using Autodesk.FamilyMapping;
using Autodesk.FamilyMapping.Utils;
using ADVANCEEXCHANGEMODELLib16;
using Element = Autodesk.Revit.DB.Element;
using Point3d = Autodesk.AdvanceSteel.Geometry.Point3d;
using Polyline3d = Autodesk.AdvanceSteel.Geometry.Polyline3d;
using Plane = Autodesk.AdvanceSteel.Geometry.Plane;
using Wall = Autodesk.Revit.DB.Wall;
using BIMConnect.Utils;

namespace BIMConnect.Objects
{
    class RevitCylindricalWall : RevitWall
    {

        #region Constructor
        /// <summary>
        /// Radius starts at zero, the value that RevitFactoryObject.GetObject reads as a polygonal
        /// wall on the exchange side.
        /// </summary>
        public RevitCylindricalWall() 
            : base() 
        {
            AxeDirection = new Vector3d();
            AxeOrigin = new Point3d();
            Radius = 0;
        }
        #endregion
        #region Interface Methods
        public override IGREXObject GetGTCObject(GREXModel model)
        {
            GREXWall wall = new GREXWall();
            SetInfo(wall);

            // When LevelId is not in RevitLevels.LevelsTable, levelStructure stays null and the
            // folder uses the fallback resource string in place of a level name.
            LevelStructure levelStructure;
            RevitLevels.LevelsTable.TryGetValue(LevelId, out levelStructure);
            var levelName = levelStructure != null ? levelStructure.GTCLevel.Name : BIMConnectResManager.GetString("R210");

            // The folder path is three segments joined by '/': a fixed resource string, the level
            // name, then the model's project name.
            wall.Folder = BIMConnectResManager.GetString("R141") + "/" + levelName + "/" + model.ProjectName;
            // Revit lengths are in feet and the exchange model's in meters, so every point and
            // length goes through FeetToMeter, while Normal and AxeDirection are passed unscaled.
            wall.CADStartPoint = StartPoint.FeetToMeter().ToGeometryPoint();
            wall.CADEndPoint = EndPoint.FeetToMeter().ToGeometryPoint();
            wall.Normal = Normal.ToGeometryVector();
            wall.Thickness = Thickness.FeetToMeter();
            // The offset is minus half the thickness, e.g. a 0.3 m wall gets an offset of -0.15 m.
            wall.Offset = -wall.Thickness / 2;
            wall.AddPolyline(Contour.FeetToMeter());
            wall.CylinderRadius = Radius.FeetToMeter();

            wall.AxeOrigin = AxeOrigin.FeetToMeter().ToGeometryPoint();
            wall.AxeDirection = AxeDirection.ToGeometryVector();

            wall.Role = Role;
            wall.Name = Name;
            //Feature
            _featManager.SetAdapter(new Features.WallAdapter(wall));
            _featManager.SaveToGTC(model);
            model.AddObject(wall);
            return wall;
        }

        public override bool SetFromGTC(IGREXObject grexObject)
        {
            // The base class fills the shared fields first; the cast below expects a GREXWall and
            // throws InvalidCastException for any other type.
            base.SetFromGTC(grexObject);
            GREXWall wall = (GREXWall)grexObject;

            Contour = wall.ToPolyline().MeterToFeet();
            StartPoint = wall.CADStartPoint.ToPoint3d().MeterToFeet();
            EndPoint = wall.CADEndPoint.ToPoint3d().MeterToFeet();
            Thickness = wall.Thickness.MeterToFeet();
            Name = wall.Name;
            Role = wall.Role;

            // The axis direction is unitless, so only the origin and radius are converted back to
            // feet.
            AxeDirection = wall.AxeDirection.ToVector3d();
            AxeOrigin = wall.AxeOrigin.ToPoint3d().MeterToFeet();
            Radius = wall.CylinderRadius.MeterToFeet();

            // Features are read back through a WallAdapter over the same exchange wall, after all
            // geometry fields have been set.
            _featManager.SetAdapter(new Features.WallAdapter(wall));
            _featManager.SetFromGTC();
            return true;
        }

        public override bool SetFromRevit(Document doc, Reference reference)
        {
            // base.SetFromRevit runs before the type test, so for a non-wall element the base
            // fields may already be filled when false is returned.
            base.SetFromRevit(doc, reference);
            Element element = doc.GetElement(reference);
            if (!(element is Autodesk.Revit.DB.Wall))
                return false;

            // Features are read with an identity transform.
            _featManager.SetFromRevit(doc, reference, Matrix3d.kIdentity);
            Wall wall = (Wall)element;
            //Compute Contour
            ComputeContour(wall);

            //Create StartPoint, EndPoint
            if (wall.Location != null && wall.Location is Autodesk.Revit.DB.LocationCurve)
            {
                var curve = (wall.Location as Autodesk.Revit.DB.LocationCurve).Curve;
                // Indices 0 and 1 select the start and end of the location curve; without a
                // LocationCurve, StartPoint and EndPoint keep their earlier values.
                StartPoint = (RevitLinkUtils.GetCurveEndPoint(curve, 0)).ToPoint3d();
                EndPoint = (RevitLinkUtils.GetCurveEndPoint(curve, 1)).ToPoint3d();
            }

            //Thickness
            Parameter p = null;
            p = wall.WallType.get_Parameter(BuiltInParameter.WALL_ATTR_WIDTH_PARAM);
            // Thickness comes from the wall type's width parameter, not from the instance.
            Thickness = p.GetParameterValue<double>();

            Name = wall.Name;

            //Radius
            p = wall.get_Parameter(BuiltInParameter.WALL_CENTER_LINE_RADIUS);
            // This overwrites the averaged radius that ComputeContour stored, so the final Radius
            // is Revit's centre-line value while the contour points already sit at the averaged
            // radius.
            Radius = p.GetParameterValue<double>();

            return true;
        }

        public override Element CreateToRevit(UIApplication app, Element element)
        {
            // wall is declared outside the try so that, when an exception is caught, the element
            // created so far, or null, is still returned.
            Wall wall = null;
            try
            {
                Document doc = RevitLinkUtils.getActiveDocument(app);
                Autodesk.Revit.DB.Curve curve = GetCurve();
                if (curve == null)
                    return null;

                Point3d min, max;
                // The contour's extents give the wall's vertical span: min.z is the bottom and
                // max.z the top.
                Contour.GetExtents(out min, out max);

                double dfBottom = min.z;
                double dfTop = max.z;

                Autodesk.Revit.DB.Level levelTop = RevitLevels.GetRevitLevel(app, dfTop);
                if (levelTop == null)
                    return null;

                // The wall is created on the level found for the top elevation with the structural
                // flag set; the base and top constraints are set further down.
                wall = Wall.Create(doc, curve, levelTop.Id, true);
                if (wall == null)
                    return null;

                doc.Regenerate();
                var wallType = RevitSymbols.GetOrCreateSymbol<WallType>(app, this);
                if (wallType == null)
                {
                    // When no type or no bottom level can be found, the new wall is deleted before
                    // returning null.
                    doc.Delete(wall.Id);
                    return null;
                }
                wall.WallType = wallType;

                Autodesk.Revit.DB.Level levelBottom = RevitLevels.GetRevitLevel(app, dfBottom);
                if (levelBottom == null)
                {
                    doc.Delete(wall.Id);
                    return null;
                }

                // The top and base constraints are set to the two levels, and each offset is the
                // contour's extent minus that level's elevation: a bottom at 3 ft over a level at
                // 0 ft and a top at 12 ft over a level at 10 ft give a base offset of 3 ft and a
                // top offset of 2 ft.
                Parameter p = null;
                p = wall.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE);
                ParameterUtils.SetParameterValue(ref p, levelTop.Id);
                p = wall.get_Parameter(BuiltInParameter.WALL_BASE_CONSTRAINT);
                ParameterUtils.SetParameterValue(ref p, levelBottom.Id);
                p = wall.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET);
                ParameterUtils.SetParameterValue(ref p, dfBottom - levelBottom.ProjectElevation);
                p = wall.get_Parameter(BuiltInParameter.WALL_TOP_OFFSET);
                ParameterUtils.SetParameterValue(ref p, dfTop - levelTop.ProjectElevation);
                
                // Features are created only after the wall's type, levels and offsets are in
                // place.
                _featManager.CreateToRevit(doc, new Reference(wall));
            }
            catch (Exception)
            {

            }
            return wall;
        }
        #endregion

        #region Members
        public override SyncObjectType SyncType
        {
            get
            {
                return SyncObjectType.Wall;
            }
        }

        /// <summary>
        /// Normal has no setter and is read from Contour on each call, so reversing or replacing
        /// the contour changes it.
        /// </summary>
        public Vector3d Normal
        {
            get { return Contour.Normal; }
        }

        public Vector3d AxeDirection
        {
            get;
            set;
        }
        public Point3d AxeOrigin
        {
            get;
            set;
        }
        public double Radius
        {
            get;
            set;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Fills Contour, AxeDirection, AxeOrigin and Radius from the first interior and first
        /// exterior side faces. Nothing is set unless both faces are cylindrical, and any exception
        /// is swallowed, leaving whatever was set by then.
        /// </summary>
        private void ComputeContour(Wall wall)
        {
            try
            {
                IList<Autodesk.Revit.DB.Reference> refList = Autodesk.Revit.DB.HostObjectUtils.GetSideFaces(wall, Autodesk.Revit.DB.ShellLayerType.Interior);
                IList<Autodesk.Revit.DB.Reference> refList2 = Autodesk.Revit.DB.HostObjectUtils.GetSideFaces(wall, Autodesk.Revit.DB.ShellLayerType.Exterior);

                if (refList == null || refList.Count <= 0 || refList2 == null || refList2.Count <= 0)
                    return;

                Autodesk.Revit.DB.GeometryObject objRef0 = wall.GetGeometryObjectFromReference(refList[0]);
                Autodesk.Revit.DB.GeometryObject objRef1 = wall.GetGeometryObjectFromReference(refList2[0]);
                if (null == objRef0 || null == objRef1)
                    return;

                if (objRef0 is Autodesk.Revit.DB.CylindricalFace && objRef1 is Autodesk.Revit.DB.CylindricalFace)
                {
                    Autodesk.Revit.DB.CylindricalFace face0 = objRef0 as Autodesk.Revit.DB.CylindricalFace;
                    Autodesk.Revit.DB.CylindricalFace face1 = objRef1 as Autodesk.Revit.DB.CylindricalFace;
                    //Use the largest radius
                    Autodesk.Revit.DB.CylindricalFace ccFace = null;
                    double dfFace0Rad = face0.get_Radius(0).GetLength();
                    double dfFace1Rad = face1.get_Radius(0).GetLength();
                    if (dfFace0Rad < dfFace1Rad)
                        ccFace = face1;
                    else
                        ccFace = face0;

                    //Axe Direction & Origin
                    AxeDirection = ccFace.Axis.ToVector3d();
                    AxeOrigin = ccFace.Origin.ToPoint3d();
                    // The larger radius minus half the difference is the mean of the two radii,
                    // the centre line: faces of 10 ft and 9 ft give 10 - 0.5 = 9.5 ft.
                    Radius = ccFace.get_Radius(0).GetLength() - (Math.Abs(dfFace0Rad - dfFace1Rad) / 2);

                    //UV
                    Autodesk.Revit.DB.BoundingBoxUV bBox = ccFace.GetBoundingBox();

                    // The corners of the face's UV bounding box, evaluated on the face, give two
                    // opposite corners of the wall side.
                    Point3d min = (ccFace.Evaluate(bBox.Min)).ToPoint3d();
                    Point3d max = (ccFace.Evaluate(bBox.Max)).ToPoint3d();

                    //Plane on _min with axe direction
                    Plane minPlane = new Plane(min, AxeDirection);
                    //_max projected on minPlane
                    Point3d axeOriginMaxPlane = new Point3d(max);
                    // Each corner is projected along the axis onto the plane through the other
                    // corner, giving the two remaining corners; the four points then run min, max
                    // at min's height, max, min at max's height.
                    axeOriginMaxPlane = axeOriginMaxPlane.Project(minPlane, AxeDirection);
                    //Plane on _max with axe direction
                    Plane maxPlane = new Plane(max, AxeDirection);
                    //_min projected on maxPlane
                    Point3d axeOriginMinPlane = new Point3d(min);
                    axeOriginMinPlane = axeOriginMinPlane.Project(maxPlane, AxeDirection);
                    // All four points are pushed radially onto the centre-line cylinder, so the
                    // contour lies midway through the thickness.
                    ProjectPoint(ref min, Radius);
                    ProjectPoint(ref axeOriginMaxPlane, Radius);
                    ProjectPoint(ref max, Radius);
                    ProjectPoint(ref axeOriginMinPlane, Radius);

                    Contour.Append(min);
                    Contour.Append(axeOriginMaxPlane);
                    Contour.Append(max);
                    Contour.Append(axeOriginMinPlane);

                    //if we can compute the analytical polygon use that one instead (if it has 4 pts)
                    Polyline3d analyticalPolygon = RevitGeometryUtils.GetAnalyticalContour(wall);
                    // A four-vertex analytical contour replaces the face-based one after its
                    // points are also moved onto the centre-line radius; any other vertex count
                    // keeps the face-based contour.
                    if (null != analyticalPolygon && analyticalPolygon.VertexCount == 4)
                    {
                        Polyline3d newContour = new Polyline3d();
                        for (int ii = 0; ii < analyticalPolygon.VertexCount; ++ii)
                        {
                            Point3d pt = analyticalPolygon.Vertices[ii];
                            ProjectPoint(ref pt, Radius);
                            newContour.Append(pt);
                        }
                        Contour = new Polyline3d(newContour);
                    }

                    // The placement point is the axis origin moved by Radius along the face normal
                    // at the middle of the face's UV box.
                    Autodesk.Revit.DB.UV midUV = bBox.Min + 0.5 * (bBox.Max - bBox.Min);
                    Vector3d normal = ccFace.ComputeNormal(midUV).ToVector3d();
                    normal.Normalize();
                    normal = normal * Radius;
                    Point3d wallPlacePoint = new Point3d(AxeOrigin);
                    wallPlacePoint.Add(normal);
                    // The placement point is compared with the plane through the first contour
                    // vertex with the contour normal; when it lies on the positive side of that
                    // plane, the contour is reversed, which also flips Normal.
                    Point3d checkPtToCurve = new Plane(Contour.Vertices[0], Normal).GetClosestPointTo(wallPlacePoint);
                    Vector3d checkDir = wallPlacePoint.Subtract(checkPtToCurve);
                    //if it's different, we need to reverse the contour
                    if (checkDir.DotProduct(Contour.Normal) > 0)
                        Contour.Reverse();
                }
            }
            catch (System.Exception ex2)
            {
            }
        }

        /// <summary>
        /// Builds the wall's location arc from a horizontal contour edge, and returns null when the
        /// contour has fewer than three vertices.
        /// </summary>
        private Curve GetCurve()
        {
            if (Contour.VertexCount < 3)
                return null;

            //Start, Middle
            Point3d ptStart = Contour.Vertices[0];
            Point3d ptMiddle = Contour.Vertices[1];
            Point3d ptEnd = Contour.Vertices[2];
            Vector3d so = ptMiddle.Subtract(ptStart);
            // If the first edge is not perpendicular to the axis, it runs along the wall's height,
            // so the edge from vertex 1 to vertex 2 is used instead.
            if (!so.IsPerpendicularTo(AxeDirection))     //ptMiddle could be at wall end ...
            {
                ptStart = new Point3d(ptMiddle);
                ptMiddle = new Point3d(ptEnd);
                so = ptMiddle.Subtract(ptStart);
            }
            Plane startPlane = new Plane(ptStart, AxeDirection);
            // origin is the axis point at the start's height, and dfRadius is the start's distance
            // from it.
            Point3d origin = startPlane.GetClosestPointTo(AxeOrigin);
            double dfRadius = ptStart.DistanceTo(origin);
            Vector3d toStart = ptStart.Subtract(origin).Normalize();
            Vector3d toMid = ptMiddle.Subtract(origin).Normalize();
            Vector3d rotationAxis = new Vector3d(AxeDirection);
            // The rotation axis is flipped when the cross product of the axis and the edge points
            // against the contour normal, so the angle from start to end is measured in the
            // direction the arc runs.
            if (AxeDirection.CrossProduct(so).DotProduct(Normal) < 0)
                rotationAxis.Negate();
            // Half the angle from start to end gives the arc's midpoint: with the start at 0
            // degrees and the end at 90 degrees, toStart is turned 45 degrees and scaled to
            // dfRadius from origin.
            double dfAngleMid = toStart.GetAngleTo(toMid, rotationAxis);
            toStart.RotateBy(dfAngleMid / 2, rotationAxis);
            toStart = toStart * dfRadius;
            // ptMid is the arc's midpoint while ptMiddle is the arc's end; the curve is created
            // from start, end and midpoint in that order.
            Point3d ptMid = new Point3d(origin);
            ptMid.Add(toStart);

            //foot printDirection
            return RevitLinkUtils.CreateCurve(ptStart.ToXYZ(), ptMiddle.ToXYZ(), ptMid.ToXYZ());
        }

        /// <summary>
        /// Moves pt, within its own plane perpendicular to the axis, to distance dfNewDist from the
        /// axis: with the axis along Z through the origin, (3, 4, 7) at a distance of 10 becomes
        /// (6, 8, 7).
        /// </summary>
        private void ProjectPoint(ref Point3d pt, double dfNewDist)
        {
            Plane ptPlane = new Plane(pt, AxeDirection);
            Point3d axisPoint = new Point3d(AxeOrigin);
            axisPoint = axisPoint.OrthoProject(ptPlane);
            Vector3d directionPt = pt.Subtract(axisPoint).Normalize();
            directionPt = directionPt * dfNewDist;
            pt = new Point3d(axisPoint);
            pt.Add(directionPt);
        }
        #endregion
    }
}
