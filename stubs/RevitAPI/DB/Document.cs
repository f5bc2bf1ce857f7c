// Stand-in for the host application's document model (Autodesk.Revit.DB): a plain stand-in of a host program.
// A document keeps elements with ids, categories, types, parameters and extensible-storage entities; changes
// need an open transaction, as in the host.
using System;
using System.Collections.Generic;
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
        private readonly Dictionary<Guid, Entity> _entities = new Dictionary<Guid, Entity>();
        private readonly List<Parameter> _parameters = new List<Parameter>();
        private string _name = string.Empty;

        public Document Document { get; internal set; }
        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public string UniqueId { get; internal set; } = string.Empty;
        public Category Category { get; set; }
        public ElementId TypeId { get; set; } = ElementId.InvalidElementId;
        public ElementId LevelId { get; set; } = ElementId.InvalidElementId;
        public Location Location { get; set; }

        public virtual string Name
        {
            get { return _name; }
            set { Document?.CheckModifiable(); _name = value ?? string.Empty; }
        }

        public IList<Parameter> Parameters => _parameters;

        public ElementId GetTypeId() => TypeId;

        /// <summary>Adds a parameter to the element; the host example uses it to describe elements.</summary>
        public Parameter AddParameter(string name, StorageType storageType, BuiltInParameter builtIn = BuiltInParameter.INVALID)
        {
            var parameter = new Parameter(this, name, storageType, builtIn);
            _parameters.Add(parameter);
            return parameter;
        }

        public Parameter LookupParameter(string name) => _parameters.FirstOrDefault(p => p.Definition.Name == name);

        public Parameter get_Parameter(BuiltInParameter parameterId) => _parameters.FirstOrDefault(p => p.BuiltInParameter == parameterId);

        public virtual GeometryElement get_Geometry(Options options) => null;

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

        internal bool HasEntity(Guid schemaGuid) => _entities.ContainsKey(schemaGuid);
    }

    public abstract class Location
    {
    }

    public class LocationPoint : Location
    {
        public LocationPoint(XYZ point) { Point = point; }

        public XYZ Point { get; }
    }

    public class LocationCurve : Location
    {
        public LocationCurve(Curve curve) { Curve = curve; }

        public Curve Curve { get; }
    }

    public class ElementType : Element
    {
    }

    public class ProjectInfo : Element
    {
    }

    public class Document
    {
        private readonly List<Element> _elements = new List<Element>();
        private readonly List<FailureMessage> _failures = new List<FailureMessage>();
        private int _nextId = 1000;

        public Document(Application application, string title)
        {
            Application = application;
            Title = title;
            Settings = new Settings(this);
            var projectInfo = new ProjectInfo();
            projectInfo.Category = Settings.Categories.get_Item(BuiltInCategory.OST_ProjectInformation);
            foreach (var bip in new[] { BuiltInParameter.PROJECT_NAME, BuiltInParameter.PROJECT_NUMBER, BuiltInParameter.PROJECT_ADDRESS,
                                        BuiltInParameter.PROJECT_ISSUE_DATE, BuiltInParameter.PROJECT_STATUS })
                projectInfo.AddParameter(bip.ToString(), StorageType.String, bip);
            Register(projectInfo);
            ProjectInformation = projectInfo;
        }

        public Application Application { get; }
        public string Title { get; }
        public Settings Settings { get; }
        public ProjectInfo ProjectInformation { get; }
        public bool IsReadOnly { get; set; }
        public bool IsModifiable => OpenTransaction != null;
        public DisplayUnit DisplayUnitSystem { get; set; } = DisplayUnit.METRIC;
        public BindingMap ParameterBindings { get; } = new BindingMap();
        public IList<FailureMessage> Failures => _failures;
        internal Transaction OpenTransaction { get; set; }
        internal IEnumerable<Element> Elements => _elements;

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

        /// <summary>Adds an element created by the API; needs an open transaction.</summary>
        public T AddElement<T>(T element) where T : Element
        {
            CheckModifiable();
            Register(element);
            OpenTransaction.Added.Add(element);
            return element;
        }

        public void PostFailure(FailureMessage message)
        {
            CheckModifiable();
            _failures.Add(message);
        }

        internal void Remove(Element element) => _elements.Remove(element);

        internal void CheckModifiable()
        {
            if (!IsModifiable)
                throw new InvalidOperationException("Modification of the document is forbidden outside of a transaction.");
        }

        private void Register(Element element)
        {
            element.Document = this;
            element.Id = new ElementId(_nextId++);
            element.UniqueId = Guid.NewGuid().ToString() + "-" + element.Id.IntegerValue.ToString("x8");
            _elements.Add(element);
        }
    }

    public class Subelement
    {
        private readonly Element _element;

        internal Subelement(Element element) { _element = element; }

        public Reference GetReference() => new Reference(_element);
    }

    public class Reference
    {
        public Reference(Element element)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            ElementId = element.Id;
        }

        public ElementId ElementId { get; }
    }

    public class Transaction : IDisposable
    {
        private readonly Document _doc;
        private FailureHandlingOptions _options = new FailureHandlingOptions();
        internal readonly List<Element> Added = new List<Element>();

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
                throw new InvalidOperationException("Another transaction is already open in the document.");
            if (_doc.IsReadOnly)
                throw new InvalidOperationException("The document is read-only.");
            _doc.OpenTransaction = this;
            return Status = TransactionStatus.Started;
        }

        public TransactionStatus Commit()
        {
            CheckStarted();
            _doc.OpenTransaction = null;
            return Status = TransactionStatus.Committed;
        }

        public TransactionStatus RollBack()
        {
            CheckStarted();
            foreach (var element in Added)
                _doc.Remove(element);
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
                throw new InvalidOperationException("The transaction has not been started.");
        }
    }

    public interface IFailuresPreprocessor
    {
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
    }
}
