using System;
using System.Linq;
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.FamilyMapping;
using Autodesk.FamilyMapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BIMConnect.Objects.Features;
using BIMConnect.Utils;
using Plane = Autodesk.AdvanceSteel.Geometry.Plane;

namespace BIMConnect.Objects
{
    /// <summary>
    /// A straight wall: its location line runs from StartPoint to EndPoint, and the contour's lowest and highest z
    /// give its base and top.
    /// </summary>
    class RevitPolygonalWall : RevitWall
    {
        public override SyncObjectType SyncType => SyncObjectType.Wall;

        public Vector3d Normal => Contour.Normal;

        /// <summary>
        /// Builds the exchange wall in metres, filed under a folder named after the wall's level and the project, and
        /// adds it to the model after its features.
        /// </summary>
        public override IGREXObject GetGTCObject(GREXModel model)
        {
            GREXWall wall = new GREXWall();
            SetInfo(wall);

            LevelStructure levelStructure;
            RevitLevels.LevelsTable.TryGetValue(LevelId, out levelStructure);
            var levelName = levelStructure != null ? levelStructure.GTCLevel.Name : BIMConnectResManager.GetString("R210");

            wall.Folder = BIMConnectResManager.GetString("R141") + "/" + levelName + "/" + model.ProjectName;
            wall.CADStartPoint = StartPoint.FeetToMeter().ToGeometryPoint();
            wall.CADEndPoint = EndPoint.FeetToMeter().ToGeometryPoint();
            wall.Normal = Normal.ToGeometryVector();
            wall.Thickness = Thickness.FeetToMeter();
            // The contour is the wall's mid-surface, half the thickness in from either side.
            wall.Offset = -wall.Thickness / 2;
            wall.AddPolyline(Contour.FeetToMeter());
            wall.CylinderRadius = 0;

            wall.Role = Role;
            wall.Name = Name;
            _featManager.SetAdapter(new Features.WallAdapter(wall));
            _featManager.SaveToGTC(model);
            model.AddObject(wall);
            return wall;
        }

        /// <summary>
        /// Reads a straight wall of the document (false for another element): the contour on its mid-surface, the end
        /// points of its location line, the thickness of its type, its name and its features.
        /// </summary>
        public override bool SetFromRevit(Document doc, Reference reference)
        {
            base.SetFromRevit(doc, reference);
            Wall wall = doc.GetElement(reference) as Wall;
            if (wall == null)
                return false;

            _featManager.SetFromRevit(doc, reference, Matrix3d.kIdentity);

            Parameter p = wall.WallType.get_Parameter(BuiltInParameter.WALL_ATTR_WIDTH_PARAM);
            Thickness = p.GetParameterValue<double>();

            ComputeContour(wall);

            if (wall.Location is LocationCurve location)
            {
                StartPoint = RevitLinkUtils.GetCurveEndPoint(location.Curve, 0).ToPoint3d();
                EndPoint = RevitLinkUtils.GetCurveEndPoint(location.Curve, 1).ToPoint3d();
            }

            Name = wall.Name;
            return true;
        }

        /// <summary>
        /// The outline of the wall's exterior side, moved half the thickness against the side's normal onto the
        /// mid-surface; an analytical outline of four points, brought onto that surface, takes its place. The contour
        /// stays as it is when the wall has no planar exterior side.
        /// </summary>
        private void ComputeContour(Wall wall)
        {
            Reference side = HostObjectUtils.GetSideFaces(wall, ShellLayerType.Exterior).FirstOrDefault();
            PlanarFace face = side == null ? null : wall.GetGeometryObjectFromReference(side) as PlanarFace;
            if (face == null)
                return;

            Plane midPlane = face.AsPlane();
            midPlane.TransformBy(Matrix3d.GetTranslation(midPlane.Normal * (-Thickness / 2)));

            Polyline3d outline = face.GetFaceContours().OrderByDescending(c => c.Area).FirstOrDefault();
            if (outline == null)
                return;
            Polyline3d analytical = RevitGeometryUtils.GetAnalyticalContour(wall);
            if (analytical != null && analytical.VertexCount == 4)
            {
                // It keeps the side's turn, so the normal still points out of the exterior side.
                if (analytical.Normal.DotProduct(outline.Normal) < 0)
                    analytical.Reverse();
                outline = new Polyline3d(analytical);
            }
            Contour = outline.Project(midPlane, midPlane.Normal);
        }

        /// <summary>
        /// Reads the exchange wall, converting metres to feet.
        /// </summary>
        public override bool SetFromGTC(IGREXObject grexObject)
        {
            base.SetFromGTC(grexObject);
            GREXWall wall = (GREXWall)grexObject;

            Contour = wall.ToPolyline().MeterToFeet();
            StartPoint = wall.CADStartPoint.ToPoint3d().MeterToFeet();
            EndPoint = wall.CADEndPoint.ToPoint3d().MeterToFeet();
            Thickness = wall.Thickness.MeterToFeet();
            Name = wall.Name;
            Role = wall.Role;

            _featManager.SetAdapter(new Features.WallAdapter(wall));
            _featManager.SetFromGTC();
            return true;
        }

        /// <summary>
        /// Creates a structural wall on the line between the end points, constrained between the levels of the
        /// contour's bottom and top, with the type of its thickness and material.
        /// </summary>
        public override Element CreateToRevit(UIApplication app, Element element)
        {
            Document doc = RevitLinkUtils.getActiveDocument(app);
            Point3d start = new Point3d(StartPoint.x, StartPoint.y, 0), end = new Point3d(EndPoint.x, EndPoint.y, 0);
            if (start.IsEqualTo(end))
                return null;

            Contour.GetExtents(out Point3d min, out Point3d max);
            Level levelTop = RevitLevels.GetRevitLevel(app, max.z);
            Level levelBottom = RevitLevels.GetRevitLevel(app, min.z);
            WallType wallType = RevitSymbols.GetOrCreateSymbol<WallType>(app, this);
            if (levelTop == null || levelBottom == null || wallType == null)
                return null;

            Line line = Line.CreateBound(new XYZ(start.x, start.y, levelBottom.ProjectElevation), new XYZ(end.x, end.y, levelBottom.ProjectElevation));
            Wall wall = Wall.Create(doc, line, levelBottom.Id, true);
            wall.WallType = wallType;

            Parameter p = wall.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE);
            ParameterUtils.SetParameterValue(ref p, levelTop.Id);
            p = wall.get_Parameter(BuiltInParameter.WALL_BASE_CONSTRAINT);
            ParameterUtils.SetParameterValue(ref p, levelBottom.Id);
            p = wall.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET);
            ParameterUtils.SetParameterValue(ref p, min.z - levelBottom.ProjectElevation);
            p = wall.get_Parameter(BuiltInParameter.WALL_TOP_OFFSET);
            ParameterUtils.SetParameterValue(ref p, max.z - levelTop.ProjectElevation);

            _featManager.CreateToRevit(doc, new Reference(wall));
            return wall;
        }
    }
}
