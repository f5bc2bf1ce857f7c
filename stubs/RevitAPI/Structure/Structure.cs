// Stand-in for the host application's structural API (Autodesk.Revit.DB.Structure): analytical models, structural
// connections, justifications and the framing utilities, kept as plain data: a plain stand-in of a host program.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType
    {
        NonStructural = 0,
        Beam = 1,
        Column = 2,
        Footing = 3,
        UnknownFraming = 4
    }

    /// <summary>What a structural family's members are made of.</summary>
    public enum StructuralMaterialType
    {
        Undefined = 0,
        Concrete = 1,
        Steel = 2
    }

    /// <summary>Values of the end-condition parameters of a column's analytical model (SLAB_ROD_END_CONDITION_TOP/BOTTOM).</summary>
    public enum STROD_END_CONDITIONS
    {
        STROD_END_UFFIXED = 0
    }

    public enum AnalyticalCurveType
    {
        ActiveCurves = 0,
        RigidLinkHead = 1,
        RigidLinkTail = 2,
        RawCurves = 3
    }

    public enum BoundaryConditionsType
    {
        Point = 0,
        Line = 1,
        Area = 2
    }

    public enum AnalyticalLoopType
    {
        External = 0
    }

    public enum YJustification
    {
        Left = 0,
        Center = 1,
        Origin = 2,
        Right = 3
    }

    public enum ZJustification
    {
        Top = 0,
        Center = 1,
        Origin = 2,
        Bottom = 3
    }

    /// <summary>Whether a member's justification is the same at both ends or set per end.</summary>
    public enum YZJustificationOption
    {
        Uniform = 0,
        Independent = 1
    }

    public static class StructuralAlignment
    {
        public enum ProjectionPlane
        {
            Center = 0
        }
    }

    /// <summary>The analytical representation of a structural element: its curves follow the element's location.</summary>
    public class AnalyticalModel : Element
    {
        /// <summary>The release and rigid-link settings of a beam's analytical model, each 0 or 1.</summary>
        internal static readonly BuiltInParameter[] FramingParameters =
        {
            BuiltInParameter.STRUCTURAL_ADD_RIGID_LINKS_DURING_ANALYTICAL, BuiltInParameter.STRUCTURAL_BEAM_END0_RELEASE_TYPE,
            BuiltInParameter.STRUCTURAL_BEAM_END1_RELEASE_TYPE,
            BuiltInParameter.ANALYTICAL_SPRING_START_X, BuiltInParameter.ANALYTICAL_SPRING_START_Y, BuiltInParameter.ANALYTICAL_SPRING_START_Z,
            BuiltInParameter.ANALYTICAL_SPRING_START_ROT_X, BuiltInParameter.ANALYTICAL_SPRING_START_ROT_Y, BuiltInParameter.ANALYTICAL_SPRING_START_ROT_Z,
            BuiltInParameter.ANALYTICAL_SPRING_END_X, BuiltInParameter.ANALYTICAL_SPRING_END_Y, BuiltInParameter.ANALYTICAL_SPRING_END_Z,
            BuiltInParameter.ANALYTICAL_SPRING_END_ROT_X, BuiltInParameter.ANALYTICAL_SPRING_END_ROT_Y, BuiltInParameter.ANALYTICAL_SPRING_END_ROT_Z
        };

        /// <summary>The release, end-condition and rigid-link settings of a column's analytical model.</summary>
        internal static readonly BuiltInParameter[] ColumnParameters =
        {
            BuiltInParameter.STRUCTURAL_ANALYTICAL_MODEL_RIGID_PART_COUNT, BuiltInParameter.SLAB_ROD_END_CONDITION_TOP,
            BuiltInParameter.SLAB_ROD_END_CONDITION_BOTTOM,
            BuiltInParameter.ANALYTICAL_SPRING_TOP_X, BuiltInParameter.ANALYTICAL_SPRING_TOP_Y, BuiltInParameter.ANALYTICAL_SPRING_TOP_Z,
            BuiltInParameter.ANALYTICAL_SPRING_TOP_ROT_X, BuiltInParameter.ANALYTICAL_SPRING_TOP_ROT_Y, BuiltInParameter.ANALYTICAL_SPRING_TOP_ROT_Z,
            BuiltInParameter.ANALYTICAL_SPRING_BOTTOM_X, BuiltInParameter.ANALYTICAL_SPRING_BOTTOM_Y, BuiltInParameter.ANALYTICAL_SPRING_BOTTOM_Z,
            BuiltInParameter.ANALYTICAL_SPRING_BOTTOM_ROT_X, BuiltInParameter.ANALYTICAL_SPRING_BOTTOM_ROT_Y, BuiltInParameter.ANALYTICAL_SPRING_BOTTOM_ROT_Z
        };

        internal AnalyticalModel(Element owner, IEnumerable<BuiltInParameter> settings = null)
        {
            Owner = owner;
            Document = owner.Document;
            foreach (var bip in settings ?? Enumerable.Empty<BuiltInParameter>())
                AddBuiltIn(bip, StorageType.Integer, 0);
        }

        internal Element Owner { get; }

        /// <summary>The id of the element the analytical model represents.</summary>
        public ElementId GetElementId() => Owner.Id;

        /// <summary>The active and the raw curves are the element's location curve (the stand-in does not adjust
        /// analytical models); there are no rigid links.</summary>
        public IList<Curve> GetCurves(AnalyticalCurveType curveType)
        {
            if (curveType != AnalyticalCurveType.ActiveCurves && curveType != AnalyticalCurveType.RawCurves)
                return new List<Curve>();
            var curve = (Owner.Location as LocationCurve)?.Curve;
            return curve == null ? new List<Curve>() : new List<Curve> { curve };
        }

        public bool IsSingleCurve() => GetCurves(AnalyticalCurveType.ActiveCurves).Count == 1;

        public Curve GetCurve()
        {
            var curves = GetCurves(AnalyticalCurveType.ActiveCurves);
            if (curves.Count != 1)
                throw new Exceptions.InvalidOperationException("The analytical model is not a single curve.");
            return curves[0];
        }
    }

    /// <summary>The analytical surface of a wall or floor: its outline.</summary>
    public class AnalyticalModelSurface : AnalyticalModel
    {
        internal AnalyticalModelSurface(Element owner)
            : base(owner)
        {
            AddBuiltIn(BuiltInParameter.STRUCTURAL_ANALYTICAL_MODEL_ALIGNMENT, StorageType.Integer, 0);
            AddBuiltIn(BuiltInParameter.STRUCTURAL_ANALYTICAL_PROJECT_FLOOR_PLANE, StorageType.ElementId, ElementId.InvalidElementId);
        }

        /// <summary>A floor's boundary; a wall's elevation outline from its curve, base and top.</summary>
        public IList<CurveLoop> GetLoops(AnalyticalLoopType loopType)
        {
            var loops = new List<CurveLoop>();
            if (Owner is Floor floor && floor.Boundary != null)
            {
                loops.Add(CurveLoop.Create(floor.Boundary.Cast<Curve>().ToList()));
            }
            else if (Owner is Wall wall && (wall.Location as LocationCurve)?.Curve is Line line)
            {
                double bottom, top;
                wall.GetHeights(out bottom, out top);
                XYZ a = line.GetEndPoint(0), b = line.GetEndPoint(1);
                var p = new[] { new XYZ(a.X, a.Y, bottom), new XYZ(b.X, b.Y, bottom), new XYZ(b.X, b.Y, top), new XYZ(a.X, a.Y, top) };
                loops.Add(CurveLoop.Create(Enumerable.Range(0, 4).Select(i => (Curve)Line.CreateBound(p[i], p[(i + 1) % 4])).ToList()));
            }
            return loops;
        }
    }

    public static class StructuralFramingUtils
    {
        /// <summary>
        /// This stub keeps disallowed ends in one static set for the whole process, keyed by the
        /// instance object itself. In the host the setting belongs to the element in its document
        /// and is undone with the transaction that made it.
        /// </summary>
        private static readonly HashSet<Tuple<FamilyInstance, int>> _disallowed = new HashSet<Tuple<FamilyInstance, int>>();

        public static void DisallowJoinAtEnd(FamilyInstance familyInstance, int end)
        {
            familyInstance.Document?.CheckModifiable();
            if (familyInstance.StructuralType != StructuralType.Beam && familyInstance.StructuralType != StructuralType.UnknownFraming)
                throw new Exceptions.ArgumentException("The instance is not structural framing.");
            if (end != 0 && end != 1)
                throw new Exceptions.ArgumentOutOfRangeException("end", "The end must be 0 or 1.");
            _disallowed.Add(Tuple.Create(familyInstance, end));
        }

        /// <summary>
        /// Unlike the host, which throws when the instance is not structural framing or the end is
        /// not 0 or 1, this stub checks neither and answers true for any pair it has not stored,
        /// such as end 5.
        /// </summary>
        public static bool IsJoinAllowedAtEnd(FamilyInstance familyInstance, int end) => !_disallowed.Contains(Tuple.Create(familyInstance, end));
    }

    public class StructuralConnectionHandlerType : ElementType
    {
        public Guid ConnectionGuid { get; private set; }

        public static StructuralConnectionHandlerType Create(Document doc, string name, Guid guid, string familyName, ElementId categoryId)
        {
            var category = doc.Settings.Categories.FirstOrDefault(c => c.Id == categoryId);
            var type = new StructuralConnectionHandlerType { ConnectionGuid = guid, Category = category };
            doc.AddElement(type);
            type.Name = name;
            return type;
        }

        /// <summary>A type in the structural connections category.</summary>
        public static StructuralConnectionHandlerType Create(Document doc, string name, Guid guid, string familyName)
        {
            return Create(doc, name, guid, familyName, new ElementId(BuiltInCategory.OST_StructConnections));
        }

        /// <summary>A type without a catalogue guid.</summary>
        public bool IsCustom() => ConnectionGuid == Guid.Empty;
    }

    /// <summary>A structural connection between elements; it keeps the elements, its type and its approval.</summary>
    public class StructuralConnectionHandler : Element
    {
        private readonly List<ElementId> _connected = new List<ElementId>();
        private ElementId _approvalTypeId = ElementId.InvalidElementId;
        private int _singleElementEndIndex = -1;
        private bool _overrideTypeParams;

        public ElementId ApprovalTypeId
        {
            get { return _approvalTypeId; }
            set { Document?.CheckModifiable(); _approvalTypeId = value ?? ElementId.InvalidElementId; }
        }

        public int SingleElementEndIndex
        {
            get { return _singleElementEndIndex; }
            set { Document?.CheckModifiable(); _singleElementEndIndex = value; }
        }

        public bool OverrideTypeParams
        {
            get { return _overrideTypeParams; }
            set { Document?.CheckModifiable(); _overrideTypeParams = value; }
        }

        /// <summary>The unique id of the detailed connection the handler stands for.</summary>
        internal string DetailUniqueId { get; private set; } = string.Empty;

        public IList<ElementId> GetConnectedElementIds() => _connected.ToList();

        /// <summary>Gives the connection another connection type of the document.</summary>
        public void ChangeTypeId(ElementId typeId)
        {
            Document?.CheckModifiable();
            if (!(Document?.GetElement(typeId) is StructuralConnectionHandlerType))
                throw new Exceptions.ArgumentException("The connection type does not exist.");
            TypeId = typeId;
        }

        /// <summary>A connection of a type without a catalogue guid.</summary>
        public bool IsCustom() => (Document?.GetElement(TypeId) as StructuralConnectionHandlerType)?.ConnectionGuid == Guid.Empty;

        public static StructuralConnectionHandler Create(Document pDoc, IList<ElementId> idsToConnect, ElementId typeId, string detailUniqueId)
        {
            pDoc.CheckModifiable();
            var type = pDoc.GetElement(typeId) as StructuralConnectionHandlerType ?? throw new Exceptions.ArgumentException("The connection type does not exist.");
            if (idsToConnect == null || idsToConnect.Count == 0 || idsToConnect.Any(id => pDoc.GetElement(id) == null))
                throw new Exceptions.ArgumentException("The connected elements must exist in the document.");
            var handler = new StructuralConnectionHandler { Category = type.Category, TypeId = type.Id, DetailUniqueId = detailUniqueId ?? string.Empty };
            handler._connected.AddRange(idsToConnect);
            pDoc.AddElement(handler);
            var first = pDoc.GetElement(idsToConnect[0]);
            handler.LevelId = first.LevelId;
            if (first.Location is LocationCurve curve)
                handler.Location = new LocationPoint(curve.Curve.GetEndPoint(0));
            else if (first.Location is LocationPoint point)
                handler.Location = new LocationPoint(point.Point);
            return handler;
        }

        internal override bool DependsOn(Element element) => _connected.Contains(element.Id);
    }

    public class StructuralConnectionApprovalType : ElementType
    {
        /// <summary>A name that no approval type of the document has yet.</summary>
        public static bool IsValidApprovalTypeName(Document doc, string name) =>
            !string.IsNullOrEmpty(name) && !doc.Elements.OfType<StructuralConnectionApprovalType>().Any(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));

        public static StructuralConnectionApprovalType Create(Document doc, string name)
        {
            if (!IsValidApprovalTypeName(doc, name))
                throw new Exceptions.ArgumentException("The approval type name is not valid: " + name);
            var type = doc.AddElement(new StructuralConnectionApprovalType());
            type.Name = name;
            return type;
        }

        public static void GetAllStructuralConnectionApprovalTypes(Document doc, out ICollection<ElementId> ids)
        {
            ids = doc.Elements.OfType<StructuralConnectionApprovalType>().Select(t => t.Id).ToList();
        }
    }

    /// <summary>Supports of the analytical model at a point, along a line or over an area; each direction is fixed (0),
    /// released (1) or a spring (2) by its parameters.</summary>
    public class BoundaryConditions : Element
    {
        private readonly List<CurveLoop> _loops = new List<CurveLoop>();
        private BoundaryConditionsType _type;

        public XYZ Point { get; internal set; }
        public Element HostElement { get; internal set; }

        public BoundaryConditionsType GetBoundaryConditionsType() => _type;

        public IList<CurveLoop> GetLoops() => _loops.ToList();
    }
}
