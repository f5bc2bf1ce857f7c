// Stand-in for the host application's creation factories of a document (Autodesk.Revit.Creation): a plain stand-in
// of a host program. Each call creates the element in the document with what it is given; changes need an open
// transaction, as in the host.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.Creation
{
    public class ItemFactoryBase
    {
        internal ItemFactoryBase(DB.Document document) { Document = document; }

        internal DB.Document Document { get; }

        /// <summary>A beam, brace or other member along the curve, on the level.</summary>
        public FamilyInstance NewFamilyInstance(Curve curve, FamilySymbol symbol, Level level, StructuralType structuralType)
        {
            if (curve == null)
                throw new Exceptions.ArgumentNullException("curve");
            return InstancePlacement.Place(Document, symbol, new LocationCurve(curve), level, structuralType, null, null);
        }

        /// <summary>A column, footing or other instance at the point, on the level.</summary>
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType)
        {
            if (location == null)
                throw new Exceptions.ArgumentNullException("location");
            return InstancePlacement.Place(Document, symbol, InstancePlacement.PointOrColumn(Document, location, level, structuralType),
                                           level, structuralType, null, null);
        }

        /// <summary>An instance at the point with its X axis along the reference direction, on the host if one is given.</summary>
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, XYZ referenceDirection, Element host, StructuralType structuralType)
        {
            if (location == null)
                throw new Exceptions.ArgumentNullException("location");
            var level = Document.GetElement(host?.LevelId) as Level;
            return InstancePlacement.Place(Document, symbol, new LocationPoint(location), level, structuralType, host, referenceDirection);
        }

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, StructuralType structuralType)
        {
            if (location == null)
                throw new Exceptions.ArgumentNullException("location");
            return InstancePlacement.Place(Document, symbol, new LocationPoint(location), null, structuralType, null, null);
        }
    }

    /// <summary>The creation factory of a project document.</summary>
    public class Document : ItemFactoryBase
    {
        internal Document(DB.Document document) : base(document) { }

        public Floor NewFloor(CurveArray profile, FloorType floorType, Level level, bool structural)
        {
            Document.CheckModifiable();
            if (floorType != null && floorType.IsFoundationSlab)
                throw new Exceptions.ArgumentException("The floor type is a foundation slab type.");
            return Floor.Create(Document, profile, floorType, level, structural);
        }

        public Floor NewFoundationSlab(CurveArray profile, FloorType floorType, Level level, bool structural, XYZ normal)
        {
            Document.CheckModifiable();
            if (floorType != null && !floorType.IsFoundationSlab)
                throw new Exceptions.ArgumentException("The floor type is not a foundation slab type.");
            return Floor.Create(Document, profile, floorType, level, structural);
        }

        /// <summary>A rectangular opening in the wall between the two corner points.</summary>
        public Opening NewOpening(Wall wall, XYZ pntStart, XYZ pntEnd)
        {
            Document.CheckModifiable();
            if (wall == null || pntStart == null || pntEnd == null)
                throw new Exceptions.ArgumentNullException(wall == null ? "wall" : "pnt");
            var opening = new Opening { Host = wall, IsRectBoundary = true, BoundaryRect = new List<XYZ> { pntStart, pntEnd }, LevelId = wall.LevelId };
            Document.AddElement(opening);
            opening.AddBuiltIn(BuiltInParameter.INSTANCE_HEAD_LEVEL_PARAM, StorageType.ElementId, wall.LevelId);
            opening.AddBuiltIn(BuiltInParameter.INSTANCE_SILL_LEVEL_PARAM, StorageType.ElementId, wall.LevelId);
            double bottom, top;
            wall.GetHeights(out bottom, out top);
            opening.AddBuiltIn(BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM, StorageType.Double, Math.Min(pntStart.Z, pntEnd.Z) - bottom);
            opening.AddBuiltIn(BuiltInParameter.INSTANCE_HEAD_HEIGHT_PARAM, StorageType.Double, Math.Max(pntStart.Z, pntEnd.Z) - bottom);
            return opening;
        }

        /// <summary>An opening in the host (a floor, roof or ceiling) bounded by the profile.</summary>
        public Opening NewOpening(Element hostElement, CurveArray profile, bool bPerpendicularFace)
        {
            Document.CheckModifiable();
            if (hostElement == null || profile == null || profile.Size == 0)
                throw new Exceptions.ArgumentException("The host and a profile are needed.");
            if (!(hostElement is HostObject))
                throw new Exceptions.ArgumentException("The element cannot host an opening.");
            // bPerpendicularFace is neither used nor stored here; in the host it chooses whether
            // the opening is cut perpendicular to the host's face or vertically.
            var opening = new Opening { Host = hostElement, IsRectBoundary = false, BoundaryCurves = profile, LevelId = hostElement.LevelId };
            Document.AddElement(opening);
            return opening;
        }
    }

    /// <summary>The creation factory of a family document.</summary>
    public class FamilyItemFactory : ItemFactoryBase
    {
        internal FamilyItemFactory(DB.Document document) : base(document) { }

        /// <summary>An extrusion of the profile from the sketch plane up to the end offset.</summary>
        public Extrusion NewExtrusion(bool isSolid, CurveArrArray profile, SketchPlane sketchPlane, double end)
        {
            CheckFamily();
            if (profile == null || profile.Size == 0 || sketchPlane == null)
                throw new Exceptions.ArgumentException("A profile and a sketch plane are needed.");
            var extrusion = new Extrusion { IsSolid = isSolid, EndOffset = end };
            Document.AddElement(extrusion);
            var sketch = new Sketch(extrusion) { SketchPlane = sketchPlane };
            foreach (CurveArray loop in profile)
                sketch.Profile.Append(loop);
            Document.AddElement(sketch);
            extrusion.Sketch = sketch;
            return extrusion;
        }

        /// <summary>
        /// Unlike the host, where an alignment locks the two references together, this stub only
        /// checks the view and references for null and then adds a bare Dimension that keeps
        /// neither the view nor the references, so nothing is constrained.
        /// </summary>
        public Dimension NewAlignment(View view, Reference reference1, Reference reference2)
        {
            CheckFamily();
            if (view == null || reference1 == null || reference2 == null)
                throw new Exceptions.ArgumentNullException("reference");
            return Document.AddElement(new Dimension());
        }

        public ModelCurve NewModelCurve(Curve geometryCurve, SketchPlane sketchPlane)
        {
            CheckFamily();
            if (geometryCurve == null || sketchPlane == null)
                throw new Exceptions.ArgumentNullException(geometryCurve == null ? "geometryCurve" : "sketchPlane");
            // The host refuses a curve that does not lie in the sketch plane; this stub accepts
            // any curve with any plane, copies the curve and gives the copy a reference to the new
            // model curve.
            var modelCurve = Document.AddElement(new ModelCurve { SketchPlane = sketchPlane });
            var curve = geometryCurve.CreateTransformed(Transform.Identity);
            curve.Reference = new Reference(modelCurve, curve);
            modelCurve.GeometryCurve = curve;
            return modelCurve;
        }

        /// <summary>A form extruded from the referenced profile curves along the direction.</summary>
        public Form NewExtrusionForm(bool isSolid, ReferenceArray profile, XYZ direction)
        {
            CheckFamily();
            if (profile == null || profile.Size == 0 || direction == null || direction.IsZeroLength())
                throw new Exceptions.ArgumentException("A profile and a direction are needed.");
            return Document.AddElement(new Form { IsSolid = isSolid, Profile = profile, Direction = direction });
        }

        private void CheckFamily()
        {
            Document.CheckModifiable();
            if (!Document.IsFamilyDocument)
                throw new Exceptions.InvalidOperationException("The document is not a family document.");
        }
    }

    /// <summary>What every structural or other family instance gets when it is placed.</summary>
    internal static class InstancePlacement
    {
        /// <summary>The height of a column placed at a point with no level above its own.</summary>
        private const double UnconnectedHeight = 10.0;

        /// <summary>A column's location runs from the point up to the next level (or the unconnected height);
        /// other instances stand at the point.</summary>
        public static Location PointOrColumn(DB.Document doc, XYZ location, Level level, StructuralType structuralType)
        {
            if (structuralType != StructuralType.Column)
                return new LocationPoint(location);
            double top = location.Z + UnconnectedHeight;
            var above = LevelAbove(doc, level);
            if (above != null && above.ProjectElevation > location.Z)
                top = above.ProjectElevation;
            return new LocationCurve(Line.CreateBound(location, new XYZ(location.X, location.Y, top)));
        }

        public static FamilyInstance Place(DB.Document doc, FamilySymbol symbol, Location location, Level level, StructuralType structuralType,
                                           Element host, XYZ referenceDirection)
        {
            doc.CheckModifiable();
            if (symbol == null || symbol.Document != doc)
                throw new Exceptions.ArgumentException("The symbol is not in the document.");
            if (!symbol.IsActive)
                throw new Exceptions.ArgumentException("The symbol is not active.");
            var instance = new FamilyInstance(symbol) { StructuralType = structuralType, Host = host, ReferenceDirection = referenceDirection };
            instance.LevelId = level?.Id ?? ElementId.InvalidElementId;
            doc.AddElement(instance);
            instance.Location = location;
            ModelParameters.AddTo(instance);
            instance.AddBuiltIn(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM, StorageType.ElementId,
                symbol.get_Parameter(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM)?.AsElementId() ?? ElementId.InvalidElementId);
            switch (structuralType)
            {
                case StructuralType.Beam:
                case StructuralType.UnknownFraming:
                    AddFramingParameters(instance, level);
                    instance.Analytical = new AnalyticalModel(instance, AnalyticalModel.FramingParameters);
                    break;
                case StructuralType.Column:
                    AddColumnParameters(doc, instance, level);
                    instance.Analytical = new AnalyticalModelColumn(instance, AnalyticalModel.ColumnParameters);
                    break;
                default:
                    instance.AddBuiltIn(BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM, StorageType.Double,
                        ((location as LocationPoint)?.Point.Z ?? 0.0) - (level?.ProjectElevation ?? 0.0));
                    if (structuralType == StructuralType.Footing)
                        instance.Analytical = new AnalyticalModel(instance);
                    break;
            }
            return instance;
        }

        private static void AddFramingParameters(FamilyInstance instance, Level level)
        {
            var curve = ((LocationCurve)instance.Location).Curve;
            double elevation = level?.ProjectElevation ?? 0.0;
            instance.AddBuiltIn(BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM, StorageType.ElementId, e => e.LevelId, (e, v) => e.LevelId = (ElementId)v);
            instance.AddBuiltIn(BuiltInParameter.STRUCTURAL_BEAM_END0_ELEVATION, StorageType.Double, curve.GetEndPoint(0).Z - elevation);
            instance.AddBuiltIn(BuiltInParameter.STRUCTURAL_BEAM_END1_ELEVATION, StorageType.Double, curve.GetEndPoint(1).Z - elevation);
            instance.AddBuiltIn(BuiltInParameter.STRUCTURAL_BEND_DIR_ANGLE, StorageType.Double, 0.0);
            instance.AddBuiltIn(BuiltInParameter.YZ_JUSTIFICATION, StorageType.Integer, (int)YZJustificationOption.Uniform);
            foreach (var bip in new[] { BuiltInParameter.Y_JUSTIFICATION, BuiltInParameter.START_Y_JUSTIFICATION })
                instance.AddBuiltIn(bip, StorageType.Integer, (int)YJustification.Center);
            foreach (var bip in new[] { BuiltInParameter.Z_JUSTIFICATION, BuiltInParameter.START_Z_JUSTIFICATION })
                instance.AddBuiltIn(bip, StorageType.Integer, (int)ZJustification.Top);
            foreach (var bip in new[] { BuiltInParameter.Y_OFFSET_VALUE, BuiltInParameter.Z_OFFSET_VALUE, BuiltInParameter.START_Y_OFFSET_VALUE,
                                        BuiltInParameter.START_Z_OFFSET_VALUE, BuiltInParameter.START_EXTENSION, BuiltInParameter.END_EXTENSION })
                instance.AddBuiltIn(bip, StorageType.Double, 0.0);
        }

        private static void AddColumnParameters(DB.Document doc, FamilyInstance instance, Level level)
        {
            var curve = ((LocationCurve)instance.Location).Curve;
            double elevation = level?.ProjectElevation ?? 0.0;
            var above = LevelAbove(doc, level);
            instance.AddBuiltIn(BuiltInParameter.FAMILY_BASE_LEVEL_PARAM, StorageType.ElementId, e => e.LevelId, (e, v) => e.LevelId = (ElementId)v);
            instance.AddBuiltIn(BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM, StorageType.Double, curve.GetEndPoint(0).Z - elevation);
            instance.AddBuiltIn(BuiltInParameter.FAMILY_TOP_LEVEL_PARAM, StorageType.ElementId, (above ?? level)?.Id ?? ElementId.InvalidElementId);
            instance.AddBuiltIn(BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM, StorageType.Double,
                curve.GetEndPoint(1).Z - ((above ?? level)?.ProjectElevation ?? 0.0));
            foreach (var bip in new[] { BuiltInParameter.STRUCTURAL_BEND_DIR_ANGLE, BuiltInParameter.STRUCTURAL_BEGIN_EXTENSION, BuiltInParameter.STRUCTURAL_END_EXTENSION,
                                        BuiltInParameter.SLANTED_COLUMN_BASE_EXTENSION, BuiltInParameter.SLANTED_COLUMN_TOP_EXTENSION })
                instance.AddBuiltIn(bip, StorageType.Double, 0.0);
            instance.AddBuiltIn(BuiltInParameter.STRUCTURAL_ANALYTICAL_ALIGNMENT, StorageType.Integer, 0);
            // The column style: 0 vertical, 2 end-point driven (slanted).
            instance.AddBuiltIn(BuiltInParameter.SLANTED_COLUMN_TYPE_PARAM, StorageType.Integer, instance.IsSlantedColumn ? 2 : 0);
        }

        private static Level LevelAbove(DB.Document doc, Level level)
        {
            if (level == null)
                return null;
            return doc.Elements.OfType<Level>().Where(l => l.ProjectElevation > level.ProjectElevation + 1e-9)
                      .OrderBy(l => l.ProjectElevation).FirstOrDefault();
        }
    }

    public class Application
    {
        public CategorySet NewCategorySet() => new CategorySet();

        public InstanceBinding NewInstanceBinding(CategorySet categorySet) => new InstanceBinding(categorySet);

        public Options NewGeometryOptions() => new Options();
    }
}
