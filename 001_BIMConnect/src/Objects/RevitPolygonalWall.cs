using System;
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.FamilyMapping;
using Autodesk.FamilyMapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BIMConnect.Utils;

namespace BIMConnect.Objects
{
    /// <summary>
    /// A straight wall: its location line runs from StartPoint to EndPoint, and the contour's lowest and highest z
    /// give its base and top.
    /// </summary>
    class RevitPolygonalWall : RevitWall
    {
        public override SyncObjectType SyncType => SyncObjectType.Wall;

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
