/*
 * Converts a continuous footing under a wall between a Revit WallFoundation and the exchange
 * model's footing object. Going out, SetFromRevit reads the sizes, material, level, a start and
 * end point and an arc bulge from the Revit geometry, and registers a rectangular section when
 * none matches. GetGTCObject then builds the exchange footing in metres and links it to the
 * exchange wall with the stored wall id. Coming in, SetFromGTC reads the line, section sizes and
 * wall id, converted to feet, and CreateToRevit places a footing of a matching type under the
 * Revit wall linked to that id. The stored wall id is the link shared by both directions, and zero
 * means no wall.
 */
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.FamilyMapping;
using Autodesk.FamilyMapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BIMConnect.ExtensibleStorage;
using BIMConnect.Utils;
using System;
using System.Linq;
using Plane = Autodesk.AdvanceSteel.Geometry.Plane;

namespace BIMConnect.Objects
{
  public class RevitFootingC : RevitObject
  {
    /// <summary>
    /// Exchange id of the wall this footing sits on, or 0 for none. SetFromGTC sets it from the
    /// exchange wall and SetFromRevit from the value stored against the Revit wall's UniqueId;
    /// GetGTCObject and CreateToRevit read it.
    /// </summary>
    private int _aldenorWallId;

    /// <summary>
    /// Offset in metres from the midpoint of the footing's chord to the midpoint of its arc; it
    /// stays the zero vector for a straight footing.
    /// </summary>
    private Vector3d _bulge;

    public string Role { get; set; }
    public string Name { get; set; }
    public string Standard { get; set; }
    public Point3d StartPoint { get; set; }
    public Point3d EndPoint { get; set; }
    public double Thickness { get; set; }
    public double Width { get; set; }
    public double BaseWidth { get; private set; }

    public override SyncObjectType SyncType
    {
      get
      {
        return SyncObjectType.ContinuousFooting;
      }
    }

    /// <summary>
    /// These defaults hold until SetFromGTC or SetFromRevit overwrite them; SetFromGTC keeps Width,
    /// Thickness and Standard when the footing has no start section.
    /// </summary>
    public RevitFootingC()
    {
      Name = string.Empty;
      Role = "Standard";
      Standard = string.Empty;
      StartPoint = new Point3d();
      EndPoint = new Point3d();
      Thickness = 0.2;
      Width = 0.5;
      _aldenorWallId = 0;
      _bulge = new Vector3d();
    }

    /// <summary>
    /// Reads the exchange footing, converting metres to feet: its line, the width ("WebWidth") and thickness
    /// ("WebHeight") of its rectangular section, and the id of the wall it carries, by which CreateToRevit finds
    /// that wall. A footing linked to no wall is refused.
    /// </summary>
    public override bool SetFromGTC(IGREXObject grexObject)
    {
      base.SetFromGTC(grexObject);
      GREXFootingC footing = (GREXFootingC)grexObject;
      Name = footing.Name;
      Role = footing.Role;
      StartPoint = footing.CADStart.ToPoint3d().MeterToFeet();
      EndPoint = footing.CADEnd.ToPoint3d().MeterToFeet();
      IGREXSection section = footing.SectionStart;
      if (section != null)
      {
        Standard = section.Standard;
        Width = section.get_DoubleParameter("WebWidth").MeterToFeet();
        Thickness = section.get_DoubleParameter("WebHeight").MeterToFeet();
      }
      _aldenorWallId = footing.Wall != null ? footing.Wall.ID : 0;
      return _aldenorWallId != 0;
    }

    /// <summary>
    /// The exchange footing from what SetFromRevit read, in metres: its line, its rectangular section and the
    /// wall it carries, found in the model by the wall's stored id; added to the model.
    /// </summary>
    public override IGREXObject GetGTCObject(GREXModel model)
    {
      GREXFootingC footing = new GREXFootingCClass();
      SetInfo(footing);
      footing.Name = Name;
      footing.Role = Role;
      // A missing or unknown level id gives no level, and the folder then uses resource R210 as
      // its level name.
      RevitLevels.LevelsTable.TryGetValue(LevelId ?? string.Empty, out LevelStructure level);
      string levelName = level?.GTCLevel != null ? level.GTCLevel.Name : BIMConnectResManager.GetString("R210");
      footing.Folder = BIMConnectResManager.GetString("R139") + "/" + levelName + "/" + model.ProjectName;
      footing.CADStart = StartPoint.FeetToMeter().ToGeometryPoint();
      footing.CADEnd = EndPoint.FeetToMeter().ToGeometryPoint();
      // The lookup uses the same standard, name and type that SetFromRevit registered a section
      // under; a miss leaves SectionStart null.
      footing.SectionStart = RevitSections.GetSectionFromRevitNames(Standard, Name, SyncType)?.Section;
      // The id test inside the predicate stops a zero id from matching an exchange wall whose id
      // is also 0.
      footing.Wall = ((object[])model.Objects).OfType<GREXWall>().FirstOrDefault(w => w.ID == _aldenorWallId && _aldenorWallId != 0);
      model.AddObject(footing);
      return footing;
    }

    /// <summary>
    /// Returns false for anything but a wall foundation. Thickness comes from the type and width
    /// from the instance; each keeps its earlier value when its parameter is missing.
    /// </summary>
    public override bool SetFromRevit(Document doc, Reference reference)
    {
      base.SetFromRevit(doc, reference);

      Element element = doc.GetElement(reference);
      if (!(element is WallFoundation))
      {
        return false;
      }
      WallFoundation footing = (WallFoundation)element;
      WallFoundationType footingType = (WallFoundationType)doc.GetElement(footing.GetTypeId());
      Parameter param = null;
      if (footingType != null)
      {
        param = footingType.get_Parameter(BuiltInParameter.STRUCTURAL_FOUNDATION_THICKNESS);
        if (param != null)
        {
          Thickness = param.GetParameterValue<double>();
        }
      }
      param = footing.get_Parameter(BuiltInParameter.STRUCTURAL_FOUNDATION_WIDTH);
      if (param != null)
      {
        Width = param.GetParameterValue<double>();
      }

      MaterialId = RevitMaterials.ExportMaterial(getMaterial(footing), element);

      // Get Level
      Element parentWall = doc.GetElement(footing.WallId);
      // The level comes from the host wall, not from the footing.
      LevelId = RevitLevels.ExportLevel(RevitLevels.GetLevels(parentWall).FirstOrDefault());
      // This must follow the width read, because ComputeSectionPoints compares the outline's sides
      // with Width.
      ComputePoints(footing);
      if (footingType != null)
      {
        Standard = footingType.Name;
      }
      else
      {
        // Without a type, the standard is built from the sizes in metres, e.g. 0.5 by 0.2 gives
        // "R0.5x0.2".
        Standard = "R" + Width.FeetToMeter() + "x" + Thickness.FeetToMeter();
      }
      Name = element.Name;

      _aldenorWallId = StorageTableUtils.GetValue(parentWall.UniqueId);

      // Get or Create Section
      SectionStructure sectionStructure = RevitSections.GetSectionFromRevitNames(Standard, Name, SyncType);
      // Registering a section here under Standard and Name is what lets GetGTCObject find it
      // later.
      if (sectionStructure == null || sectionStructure.Section == null)
      {
        sectionStructure = new SectionStructure()
        {
          Section = CreateRectangularSection(),
          FamilyName = Standard,
          SymbolName = Name,
          ProfileInfo = null,
          SectionType = SyncType
        };
        RevitSections.ExportSection(sectionStructure);
      }
      return true;
    }

    /// <summary>
    /// Returns null when no Revit wall is linked to the stored id, when no footing type can be got,
    /// or when any step throws.
    /// </summary>
    public override Element CreateToRevit(UIApplication app, Element element)
    {
      WallFoundation footing = null;
      try
      {
        Document doc = RevitLinkUtils.getActiveDocument(app);
        Wall wall = RevitWallFoundationLink.GetLink(_aldenorWallId);
        if (wall != null)
        {
          Parameter widthParam = wall.WallType.get_Parameter(BuiltInParameter.WALL_ATTR_WIDTH_PARAM);
          // For a footing 1.64 ft wide under a wall type 0.98 ft wide, BaseWidth is 0.66 ft. It is
          // set before this object is passed to RevitSymbols.GetOrCreateSymbol.
          BaseWidth = Width - widthParam.GetParameterValue<double>();
          WallFoundationType footingType = RevitSymbols.GetOrCreateSymbol<WallFoundationType>(app, this);
          if (footingType != null)
          {
            footing = WallFoundation.Create(doc, footingType.Id, wall.Id);
          }
        }
      }
      catch (Exception) { }
      return footing;
    }

    /// <summary>
    /// Material of the footing's type, or null when the footing has no type.
    /// </summary>
    private Material getMaterial(WallFoundation footing)
    {
      Document doc = footing.Document;
      Element footingType = doc.GetElement(footing.GetTypeId());
      if(footingType == null)
      {
        return null;
      }
      return RevitMaterials.GetMaterial(doc, new Reference(footingType));
    }

    /// <summary>
    /// Fills StartPoint, EndPoint and, for curved footings, _bulge. With a host wall, the line is
    /// the wall's location curve, projected onto the plane of the wall's bottom face, or onto the
    /// footing's top face when the wall has no such face. Without a host wall, the line comes from
    /// the outline of the footing's top face. An exception stops the work and keeps whatever was
    /// set before it.
    /// </summary>
    private void ComputePoints(WallFoundation footing)
    {
      try
      {
        Options options = new Options();
        options.ComputeReferences = true;
        Solid solidFooting = footing.get_Geometry(options).OfType<Solid>().FirstOrDefault();
        if (solidFooting != null)
        {
          // The footing's top face, chosen by an upward normal; without it, nothing is computed.
          PlanarFace topPlane = solidFooting.GetPlanarFace(XYZ.BasisZ, 0.01);
          bool bFootingHasPoints = false;
          if (topPlane != null)
          {
            Wall wall = (Wall)footing.Document.GetElement(footing.WallId);
            if (wall != null)
            {
              bFootingHasPoints = true;
              LocationCurve wallCurve = wall.Location as LocationCurve;
              StartPoint = wallCurve.Curve.GetCurveEndPoint(0).ToPoint3d();
              EndPoint = wallCurve.Curve.GetCurveEndPoint(1).ToPoint3d();
              Plane normalPlane = new Plane();
              Solid solidWall = wall.get_Geometry(options).OfType<Solid>().FirstOrDefault();
              bool bHasPlane = false;
              if (solidWall != null)
              {
                PlanarFace bottomFace = solidWall.GetPlanarFace(XYZ.BasisZ.Negate(), 0.01);
                if (bottomFace != null)
                {
                  BoundingBoxUV bbox = bottomFace.GetBoundingBox();
                  // The normal is taken at the centre of the face's UV bounding box.
                  UV midpoint = bbox.Min + 0.5 * (bbox.Max - bbox.Min);
                  XYZ normal = bottomFace.ComputeNormal(midpoint);
                  normalPlane = new Plane(bottomFace.Origin.ToPoint3d(), normal.ToVector3d());
                  bHasPlane = true;
                }
              }
              if (!bHasPlane)
              {
                BoundingBoxUV bbox = topPlane.GetBoundingBox();
                UV midpoint = bbox.Min + 0.5 * (bbox.Max - bbox.Min);
                XYZ normal = topPlane.ComputeNormal(midpoint);
                normalPlane = new Plane(topPlane.Origin.ToPoint3d(), normal.ToVector3d());
              }

              // Projection drops both wall ends to the wall/footing contact plane.
              StartPoint = normalPlane.GetClosestPointTo(StartPoint);
              EndPoint = normalPlane.GetClosestPointTo(EndPoint);

              if (wallCurve.Curve is Arc)
              {
                Point3d wallMidPoint = new Point3d();
                Point3d footingMidPoint = new Point3d();
                // For an arc wall, normalized parameter 0.5 is the arc's middle point. After
                // projection, the bulge is its offset from the chord midpoint, both in metres.
                wallMidPoint = new Point3d(wallCurve.Curve.Evaluate(0.5, true).ToPoint3d());
                wallMidPoint = normalPlane.GetClosestPointTo(wallMidPoint);
                wallMidPoint = wallMidPoint.FeetToMeter();

                footingMidPoint = new Point3d(0.5 * (StartPoint.x + EndPoint.x),
                                              0.5 * (StartPoint.y + EndPoint.y),
                                              0.5 * (StartPoint.z + EndPoint.z));
                footingMidPoint = footingMidPoint.FeetToMeter();
                _bulge = wallMidPoint.Subtract(footingMidPoint);
              }
            }

            // Fallback when no host wall was found: the first edge loop of the top face becomes a
            // polyline.
            if(!bFootingHasPoints && topPlane.EdgeLoops.Size > 0)
            {
              EdgeArray edgeArr = topPlane.EdgeLoops[0];
              CurveArray curveArr = new CurveArray();
              foreach(Edge edge in edgeArr)
              {
                curveArr.Append(edge.AsCurveFollowingFace(topPlane));
              }
              Polyline3d topPolyLine = curveArr.ToPolyline();
              ComputeSectionPoints(topPolyLine, footing);
              _bulge = ComputeBulge(topPolyLine);
            }
          }
        }
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Takes the footing line from the first four vertices of the top outline, then snaps it to the
    /// footing's analytical curve.
    /// </summary>
    private void ComputeSectionPoints(Polyline3d poly, WallFoundation footing)
    {
      if (poly.VertexCount >= 4)
      {
        //rectangular planar point
        Point3d p0 = poly.Vertices[0];
        Point3d p1 = poly.Vertices[1];
        Point3d p2 = poly.Vertices[2];
        Point3d p3 = poly.Vertices[3];

        //Normal direction of the section curve
        Vector3d norm = new Vector3d();
        Vector3d norm2 = new Vector3d();

        double dist01 = p0.DistanceTo(p1);
        double dist12 = p1.DistanceTo(p2);
        // Picks which pair of opposite sides are the ends: a side whose length equals Width, or
        // else the shorter side. E.g. p0(0,1), p1(0,0), p2(5,0), p3(5,1) with Width 1: dist01 is
        // 1, so p0p1 and p3p2 are the ends, and the offsets of (0,0.5) added to p1 and p2 are half
        // Width along those ends.
        bool bUseP0P1Norm = true;
        //Do simple approach if one of the segment's length is equal to Width
        if (!BIMConnect.Utils.RevitLinkUtils.ISEQUAL(dist01, Width))
        {
          if(!BIMConnect.Utils.RevitLinkUtils.ISEQUAL(dist12, Width))
          {
            if(dist01 > dist12)
            {
              // p0p1 is longer, so it runs along the footing and p1p2 is an end.
              bUseP0P1Norm = false;
            }
          }
          else
          {
            bUseP0P1Norm = false;
          }
        }
        if(bUseP0P1Norm)
        {
          norm = p0.Subtract(p1);
          norm2 = p3.Subtract(p2);
          StartPoint = new Point3d(p1);
          EndPoint = new Point3d(p2);
          
        }
        else
        {
          norm = p2.Subtract(p1);
          norm2 = p3.Subtract(p0);
          StartPoint = new Point3d(p1);
          EndPoint = new Point3d(p0);
        }
        norm.Normalize();
        norm2.Normalize();
        norm *= Width / 2;
        norm2 *= Width / 2;

        // Half Width along each end side moves the corner toward the middle of that end.
        StartPoint.Add(norm);
        EndPoint.Add(norm2);
      }

      Curve wallCurve = footing.GetAnalyticalCurve();

      //Get actual points
      if (wallCurve != null)
      {
        // The arc is rebuilt through the curve's ends and middle. When the outline start lies at
        // another distance from the centre, the radius is set to that distance before the end
        // points are taken.
        if (wallCurve is Arc)
        {
          CircArc3d circArc = new CircArc3d((wallCurve.GetCurveEndPoint(0).ToPoint3d()),
            wallCurve.Evaluate(0.5, true).ToPoint3d(),
            wallCurve.GetCurveEndPoint(1).ToPoint3d());

          double dist = (wallCurve as Arc).Center.ToPoint3d().DistanceTo(StartPoint);
          if (!BIMConnect.Utils.RevitLinkUtils.ISEQUAL(dist, circArc.Radius))
          {
            circArc.Radius = dist;
          }
          StartPoint = circArc.StartPoint;
          EndPoint = circArc.EndPoint;
        }
        else
        {
          // The analytical curve's ends are projected onto the vertical plane through the outline
          // line. They are then ordered to run the same way as that line, so start and end keep
          // the outline's direction.
          Vector3d wallSketchSeg = StartPoint.Subtract(EndPoint);
          Vector3d normal = wallSketchSeg.CrossProduct(poly.Normal);
          Plane placePlane = new Plane(StartPoint, normal);
          Point3d p0 = wallCurve.GetCurveEndPoint(0).ToPoint3d();
          Point3d p1 = wallCurve.GetCurveEndPoint(1).ToPoint3d();
          p0 = placePlane.GetClosestPointTo(p0);
          p1 = placePlane.GetClosestPointTo(p1);
          Vector3d footingSketchSeg = p0.Subtract(p1);
          if (wallSketchSeg.IsCodirectionalTo(footingSketchSeg))
          {
            StartPoint = new Point3d(p0);
            EndPoint = new Point3d(p1);
          }
          else
          {
            StartPoint = new Point3d(p1);
            EndPoint = new Point3d(p0);
          }
        }
      }
    }

    /// <summary>
    /// Measures a bulge only when the outline has an arc vertex. A line through the footing line's
    /// midpoint, at right angles to it in the outline plane, cuts the outline. The midpoint of the
    /// two cut points, less the line's midpoint, is the bulge, scaled to metres. The result is the
    /// zero vector for a straight outline.
    /// </summary>
    private Vector3d ComputeBulge(Polyline3d poly)
    {
      Vector3d bulge = new Vector3d();
      Tol tol = new Tol(0.00001, 0.00001);
      for (int j = 0; j < poly.VertexCount; j++)
      {
        if (poly.VertexInformation[j].Type == VertexInfo.VertexInfoType.Arc)
        {
          Vector3d dir = StartPoint.Subtract(EndPoint).Normalize();
          Vector3d normDir = dir.CrossProduct(poly.Normal);
          Point3d midPoint = new Point3d(EndPoint);
          dir *= (StartPoint.DistanceTo(EndPoint)) / 2;
          midPoint.Add(dir);
          Line3d normLine = new Line3d(midPoint, normDir);

          Point3d[] intersectPoints;
          if (poly.GetCompositeCurve3d().IntersectWith(normLine, out intersectPoints, tol))
          {
            // Any count of cuts other than two ends the search and keeps the zero bulge.
            if (intersectPoints.Length != 2)
            {
              break;
            }
            Vector3d bulgeDir = intersectPoints[0].Subtract(intersectPoints[1]).Normalize();
            bulgeDir *= (intersectPoints[0].DistanceTo(intersectPoints[1])) / 2;
            Point3d bulgePt = new Point3d(intersectPoints[1]);
            bulgePt.Add(bulgeDir);
            bulge = bulgePt.Subtract(midPoint).Normalize();
            //more accuracy
            bulge *= bulgePt.DistanceTo(midPoint).FeetToMeter();
            break;
          }
        }
      }
      return bulge;
    }

    /// <summary>
    /// Rectangular section in metres centred on the origin in the YZ plane, with Width along Y and
    /// Thickness along Z, and four corners each with a zero bulge. E.g. Width 0.5 m and Thickness
    /// 0.2 m give corners at y ±0.25 and z ±0.1.
    /// </summary>
    private GREXSection CreateRectangularSection()
    {
      GREXSectionClass section = new GREXSectionClass();
      section.Name = this.Name;
      section.Standard = this.Standard;
      section.Class = "R";
      section.put_DoubleParameter("WebWidth", Width.FeetToMeter());
      section.put_DoubleParameter("WebHeight", Thickness.FeetToMeter());
      double width = 0.5 * Width.FeetToMeter();
      double thickness = 0.5 * Thickness.FeetToMeter();
      section.AddPoint(new XYZ(0, -width, thickness).ToGeometryPoint());
      section.AddPoint(new XYZ(0, -width, -thickness).ToGeometryPoint());
      section.AddPoint(new XYZ(0, width, -thickness).ToGeometryPoint());
      section.AddPoint(new XYZ(0, width, thickness).ToGeometryPoint());
      section.AddBulge(0);
      section.AddBulge(0);
      section.AddBulge(0);
      section.AddBulge(0);
      section.Family = eSectionFamily.GREXSection_Custom;
      // Marks the section with the Revit prefix under the application prefix key.
      section.put_IntParameter(SectionUtils.ApplicationPrefix, (int)SyncPrefix.Revit);
      return section;
    }
  }
}
