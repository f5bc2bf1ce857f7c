// Stand-in for the host application's document model (Autodesk.Revit.DB): a plain stand-in of a host program.
// A document keeps elements with ids, categories, types, parameters and extensible-storage entities; changes
// need an open transaction, as in the host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    public class ElementId : IEquatable<ElementId>
    {
        public static readonly ElementId InvalidElementId = new ElementId(-1);

        public ElementId(int id) { IntegerValue = id; }

        public ElementId(BuiltInCategory category) { IntegerValue = (int)category; }

        public int IntegerValue { get; }

        public bool Equals(ElementId other) => !ReferenceEquals(other, null) && other.IntegerValue == IntegerValue;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => IntegerValue;
        public override string ToString() => IntegerValue.ToString();
        public static bool operator ==(ElementId a, ElementId b) => ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    public class Element
    {
        private Dictionary<Guid, Entity> _entities = new Dictionary<Guid, Entity>();
        private List<Parameter> _parameters = new List<Parameter>();
        private List<GeometryObject> _geometry = new List<GeometryObject>();
        private string _name = string.Empty;
        private Location _location;

        public Document Document { get; internal set; }
        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public string UniqueId { get; internal set; } = string.Empty;
        public Category Category { get; set; }
        public ElementId TypeId { get; set; } = ElementId.InvalidElementId;
        public ElementId LevelId { get; set; } = ElementId.InvalidElementId;

        public Location Location
        {
            get { return _location; }
            set
            {
                _location = value;
                if (value != null)
                    value.Owner = this;
            }
        }

        public virtual string Name
        {
            get { return _name; }
            set { Document?.CheckModifiable(); _name = value ?? string.Empty; }
        }

        public IList<Parameter> Parameters => _parameters;

        internal void SetNameUnchecked(string name) => _name = name ?? string.Empty;

        /// <summary>The element that keeps the analytical representation of a structural element, if any.</summary>
        internal Structure.AnalyticalModel Analytical { get; set; }

        /// <summary>What the element's geometry holds: the stand-in has no geometry kernel, it gives what was stored.</summary>
        internal IList<GeometryObject> StoredGeometry => _geometry;

        public ElementId GetTypeId() => TypeId;

        public Structure.AnalyticalModel GetAnalyticalModel() => Analytical;

        /// <summary>Adds a parameter to the element; the host example uses it to describe elements.</summary>
        public Parameter AddParameter(string name, StorageType storageType, BuiltInParameter builtIn = BuiltInParameter.INVALID)
        {
            var parameter = new Parameter(this, name, storageType, builtIn);
            _parameters.Add(parameter);
            return parameter;
        }

        public Parameter LookupParameter(string name) => _parameters.FirstOrDefault(p => p.Definition.Name == name);

        public Parameter get_Parameter(BuiltInParameter parameterId) =>
            parameterId == BuiltInParameter.INVALID ? null : _parameters.FirstOrDefault(p => p.BuiltInParameter == parameterId);

        /// <summary>
        /// The options are ignored: the host uses them to choose detail level, view and references,
        /// while this stub gives the stored geometry as it is, or null when none was stored.
        /// </summary>
        public virtual GeometryElement get_Geometry(Options options) => _geometry.Count == 0 ? null : new GeometryElement(_geometry);

        /// <summary>
        /// The view argument is ignored: given a view, the host gives the box as that view shows
        /// the element, while this stub always builds one box from the element's location and
        /// stored geometry points.
        /// </summary>
        public BoundingBoxXYZ get_BoundingBox(View view) => BoundingBoxXYZ.Of(BoundingPoints());

        public GeometryObject GetGeometryObjectFromReference(Reference reference)
        {
            if (reference == null || reference.ElementId != Id)
                return null;
            return reference.GeometryObject;
        }

        public ICollection<ElementId> GetDependentElements(ElementFilter filter)
        {
            if (Document == null)
                return new List<ElementId>();
            return Document.Elements.Where(e => e.DependsOn(this) && (filter == null || filter.PassesFilter(e))).Select(e => e.Id).ToList();
        }

        public Entity GetEntity(Schema schema)
        {
            Entity entity;
            return schema != null && _entities.TryGetValue(schema.GUID, out entity) ? new Entity(entity) : new Entity();
        }

        public void SetEntity(Entity entity)
        {
            if (entity == null || !entity.IsValid())
                throw new ArgumentException("The entity is not valid.");
            Document?.CheckModifiable();
            _entities[entity.Schema.GUID] = new Entity(entity);
        }

        public IList<Guid> GetEntitySchemaGuids() => _entities.Keys.ToList();

        internal bool HasEntity(Guid schemaGuid) => _entities.ContainsKey(schemaGuid);

        /// <summary>True for elements that belong to another one (sketches, openings, hosted instances).</summary>
        internal virtual bool DependsOn(Element element) => false;

        /// <summary>Points the element's extent is computed from: its location, or its stored geometry.</summary>
        internal virtual IEnumerable<XYZ> BoundingPoints()
        {
            var points = new List<XYZ>();
            if (Location is LocationPoint point)
                points.Add(point.Point);
            else if (Location is LocationCurve curve)
                points.AddRange(curve.Curve.Tessellate());
            foreach (var geometry in _geometry)
                points.AddRange(GeometryObject.PointsOf(geometry));
            return points;
        }

        /// <summary>Adds a built-in parameter with a stored value.</summary>
        internal Parameter AddBuiltIn(BuiltInParameter builtIn, StorageType storageType, object value = null)
        {
            var parameter = get_Parameter(builtIn) ?? AddParameter(builtIn.ToString(), storageType, builtIn);
            if (value != null)
                parameter.Store(value);
            return parameter;
        }

        /// <summary>Adds a built-in parameter whose value the element computes.</summary>
        internal Parameter AddBuiltIn(BuiltInParameter builtIn, StorageType storageType, Func<Element, object> get, Action<Element, object> set = null)
        {
            var parameter = new Parameter(this, builtIn.ToString(), storageType, builtIn, get, set);
            _parameters.RemoveAll(p => p.BuiltInParameter == builtIn);
            _parameters.Add(parameter);
            return parameter;
        }

        /// <summary>A copy of the element that is not in a document yet: parameters copied, entities left behind.</summary>
        internal virtual Element CopyElement()
        {
            var copy = (Element)MemberwiseClone();
            copy.Document = null;
            copy.Id = ElementId.InvalidElementId;
            copy.UniqueId = string.Empty;
            copy._entities = new Dictionary<Guid, Entity>();
            copy._parameters = _parameters.Select(p => p.CopyTo(copy)).ToList();
            copy._geometry = new List<GeometryObject>(_geometry);
            copy._location = null;
            copy.Analytical = null;
            return copy;
        }
    }

    public abstract class Location
    {
        /// <summary>The element the location belongs to; changes need its document's transaction.</summary>
        internal Element Owner { get; set; }

        public bool Rotate(Line axis, double angle)
        {
            Owner?.Document?.CheckModifiable();
            return Apply(Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin));
        }

        internal abstract bool Apply(Transform transform);
    }

    public class LocationPoint : Location
    {
        public LocationPoint(XYZ point) { Point = point; }

        public XYZ Point { get; set; }

        /// <summary>The turn of the element around the Z axis, in radians.</summary>
        public double Rotation { get; internal set; }

        internal override bool Apply(Transform transform)
        {
            Point = transform.OfPoint(Point);
            XYZ facing = transform.OfVector(new XYZ(Math.Cos(Rotation), Math.Sin(Rotation), 0.0));
            if (!new XYZ(facing.X, facing.Y, 0.0).IsZeroLength())
                Rotation = Math.Atan2(facing.Y, facing.X);
            return true;
        }
    }

    public class LocationCurve : Location
    {
        private Curve _curve;

        public LocationCurve(Curve curve) { _curve = curve; }

        public Curve Curve
        {
            get { return _curve; }
            set
            {
                Owner?.Document?.CheckModifiable();
                _curve = value ?? throw new ArgumentNullException("value");
            }
        }

        internal override bool Apply(Transform transform)
        {
            _curve = _curve.CreateTransformed(transform);
            return true;
        }
    }

    public class ElementType : Element
    {
        public virtual string FamilyName => string.Empty;

        /// <summary>Creates a copy of the type under a new name in the same document.</summary>
        public virtual ElementType Duplicate(string name)
        {
            if (Document == null)
                throw new InvalidOperationException("The type is not in a document.");
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("The name must not be empty.", "name");
            if (Document.Elements.OfType<ElementType>().Any(t => t.GetType() == GetType() && t.Category == Category && t.FamilyName == FamilyName && t.Name == name))
                throw new Exceptions.ArgumentException("A type with this name already exists: " + name);
            var copy = (ElementType)CopyElement();
            Document.AddElement(copy);
            copy.Name = name;
            return copy;
        }
    }

    public class ProjectInfo : Element
    {
    }

    public class Document
    {
        private readonly List<Element> _elements = new List<Element>();
        private readonly List<FailureMessage> _failures = new List<FailureMessage>();
        private int _nextId = 1000;

        /// <summary>A project document, with what the host's default project holds: project information and the
        /// basic system types (a wall type, floor types, a foundation slab type, a wall foundation type).</summary>
        public Document(Application application, string title)
        {
            Application = application;
            Title = title;
            Settings = new Settings(this);
            Create = new Creation.Document(this);
            var projectInfo = new ProjectInfo();
            projectInfo.Category = Settings.Categories.get_Item(BuiltInCategory.OST_ProjectInformation);
            foreach (var bip in new[] { BuiltInParameter.PROJECT_NAME, BuiltInParameter.PROJECT_NUMBER, BuiltInParameter.PROJECT_ADDRESS,
                                        BuiltInParameter.PROJECT_ISSUE_DATE, BuiltInParameter.PROJECT_STATUS })
                projectInfo.AddParameter(bip.ToString(), StorageType.String, bip);
            Register(projectInfo);
            ProjectInformation = projectInfo;
            foreach (var type in SystemTypes.Defaults(this))
                Register(type);
        }

        /// <summary>A family document (Application.NewFamilyDocument, Document.EditFamily): its family of the
        /// category, named after the document.</summary>
        internal Document(Application application, string title, BuiltInCategory category)
        {
            Application = application;
            Title = title;
            Settings = new Settings(this);
            IsFamilyDocument = true;
            Create = new Creation.Document(this);
            FamilyCreate = new Creation.FamilyItemFactory(this);
            FamilyManager = new FamilyManager(this);
            var owner = new Family { Category = Settings.Categories.get_Item(category) };
            owner.SetFamilyName(title);
            owner.AddBuiltIn(BuiltInParameter.FAMILY_ALLOW_CUT_WITH_VOIDS, StorageType.Integer, 0);
            Register(owner);
            OwnerFamily = owner;
        }

        public Application Application { get; }
        public string Title { get; private set; }
        public string PathName { get; private set; } = string.Empty;
        public Settings Settings { get; }
        public ProjectInfo ProjectInformation { get; }
        /// <summary>
        /// In the host this property can only be read; here it can be set, and a true value makes
        /// Transaction.Start throw.
        /// </summary>
        public bool IsReadOnly { get; set; }
        public bool IsModifiable => OpenTransaction != null;
        internal bool IsFamilyDocument { get; }
        public DisplayUnit DisplayUnitSystem { get; set; } = DisplayUnit.METRIC;
        public BindingMap ParameterBindings { get; } = new BindingMap();
        public IList<FailureMessage> Failures => _failures;
        public Creation.Document Create { get; }
        public Creation.FamilyItemFactory FamilyCreate { get; }
        public FamilyManager FamilyManager { get; }
        public Family OwnerFamily { get; }
        /// <summary>
        /// The host gives the view active in the user interface; this stub gives the first View
        /// element the document holds, or null if it holds none.
        /// </summary>
        public View ActiveView => _elements.OfType<View>().FirstOrDefault();
        internal Transaction OpenTransaction { get; set; }
        internal IEnumerable<Element> Elements => _elements;
        internal bool IsClosed { get; private set; }
        public bool IsValidObject => !IsClosed;

        private readonly Units _units = new Units();
        public Units GetUnits() => _units;

        public Element GetElement(ElementId id) => id == null ? null : _elements.FirstOrDefault(e => e.Id == id);

        public Element GetElement(string uniqueId) => _elements.FirstOrDefault(e => e.UniqueId == uniqueId);

        public Element GetElement(Reference reference) => reference == null ? null : GetElement(reference.ElementId);

        public Subelement GetSubelement(string uniqueId)
        {
            var parts = (uniqueId ?? string.Empty).Split('=');
            var element = GetElement(parts[0]);
            return element == null ? null : new Subelement(element);
        }

        /// <summary>The subelement a subelement reference points at; null for a reference to a whole element.</summary>
        public Subelement GetSubelement(Reference reference)
        {
            var element = GetElement(reference);
            return element == null || !reference.IsSubelement() ? null : new Subelement(element);
        }

        /// <summary>Adds an element created by the API; needs an open transaction.</summary>
        public T AddElement<T>(T element) where T : Element
        {
            CheckModifiable();
            Register(element);
            OpenTransaction.Added.Add(element);
            return element;
        }

        /// <summary>
        /// The host returns a key for the posted message; this stub returns nothing and only
        /// records the message in the document's failures and in the open transaction's posted
        /// list, which Commit and RollBack read.
        /// </summary>
        public void PostFailure(FailureMessage message)
        {
            CheckModifiable();
            _failures.Add(message);
            OpenTransaction.Posted.Add(message);
        }

        /// <summary>Deletes the element and the elements that depend on it; gives the ids deleted.</summary>
        public ICollection<ElementId> Delete(ElementId elementId)
        {
            CheckModifiable();
            var element = GetElement(elementId);
            if (element == null)
                throw new Exceptions.ArgumentException("The element does not exist in the document.");
            var deleted = new List<Element>();
            Collect(element, deleted);
            foreach (var item in deleted)
            {
                _elements.Remove(item);
                OpenTransaction.Deleted.Add(item);
            }
            return deleted.Select(e => e.Id).ToList();
        }

        /// <summary>The stand-in keeps every value current, so there is nothing to update.</summary>
        public void Regenerate()
        {
            CheckModifiable();
        }

        /// <summary>Exports the 3D views as a solid file folder/name.sat. The stand-in has no solid modeler: it writes,
        /// in text, each element a view shows with the faces of its stored solids (one line of points, in feet, per
        /// loop).</summary>
        public bool Export(string folder, string name, ICollection<ElementId> views, SATExportOptions options)
        {
            var shown = new List<Element>();
            foreach (var id in views)
            {
                var view = GetElement(id) as View3D ?? throw new Exceptions.ArgumentException("The view is not a 3D view: " + id);
                shown.AddRange(view.Isolated.Count > 0
                    ? view.Isolated.Select(GetElement).Where(e => e != null)
                    : _elements.Where(e => e.StoredGeometry.Count > 0));
            }
            var lines = new List<string>();
            foreach (var element in shown.Distinct())
            {
                lines.Add("element " + element.Id + " " + element.Name);
                foreach (var solid in element.StoredGeometry.OfType<Solid>())
                {
                    lines.Add("solid " + solid.Volume.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                    foreach (Face face in solid.Faces)
                        foreach (EdgeArray loop in face.EdgeLoops)
                            lines.Add("loop " + string.Join(" ", loop.Cast<Edge>().SelectMany(e => e.Tessellate()).Select(p => p.ToString())));
                }
            }
            if (lines.Count == 0)
                return false;
            File.WriteAllLines(Path.Combine(FamilyFile.LocalPath(folder), name + ".sat"), lines);
            return true;
        }

        /// <summary>Reads a family file of the stand-in's form and adds the family and its types.</summary>
        public bool LoadFamily(string filename, out Family family)
        {
            family = null;
            CheckModifiable();
            var file = FamilyFile.Read(filename);
            if (_elements.OfType<Family>().Any(f => f.Name == file.Name))
                return false;
            family = file.AddTo(this);
            return true;
        }

        /// <summary>Loads one type of a family file; the family comes along if it is not loaded yet.</summary>
        public bool LoadFamilySymbol(string filename, string name, out FamilySymbol symbol)
        {
            symbol = null;
            CheckModifiable();
            var file = FamilyFile.Read(filename);
            if (!file.Types.Any(t => t.Name == name))
                return false;
            var family = _elements.OfType<Family>().FirstOrDefault(f => f.Name == file.Name);
            if (family == null)
                family = file.AddTo(this, name);
            else if (family.Symbols.Any(s => s.Name == name))
                return false;
            else
                file.AddType(this, family, file.Types.First(t => t.Name == name));
            symbol = family.Symbols.FirstOrDefault(s => s.Name == name);
            return symbol != null;
        }

        /// <summary>Opens a family of this project as a family document; its types become the family types.</summary>
        public Document EditFamily(Family loadedFamily)
        {
            if (loadedFamily == null || loadedFamily.Document != this)
                throw new Exceptions.ArgumentException("The family is not loaded in this document.");
            if (IsModifiable)
                throw new Exceptions.InvalidOperationException("A family cannot be edited while a transaction is open.");
            var category = loadedFamily.Category == null ? BuiltInCategory.INVALID : (BuiltInCategory)loadedFamily.Category.Id.IntegerValue;
            var familyDoc = new Document(Application, loadedFamily.Name, category);
            foreach (var symbol in loadedFamily.Symbols)
                familyDoc.FamilyManager.AddTypeFrom(symbol);
            return familyDoc;
        }

        /// <summary>Writes a family document as a family file (the stand-in's form); the file name gives the
        /// family its name.</summary>
        public void SaveAs(string filepath)
        {
            if (!IsFamilyDocument)
                throw new Exceptions.InvalidOperationException("Only family documents can be saved by the stand-in.");
            if (File.Exists(filepath))
                throw new Exceptions.InvalidOperationException("The file already exists: " + filepath);
            FamilyFile.Of(this).Write(filepath);
            PathName = filepath;
            Title = Path.GetFileNameWithoutExtension(filepath);
            OwnerFamily.SetFamilyName(Title);
        }

        public bool Close(bool saveModified)
        {
            if (IsModifiable)
                throw new Exceptions.InvalidOperationException("The document has an open transaction.");
            if (saveModified && !string.IsNullOrEmpty(PathName))
            {
                File.Delete(PathName);
                FamilyFile.Of(this).Write(PathName);
            }
            IsClosed = true;
            return true;
        }

        internal void Remove(Element element) => _elements.Remove(element);

        internal void Restore(Element element)
        {
            if (!_elements.Contains(element))
                _elements.Add(element);
        }

        internal void CheckModifiable()
        {
            if (!IsModifiable)
                throw new Exceptions.ModificationOutsideTransactionException("Modification of the document is forbidden outside of a transaction.");
        }

        /// <summary>Adds an element without a transaction: what the host itself puts into a new document.</summary>
        internal void Register(Element element)
        {
            element.Document = this;
            element.Id = new ElementId(_nextId++);
            element.UniqueId = Guid.NewGuid().ToString() + "-" + element.Id.IntegerValue.ToString("x8");
            _elements.Add(element);
        }

        private void Collect(Element element, List<Element> deleted)
        {
            if (deleted.Contains(element))
                return;
            deleted.Add(element);
            foreach (var dependent in _elements.Where(e => e.DependsOn(element)).ToList())
                Collect(dependent, deleted);
        }
    }

    public class SATExportOptions
    {
    }

    public class Subelement
    {
        private readonly Element _element;

        internal Subelement(Element element) { _element = element; }

        public Category Category => _element.Category;

        public Reference GetReference() => new Reference(_element) { IsSubelementReference = true };
    }

    public class Reference
    {
        public Reference(Element element)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            ElementId = element.Id;
        }

        internal Reference(Element element, GeometryObject geometryObject)
            : this(element)
        {
            GeometryObject = geometryObject;
        }

        public ElementId ElementId { get; }

        /// <summary>The geometry the reference points at, for references to faces.</summary>
        internal GeometryObject GeometryObject { get; }

        internal bool IsSubelementReference { get; set; }

        public bool IsSubelement() => IsSubelementReference;
    }

    public class Transaction : IDisposable
    {
        private readonly Document _doc;
        private FailureHandlingOptions _options = new FailureHandlingOptions();
        internal readonly List<Element> Added = new List<Element>();
        internal readonly List<Element> Deleted = new List<Element>();
        internal readonly List<FailureMessage> Posted = new List<FailureMessage>();

        public Transaction(Document doc, string name)
        {
            if (doc == null)
                throw new ArgumentNullException("doc");
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("The transaction name must not be empty.", "name");
            _doc = doc;
            Name = name;
        }

        public string Name { get; }
        public TransactionStatus Status { get; private set; } = TransactionStatus.Uninitialized;

        public TransactionStatus Start()
        {
            if (_doc.IsModifiable)
                throw new Exceptions.InvalidOperationException("Another transaction is already open in the document.");
            if (_doc.IsReadOnly)
                throw new Exceptions.InvalidOperationException("The document is read-only.");
            _doc.OpenTransaction = this;
            return Status = TransactionStatus.Started;
        }

        /// <summary>Hands the failures posted in the transaction to the preprocessor, then ends it.</summary>
        public TransactionStatus Commit()
        {
            CheckStarted();
            // Only a ProceedWithRollBack result changes the outcome here; any other result, and
            // any transaction with no preprocessor, commits whatever failures remain, whereas the
            // host goes on to resolve or report failures that remain after preprocessing.
            if (_options.Preprocessor != null && Posted.Count > 0)
            {
                var result = _options.Preprocessor.PreprocessFailures(new FailuresAccessor(_doc, Posted));
                if (result == FailureProcessingResult.ProceedWithRollBack)
                    return RollBack();
            }
            _doc.OpenTransaction = null;
            return Status = TransactionStatus.Committed;
        }

        /// <summary>
        /// Unlike the host, which undoes every change made in the transaction, this stub undoes
        /// only element additions, deletions and posted failures: names, parameter values,
        /// locations and entities changed during the transaction stay as they were set.
        /// </summary>
        public TransactionStatus RollBack()
        {
            CheckStarted();
            foreach (var element in Added)
                _doc.Remove(element);
            foreach (var element in Deleted.Where(e => !Added.Contains(e)))
                _doc.Restore(element);
            foreach (var message in Posted)
                _doc.Failures.Remove(message);
            _doc.OpenTransaction = null;
            return Status = TransactionStatus.RolledBack;
        }

        public bool HasStarted() => Status != TransactionStatus.Uninitialized;

        public FailureHandlingOptions GetFailureHandlingOptions() => _options;

        public void SetFailureHandlingOptions(FailureHandlingOptions options) => _options = options;

        public void Dispose()
        {
            if (Status == TransactionStatus.Started)
                RollBack();
        }

        private void CheckStarted()
        {
            if (Status != TransactionStatus.Started)
                throw new Exceptions.InvalidOperationException("The transaction has not been started.");
        }
    }

    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public enum FailureProcessingResult
    {
        Continue = 0,
        ProceedWithCommit = 1,
        ProceedWithRollBack = 2,
        WaitForUserInput = 3
    }

    /// <summary>The failures posted in a transaction, as handed to its preprocessor when it commits.</summary>
    public class FailuresAccessor
    {
        private readonly Document _doc;
        private readonly List<FailureMessage> _posted;

        internal FailuresAccessor(Document doc, List<FailureMessage> posted)
        {
            _doc = doc;
            _posted = posted;
        }

        /// <summary>True while the transaction is committing.</summary>
        public bool IsActive() => _doc.IsModifiable;

        public void DeleteAllWarnings()
        {
            foreach (var message in _posted.Where(m => FailureDefinition.Find(m.FailureDefinitionId).Severity == FailureSeverity.Warning).ToList())
            {
                _posted.Remove(message);
                _doc.Failures.Remove(message);
            }
        }
    }

    public class FailureHandlingOptions
    {
        public IFailuresPreprocessor Preprocessor { get; private set; }

        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor)
        {
            Preprocessor = preprocessor;
            return this;
        }
    }

    public class FailureDefinitionId
    {
        public FailureDefinitionId(Guid guid) { Guid = guid; }

        public Guid Guid { get; }
    }

    public class FailureDefinition
    {
        private static readonly Dictionary<Guid, FailureDefinition> _registry = new Dictionary<Guid, FailureDefinition>();

        private FailureDefinition(FailureDefinitionId id, FailureSeverity severity, string description)
        {
            Id = id;
            Severity = severity;
            Description = description;
        }

        public FailureDefinitionId Id { get; }
        public FailureSeverity Severity { get; }
        public string Description { get; }

        /// <summary>Registers a failure; the host accepts this only while applications start up.</summary>
        public static FailureDefinition CreateFailureDefinition(FailureDefinitionId id, FailureSeverity severity, string description)
        {
            // Unlike the host, which accepts registration only while applications start up, this
            // stub registers at any time and refuses only an id that is already registered.
            if (_registry.ContainsKey(id.Guid))
                throw new ArgumentException("A failure definition with this id is already registered.");
            return _registry[id.Guid] = new FailureDefinition(id, severity, description);
        }

        internal static FailureDefinition Find(FailureDefinitionId id)
        {
            FailureDefinition definition;
            return _registry.TryGetValue(id.Guid, out definition) ? definition : null;
        }
    }

    public class FailureMessage
    {
        public FailureMessage(FailureDefinitionId id)
        {
            if (FailureDefinition.Find(id) == null)
                throw new ArgumentException("The failure definition is not registered.");
            FailureDefinitionId = id;
        }

        public FailureDefinitionId FailureDefinitionId { get; }
        public string GetDescriptionText() => FailureDefinition.Find(FailureDefinitionId).Description;

        /// <summary>The elements the failure is about.</summary>
        internal List<ElementId> FailingElements { get; } = new List<ElementId>();

        public FailureMessage SetFailingElements(ICollection<ElementId> idsToReport)
        {
            FailingElements.Clear();
            FailingElements.AddRange(idsToReport ?? new List<ElementId>());
            return this;
        }
    }
}
