// Stand-in for the host application's model elements (Autodesk.Revit.DB): levels, materials, phases, walls,
// floors, wall foundations, their types, openings, sketches, views, grids and the element utilities the add-in
// calls. A plain stand-in of a host program: elements keep what they are created with and give it back.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Level : Element
    {
        private double _elevation;

        public double Elevation
        {
            get { return _elevation; }
            set { Document?.CheckModifiable(); _elevation = value; }
        }

        /// <summary>The elevation from the project's origin; the stand-in's project base point is at zero.</summary>
        public double ProjectElevation => _elevation;

        /// <summary>Creates a level at the elevation, named "Level n" after the levels already there.</summary>
        public static Level Create(Document document, double elevation)
        {
            var level = new Level { _elevation = elevation };
            var names = new HashSet<string>(document.Elements.OfType<Level>().Select(l => l.Name));
            document.AddElement(level);
            int n = 1;
            while (names.Contains("Level " + n))
                n++;
            level.Name = "Level " + n;
            return level;
        }
    }

    public class Material : Element
    {
        /// <summary>Creates a material with a name not used by another material; gives its id.</summary>
        public static ElementId Create(Document document, string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new Exceptions.ArgumentException("The material name must not be empty.");
            if (document.Elements.OfType<Material>().Any(m => m.Name == name))
                throw new Exceptions.ArgumentException("A material with this name already exists: " + name);
            var material = document.AddElement(new Material());
            material.Name = name;
            return material.Id;
        }
    }

    public class Phase : Element
    {
    }

    /// <summary>An element that hosts others and has a layered structure (walls, floors).</summary>
    public class HostObject : Element
    {
        /// <summary>The host's side faces by layer side, made from its present shape; none for a host without sides.</summary>
        internal virtual Dictionary<ShellLayerType, List<Face>> SideFaces => new Dictionary<ShellLayerType, List<Face>>();

        /// <summary>The host's bottom faces, made from its present shape; none for a host without one.</summary>
        internal virtual List<Face> BottomFaces => new List<Face>();

        /// <summary>One loop of edges along the curves, each starting where the one before ends.</summary>
        internal static EdgeArrayArray Loop(params Curve[] curves)
        {
            var loop = new EdgeArray();
            foreach (var curve in curves)
                loop.Append(new Edge(curve));
            var loops = new EdgeArrayArray();
            loops.Append(loop);
            return loops;
        }
    }

    public class HostObjAttributes : ElementType
    {
        private CompoundStructure _structure;

        /// <summary>
        /// A null structure clears the type's layers in this stub and no structure is checked,
        /// unlike Revit, which throws ArgumentNullException for null and rejects a structure that
        /// is not valid for the type.
        /// </summary>
        public void SetCompoundStructure(CompoundStructure structure)
        {
            Document?.CheckModifiable();
            _structure = structure?.Copy();
        }

        internal void SetStructureUnchecked(CompoundStructure structure) => _structure = structure;

        internal double StructureWidth => _structure?.GetWidth() ?? 0.0;

        internal ElementId StructureMaterialId => _structure?.StructuralMaterialId ?? ElementId.InvalidElementId;

        internal override Element CopyElement()
        {
            var copy = (HostObjAttributes)base.CopyElement();
            copy._structure = _structure?.Copy();
            return copy;
        }
    }

    public enum WallKind
    {
        Unknown = -1,
        Basic = 0,
        Curtain = 1,
        Stacked = 2
    }

    public enum MaterialFunctionAssignment
    {
        None = 0,
        Structure = 1
    }

    public enum EndCapCondition
    {
        EndCapCylinder = 0
    }

    public enum ShellLayerType
    {
        Exterior = 0,
        Interior = 1
    }

    /// <summary>The layers of a wall or floor type.</summary>
    public class CompoundStructure
    {
        private readonly List<CompoundStructureLayer> _layers = new List<CompoundStructureLayer>();

        private CompoundStructure() { }

        public EndCapCondition EndCap { get; set; }

        public static CompoundStructure CreateSingleLayerCompoundStructure(MaterialFunctionAssignment layerFunction, double width, ElementId materialId)
        {
            if (width <= 0.0)
                throw new Exceptions.ArgumentOutOfRangeException("width", "The layer width must be positive.");
            var structure = new CompoundStructure();
            structure._layers.Add(new CompoundStructureLayer(width, layerFunction, materialId ?? ElementId.InvalidElementId));
            return structure;
        }

        internal double GetWidth() => _layers.Sum(l => l.Width);

        internal ElementId StructuralMaterialId =>
            (_layers.FirstOrDefault(l => l.Function == MaterialFunctionAssignment.Structure) ?? _layers.FirstOrDefault())?.MaterialId
            ?? ElementId.InvalidElementId;

        internal CompoundStructure Copy()
        {
            var copy = new CompoundStructure { EndCap = EndCap };
            copy._layers.AddRange(_layers.Select(l => new CompoundStructureLayer(l.Width, l.Function, l.MaterialId)));
            return copy;
        }
    }

    internal class CompoundStructureLayer
    {
        public CompoundStructureLayer(double width, MaterialFunctionAssignment function, ElementId materialId)
        {
            Width = width;
            Function = function;
            MaterialId = materialId;
        }

        public double Width { get; set; }
        public MaterialFunctionAssignment Function { get; set; }
        public ElementId MaterialId { get; set; }
    }

    public class WallType : HostObjAttributes
    {
        public WallType()
        {
            AddBuiltIn(BuiltInParameter.WALL_ATTR_WIDTH_PARAM, StorageType.Double, e => ((WallType)e).StructureWidth);
            AddBuiltIn(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM, StorageType.ElementId, e => ((WallType)e).StructureMaterialId);
        }

        public WallKind Kind { get; internal set; } = WallKind.Basic;
    }

    public class FloorType : HostObjAttributes
    {
        public FloorType()
        {
            AddBuiltIn(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM, StorageType.Double, e => ((FloorType)e).StructureWidth);
            AddBuiltIn(BuiltInParameter.FLOOR_ATTR_DEFAULT_THICKNESS_PARAM, StorageType.Double, e => ((FloorType)e).StructureWidth);
            AddBuiltIn(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM, StorageType.ElementId, e => ((FloorType)e).StructureMaterialId);
        }

        public bool IsFoundationSlab { get; internal set; }
    }

    public class WallFoundationType : ElementType
    {
        public WallFoundationType()
        {
            foreach (var bip in new[] { BuiltInParameter.WALL_FOUNDATION_A, BuiltInParameter.WALL_FOUNDATION_A_2, BuiltInParameter.STRUCTURAL_FOUNDATION_THICKNESS })
                AddBuiltIn(bip, StorageType.Double, 0.0);
            AddBuiltIn(BuiltInParameter.WALL_FOUNDATION_MATERIAL_ID, StorageType.ElementId, ElementId.InvalidElementId);
            // The type's structural material is the foundation's material.
            AddBuiltIn(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM, StorageType.ElementId,
                e => e.get_Parameter(BuiltInParameter.WALL_FOUNDATION_MATERIAL_ID).AsElementId());
        }
    }

    /// <summary>Parameters every model element placed in a project has.</summary>
    internal static class ModelParameters
    {
        public static void AddTo(Element element)
        {
            element.AddBuiltIn(BuiltInParameter.PHASE_CREATED, StorageType.ElementId,
                element.Document?.Elements.OfType<Phase>().LastOrDefault()?.Id ?? ElementId.InvalidElementId);
            element.AddBuiltIn(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS, StorageType.String, string.Empty);
        }
    }

    public class Wall : HostObject
    {
        private ElementId _wallTypeId = ElementId.InvalidElementId;

        public WallType WallType
        {
            get { return Document?.GetElement(_wallTypeId) as WallType; }
            set
            {
                Document?.CheckModifiable();
                if (value == null)
                    throw new Exceptions.ArgumentNullException("value");
                _wallTypeId = value.Id;
                TypeId = value.Id;
            }
        }

        public override string Name
        {
            get { return WallType?.Name ?? base.Name; }
            set { base.Name = value; }
        }

        internal bool StructuralUsage { get; set; }

        /// <summary>A wall along the curve on the level, of the document's first basic wall type; it is 10 feet high
        /// until a top level is set (WALL_HEIGHT_TYPE).</summary>
        public static Wall Create(Document document, Curve curve, ElementId levelId, bool structural)
        {
            if (curve == null || !curve.IsBound)
                throw new Exceptions.ArgumentException("The wall's curve must be bound.");
            var level = document.GetElement(levelId) as Level ?? throw new Exceptions.ArgumentException("The level does not exist.");
            // The stub takes the first basic wall type in the document, while Revit places the
            // wall with the document's default wall type.
            var type = document.Elements.OfType<WallType>().FirstOrDefault(t => t.Kind == WallKind.Basic)
                       ?? throw new Exceptions.InvalidOperationException("The document has no basic wall type.");
            var wall = new Wall { Category = Category.GetCategory(document, BuiltInCategory.OST_Walls), StructuralUsage = structural };
            document.AddElement(wall);
            wall.WallType = type;
            wall.LevelId = level.Id;
            wall.Location = new LocationCurve(curve);
            ModelParameters.AddTo(wall);
            wall.AddBuiltIn(BuiltInParameter.WALL_BASE_CONSTRAINT, StorageType.ElementId, e => e.LevelId, (e, v) => e.LevelId = (ElementId)v);
            wall.AddBuiltIn(BuiltInParameter.WALL_HEIGHT_TYPE, StorageType.ElementId, ElementId.InvalidElementId);
            wall.AddBuiltIn(BuiltInParameter.WALL_BASE_OFFSET, StorageType.Double, 0.0);
            wall.AddBuiltIn(BuiltInParameter.WALL_TOP_OFFSET, StorageType.Double, 0.0);
            wall.AddBuiltIn(BuiltInParameter.WALL_CENTER_LINE_RADIUS, StorageType.Double,
                e => (e.Location as LocationCurve)?.Curve is Arc arc ? arc.Radius : 0.0);
            wall.Analytical = new Structure.AnalyticalModelSurface(wall);
            return wall;
        }

        /// <summary>
        /// The two sides of the wall, half the type's width off the location line, from base to top: the exterior one
        /// on the right of the line (direction x Z), the interior one on its left. A straight wall has planar sides,
        /// an arc wall cylindrical ones about a vertical axis through the arc's centre. Each side's loop runs
        /// counter-clockwise about the face's outward normal.
        /// </summary>
        internal override Dictionary<ShellLayerType, List<Face>> SideFaces
        {
            get
            {
                var faces = new Dictionary<ShellLayerType, List<Face>>();
                var curve = (Location as LocationCurve)?.Curve;
                double width = WallType?.StructureWidth ?? 0.0;
                if (curve == null || width <= 0.0)
                    return faces;
                double bottom, top;
                GetHeights(out bottom, out top);
                faces[ShellLayerType.Exterior] = new List<Face> { SideFace(curve, width / 2, bottom, top) };
                faces[ShellLayerType.Interior] = new List<Face> { SideFace(curve, -width / 2, bottom, top) };
                return faces;
            }
        }

        /// <summary>The side at the distance to the right of the curve (left when negative).</summary>
        private static Face SideFace(Curve curve, double distance, double bottom, double top)
        {
            Func<XYZ, double, XYZ> at = (p, z) => new XYZ(p.X, p.Y, z);
            XYZ a = curve.GetEndPoint(0), b = curve.GetEndPoint(1);
            if (curve is Arc arc)
            {
                XYZ mid = curve.Evaluate(0.5, true);
                // Right of the direction of travel is towards the centre when the arc turns clockwise in plan.
                double radius = arc.Radius + (arc.Normal.Z < 0 ? -distance : distance);
                Func<XYZ, double, XYZ> off = (p, z) =>
                {
                    XYZ radial = new XYZ(p.X - arc.Center.X, p.Y - arc.Center.Y, 0).Normalize();
                    return new XYZ(arc.Center.X + radial.X * radius, arc.Center.Y + radial.Y * radius, z);
                };
                XYZ a0 = off(a, bottom), b0 = off(b, bottom), a1 = off(a, top), b1 = off(b, top);
                var loops = distance > 0
                    ? Loop(Arc.Create(a0, b0, off(mid, bottom)), Line.CreateBound(b0, b1), Arc.Create(b1, a1, off(mid, top)), Line.CreateBound(a1, a0))
                    : Loop(Line.CreateBound(a0, a1), Arc.Create(a1, b1, off(mid, top)), Line.CreateBound(b1, b0), Arc.Create(b0, a0, off(mid, bottom)));
                XYZ radius0 = new XYZ(mid.X - arc.Center.X, mid.Y - arc.Center.Y, 0).Normalize().Multiply(radius);
                return new CylindricalFace(at(arc.Center, bottom), XYZ.BasisZ, radius0, XYZ.BasisZ.CrossProduct(radius0), loops);
            }
            XYZ direction = at(b, 0).Subtract(at(a, 0)).Normalize();
            XYZ normal = direction.CrossProduct(XYZ.BasisZ).Multiply(Math.Sign(distance));
            XYZ shift = normal.Multiply(Math.Abs(distance));
            XYZ p0 = at(a, bottom).Add(shift), p1 = at(b, bottom).Add(shift), p2 = at(b, top).Add(shift), p3 = at(a, top).Add(shift);
            var sides = distance > 0
                ? Loop(Line.CreateBound(p0, p1), Line.CreateBound(p1, p2), Line.CreateBound(p2, p3), Line.CreateBound(p3, p0))
                : Loop(Line.CreateBound(p0, p3), Line.CreateBound(p3, p2), Line.CreateBound(p2, p1), Line.CreateBound(p1, p0));
            return new PlanarFace(p0, direction, normal, sides);
        }

        /// <summary>Bottom and top of the wall: base level and offset, top level and offset (10 feet high without one).</summary>
        internal void GetHeights(out double bottom, out double top)
        {
            bottom = ((Document?.GetElement(LevelId) as Level)?.ProjectElevation ?? 0.0) + (get_Parameter(BuiltInParameter.WALL_BASE_OFFSET)?.AsDouble() ?? 0.0);
            var topLevel = Document?.GetElement(get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE)?.AsElementId()) as Level;
            top = topLevel != null ? topLevel.ProjectElevation + (get_Parameter(BuiltInParameter.WALL_TOP_OFFSET)?.AsDouble() ?? 0.0) : bottom + 10.0;
        }
    }

    public class Floor : HostObject
    {
        public FloorType FloorType
        {
            get { return Document?.GetElement(TypeId) as FloorType; }
            set
            {
                Document?.CheckModifiable();
                TypeId = (value ?? throw new Exceptions.ArgumentNullException("value")).Id;
            }
        }

        public override string Name
        {
            get { return FloorType?.Name ?? base.Name; }
            set { base.Name = value; }
        }

        /// <summary>Point edits of the slab's shape; the stand-in's floors keep their flat shape.</summary>
        public SlabShapeEditor SlabShapeEditor { get; } = new SlabShapeEditor();

        /// <summary>The boundary the floor was created with.</summary>
        internal CurveArray Boundary { get; set; }

        internal static Floor Create(Document document, CurveArray profile, FloorType floorType, Level level, bool structural)
        {
            if (profile == null || profile.Size == 0)
                throw new Exceptions.ArgumentException("The floor's profile is empty.");
            if (floorType == null || level == null)
                throw new Exceptions.ArgumentNullException(floorType == null ? "floorType" : "level");
            var floor = new Floor
            {
                Category = Category.GetCategory(document, floorType.IsFoundationSlab ? BuiltInCategory.OST_StructuralFoundation : BuiltInCategory.OST_Floors),
                TypeId = floorType.Id,
                LevelId = level.Id,
                Boundary = profile
            };
            document.AddElement(floor);
            ModelParameters.AddTo(floor);
            floor.AddBuiltIn(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM, StorageType.Double, 0.0);
            floor.AddBuiltIn(BuiltInParameter.ELEM_PARTITION_PARAM, StorageType.Integer, 0);
            floor.AddBuiltIn(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM, StorageType.ElementId,
                e => (e as Floor)?.FloorType?.get_Parameter(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM)?.AsElementId() ?? ElementId.InvalidElementId);
            var sketch = new Sketch(floor);
            sketch.Profile.Append(profile);
            document.AddElement(sketch);
            floor.Analytical = new Structure.AnalyticalModelSurface(floor);
            return floor;
        }

        /// <summary>
        /// The underside: the boundary brought to the floor's bottom (its level, the height above it, less the type's
        /// thickness), its loop running clockwise in plan, i.e. counter-clockwise about the downward normal.
        /// </summary>
        internal override List<Face> BottomFaces
        {
            get
            {
                var faces = new List<Face>();
                if (Boundary == null || Boundary.Size == 0)
                    return faces;
                double top = ((Document?.GetElement(LevelId) as Level)?.ProjectElevation ?? 0.0)
                             + (get_Parameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM)?.AsDouble() ?? 0.0);
                double bottom = top - (FloorType?.StructureWidth ?? 0.0);
                var curves = Boundary.Cast<Curve>().ToList();
                var move = Transform.CreateTranslation(new XYZ(0, 0, bottom - curves[0].GetEndPoint(0).Z));
                var moved = curves.Select(c => c.CreateTransformed(move)).ToList();
                // Newell's normal of the boundary tells its turn; an upward one is reversed.
                XYZ turn = XYZ.Zero;
                foreach (var c in moved)
                    turn = turn.Add(c.GetEndPoint(0).CrossProduct(c.GetEndPoint(1)));
                if (turn.Z > 0)
                    moved = moved.Select(c => c.CreateReversed()).Reverse().ToList();
                XYZ origin = moved[0].GetEndPoint(0);
                XYZ xVector = moved[0].GetEndPoint(1).Subtract(origin);
                faces.Add(new PlanarFace(origin, xVector, XYZ.BasisZ.Negate(), Loop(moved.ToArray())));
                return faces;
            }
        }

        internal override IEnumerable<XYZ> BoundingPoints()
        {
            var points = base.BoundingPoints().ToList();
            if (Boundary != null)
                foreach (Curve curve in Boundary)
                    points.AddRange(curve.Tessellate());
            return points;
        }
    }

    public class SlabShapeEditor
    {
        public bool IsEnabled { get; internal set; }
    }

    /// <summary>A point of a family or mass that other geometry is placed by.</summary>
    public class ReferencePoint : Element
    {
        private XYZ _position = XYZ.Zero;

        /// <summary>The adaptive instance the point places, if any.</summary>
        internal Element Owner { get; set; }

        internal override bool DependsOn(Element element) => Owner == element;

        public XYZ Position
        {
            get { return _position; }
            set { Document?.CheckModifiable(); _position = value ?? throw new Exceptions.ArgumentNullException("value"); }
        }
    }

    public class WallFoundation : Element
    {
        public ElementId WallId { get; private set; } = ElementId.InvalidElementId;

        public override string Name
        {
            get { return (Document?.GetElement(TypeId) as ElementType)?.Name ?? base.Name; }
            set { base.Name = value; }
        }

        /// <summary>A continuous footing under the wall, along the wall's curve.</summary>
        public static WallFoundation Create(Document document, ElementId wallFoundationTypeId, ElementId wallId)
        {
            var type = document.GetElement(wallFoundationTypeId) as WallFoundationType ?? throw new Exceptions.ArgumentException("The wall foundation type does not exist.");
            var wall = document.GetElement(wallId) as Wall ?? throw new Exceptions.ArgumentException("The wall does not exist.");
            var footing = new WallFoundation
            {
                Category = Category.GetCategory(document, BuiltInCategory.OST_StructuralFoundation),
                TypeId = type.Id,
                WallId = wall.Id,
                LevelId = wall.LevelId
            };
            document.AddElement(footing);
            if (wall.Location is LocationCurve curve)
                footing.Location = new LocationCurve(curve.Curve);
            ModelParameters.AddTo(footing);
            footing.Analytical = new Structure.AnalyticalModel(footing);
            return footing;
        }

        internal override bool DependsOn(Element element) => element.Id == WallId;
    }

    /// <summary>An opening cut in a wall (by two corners) or a floor (by a boundary).</summary>
    public class Opening : Element
    {
        public Element Host { get; internal set; }
        public bool IsRectBoundary { get; internal set; }
        public IList<XYZ> BoundaryRect { get; internal set; } = new List<XYZ>();
        public CurveArray BoundaryCurves { get; internal set; } = new CurveArray();

        internal override bool DependsOn(Element element) => Host == element;

        internal override IEnumerable<XYZ> BoundingPoints()
        {
            var points = new List<XYZ>(BoundaryRect);
            foreach (Curve curve in BoundaryCurves)
                points.AddRange(curve.Tessellate());
            return points;
        }
    }

    /// <summary>The sketch of a sketch-based element: its profile loops.</summary>
    public class Sketch : Element
    {
        private readonly Element _owner;

        internal Sketch(Element owner) { _owner = owner; }

        public CurveArrArray Profile { get; } = new CurveArrArray();
        public SketchPlane SketchPlane { get; internal set; }

        internal override bool DependsOn(Element element) => _owner == element;
    }

    public class SketchPlane : Element
    {
        private Plane _plane;

        internal Plane GetPlane() => _plane;

        public static SketchPlane Create(Document document, Plane plane)
        {
            if (plane == null)
                throw new Exceptions.ArgumentNullException("plane");
            return document.AddElement(new SketchPlane { _plane = plane });
        }
    }

    public enum ViewType
    {
        Undefined = 0,
        FloorPlan = 1,
        EngineeringPlan = 2
    }

    public enum ViewDiscipline
    {
        Architectural = 1,
        Structural = 2
    }

    public class View : Element
    {
        public ViewType ViewType { get; internal set; }
        public ViewDiscipline Discipline { get; set; } = ViewDiscipline.Architectural;

        /// <summary>Whether the view shows the element; a view shows every model element unless it says otherwise.</summary>
        internal virtual bool Shows(Element element) => true;
    }

    public enum ViewFamily
    {
        Invalid = 0,
        ThreeDimensional = 1
    }

    /// <summary>The type of views of one family (3D views, plans...).</summary>
    public class ViewFamilyType : ElementType
    {
        public ViewFamily ViewFamily { get; internal set; }
    }

    public class View3D : View
    {
        private readonly List<ElementId> _temporaryIsolated = new List<ElementId>();

        /// <summary>The elements the view shows alone; empty when it shows all.</summary>
        internal List<ElementId> Isolated { get; } = new List<ElementId>();

        internal override bool Shows(Element element) => Isolated.Count == 0 || Isolated.Contains(element.Id);

        public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId)
        {
            var type = document.GetElement(viewFamilyTypeId) as ViewFamilyType;
            if (type == null || type.ViewFamily != ViewFamily.ThreeDimensional)
                throw new Exceptions.ArgumentException("The view family type is not a 3D view type.");
            var view = document.AddElement(new View3D { TypeId = type.Id });
            view.Name = "{3D} " + view.Id;
            return view;
        }

        public void IsolateElementTemporary(ElementId elementId)
        {
            _temporaryIsolated.Clear();
            _temporaryIsolated.Add(elementId);
        }

        public void ConvertTemporaryHideIsolateToPermanent()
        {
            Document?.CheckModifiable();
            Isolated.Clear();
            Isolated.AddRange(_temporaryIsolated);
            _temporaryIsolated.Clear();
        }
    }

    public class ViewPlan : View
    {
        public Level GenLevel => Document?.GetElement(LevelId) as Level;
    }

    public class ReferencePlane : Element
    {
        public Reference GetReference() => new Reference(this);
    }

    public class Dimension : Element
    {
        public bool IsLocked { get; set; }

        /// <summary>
        /// Always true in this stub, while Revit answers by whether this particular dimension can
        /// be locked.
        /// </summary>
        public bool CanBeLocked() => true;
    }

    /// <summary>A model curve of a family or project: a curve drawn on a sketch plane.</summary>
    public class ModelCurve : Element
    {
        public Curve GeometryCurve { get; internal set; }
        public SketchPlane SketchPlane { get; internal set; }
    }

    /// <summary>A solid or void extrusion of a family.</summary>
    public class Extrusion : Element
    {
        internal bool IsSolid { get; set; }
        public Sketch Sketch { get; internal set; }
        public double StartOffset { get; set; }
        public double EndOffset { get; set; }
    }

    /// <summary>A solid or void form of a family.</summary>
    public class Form : Element
    {
        internal bool IsSolid { get; set; }
        internal ReferenceArray Profile { get; set; }
        internal XYZ Direction { get; set; }
    }

    public enum DatumEnds
    {
        End0 = 0,
        End1 = 1
    }

    public enum DatumExtentType
    {
        Model = 0,
        ViewSpecific = 1
    }

    public class Grid : Element
    {
        private readonly Dictionary<ElementId, Curve> _viewCurves = new Dictionary<ElementId, Curve>();
        private readonly Dictionary<ElementId, DatumExtentType[]> _extents = new Dictionary<ElementId, DatumExtentType[]>();

        public Curve Curve => (Location as LocationCurve)?.Curve;

        public static Grid Create(Document document, Line line)
        {
            if (line == null)
                throw new Exceptions.ArgumentNullException("line");
            var grid = new Grid { Category = Category.GetCategory(document, BuiltInCategory.OST_Grids) };
            document.AddElement(grid);
            grid.Location = new LocationCurve(line);
            var names = new HashSet<string>(document.Elements.OfType<Grid>().Where(g => g != grid).Select(g => g.Name));
            int n = 1;
            while (names.Contains(n.ToString()))
                n++;
            grid.Name = n.ToString();
            return grid;
        }

        /// <summary>A grid shows in plan views.</summary>
        public bool CanBeVisibleInView(View view) => view is ViewPlan;

        /// <summary>How the end is drawn in the view: as set there, else with the grid's own extent (Model).</summary>
        public DatumExtentType GetDatumExtentTypeInView(DatumEnds datumEnd, View view)
        {
            DatumExtentType[] extents;
            return _extents.TryGetValue(view.Id, out extents) ? extents[(int)datumEnd] : DatumExtentType.Model;
        }

        public void SetDatumExtentType(DatumEnds datumEnd, View view, DatumExtentType extentType)
        {
            Document?.CheckModifiable();
            DatumExtentType[] extents;
            if (!_extents.TryGetValue(view.Id, out extents))
                _extents[view.Id] = extents = new DatumExtentType[2];
            extents[(int)datumEnd] = extentType;
        }

        public void SetCurveInView(DatumExtentType extentMode, View view, Curve curve)
        {
            Document?.CheckModifiable();
            // Only view-specific curves are stored, and any curve is accepted; with Model the call
            // does nothing here, whereas Revit changes the grid's model extents and checks the
            // curve it is given.
            if (extentMode == DatumExtentType.ViewSpecific)
                _viewCurves[view.Id] = curve;
        }
    }

    public static class HostObjectUtils
    {
        public static IList<Reference> GetSideFaces(HostObject hostObject, ShellLayerType shellLayerType)
        {
            List<Face> faces;
            // A null host gives an empty list in this stub, unlike Revit, which throws
            // ArgumentNullException.
            if (hostObject == null || !hostObject.SideFaces.TryGetValue(shellLayerType, out faces))
                return new List<Reference>();
            return faces.Select(f => new Reference(hostObject, f)).ToList();
        }

        public static IList<Reference> GetBottomFaces(HostObject hostObject) =>
            hostObject == null ? new List<Reference>() : hostObject.BottomFaces.Select(f => new Reference(hostObject, f)).ToList();
    }

    public static class ElementTransformUtils
    {
        /// <summary>Mirrors the elements' locations on the plane; with mirrorCopies the stand-in mirrors the elements
        /// themselves as well, as it keeps no copies.</summary>
        public static void MirrorElements(Document document, ICollection<ElementId> elementsToMirror, Plane plane, bool mirrorCopies)
        {
            document.CheckModifiable();
            var mirror = Transform.CreateReflection(plane);
            foreach (var id in elementsToMirror)
            {
                var element = document.GetElement(id) ?? throw new Exceptions.ArgumentException("The element does not exist: " + id);
                element.Location?.Apply(mirror);
                if (element is FamilyInstance instance)
                    instance.Mirrored = !instance.Mirrored;
            }
        }
    }

    public static class InstanceVoidCutUtils
    {
        private static readonly Dictionary<ElementId, List<ElementId>> _cuts = new Dictionary<ElementId, List<ElementId>>();

        /// <summary>Walls, floors and family instances can be cut by a void instance.</summary>
        public static bool CanBeCutWithVoid(Element element) => element is HostObject || element is FamilyInstance;

        public static void AddInstanceVoidCut(Document document, Element element, Element cuttingInstance)
        {
            document.CheckModifiable();
            if (!CanBeCutWithVoid(element))
                throw new Exceptions.ArgumentException("The element cannot be cut with a void.");
            // The cutting instance is not checked in this stub, unlike Revit, which throws unless
            // it is a family instance with unattached voids.
            List<ElementId> cuts;
            if (!_cuts.TryGetValue(element.Id, out cuts))
                _cuts[element.Id] = cuts = new List<ElementId>();
            if (!cuts.Contains(cuttingInstance.Id))
                cuts.Add(cuttingInstance.Id);
        }

        public static void RemoveInstanceVoidCut(Document document, Element element, Element cuttingInstance)
        {
            document.CheckModifiable();
            List<ElementId> cuts;
            if (!_cuts.TryGetValue(element.Id, out cuts) || !cuts.Remove(cuttingInstance.Id))
                throw new Exceptions.ArgumentException("The instance does not cut the element.");
        }

        /// <summary>The void instances that cut the element.</summary>
        public static ICollection<ElementId> GetCuttingVoidInstances(Element element)
        {
            List<ElementId> cuts;
            return _cuts.TryGetValue(element.Id, out cuts) ? cuts.Where(id => element.Document?.GetElement(id) != null).ToList() : new List<ElementId>();
        }
    }

    /// <summary>The system types a new project of the host starts with.</summary>
    internal static class SystemTypes
    {
        public static IEnumerable<Element> Defaults(Document doc)
        {
            var wallType = new WallType { Category = Category.GetCategory(doc, BuiltInCategory.OST_Walls) };
            wallType.SetNameUnchecked("Generic - 200mm");
            wallType.SetStructureUnchecked(CompoundStructure.CreateSingleLayerCompoundStructure(MaterialFunctionAssignment.Structure, 0.2 / 0.3048, ElementId.InvalidElementId));
            yield return wallType;
            foreach (double thickness in new[] { 0.15, 0.3 })
            {
                var floorType = new FloorType { Category = Category.GetCategory(doc, BuiltInCategory.OST_Floors) };
                floorType.SetNameUnchecked("Generic " + (int)(thickness * 1000) + "mm");
                floorType.SetStructureUnchecked(CompoundStructure.CreateSingleLayerCompoundStructure(MaterialFunctionAssignment.Structure, thickness / 0.3048, ElementId.InvalidElementId));
                yield return floorType;
            }
            var foundationType = new WallFoundationType { Category = Category.GetCategory(doc, BuiltInCategory.OST_StructuralFoundation) };
            foundationType.SetNameUnchecked("Bearing Footing - 900 x 300");
            foundationType.get_Parameter(BuiltInParameter.WALL_FOUNDATION_A).Store(0.45 / 0.3048);
            foundationType.get_Parameter(BuiltInParameter.WALL_FOUNDATION_A_2).Store(0.45 / 0.3048);
            foundationType.get_Parameter(BuiltInParameter.STRUCTURAL_FOUNDATION_THICKNESS).Store(0.3 / 0.3048);
            yield return foundationType;
            var view3DType = new ViewFamilyType { ViewFamily = ViewFamily.ThreeDimensional };
            view3DType.SetNameUnchecked("3D View");
            yield return view3DType;
        }
    }
}
