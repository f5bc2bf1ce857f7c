// Stand-in for the host application's element classes, parameters, categories, filters and units
// (Autodesk.Revit.DB): plain data as a host program keeps it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Definition
    {
        public Definition(string name) { Name = name; }

        public string Name { get; }
    }

    public class Parameter
    {
        private object _value;
        private readonly Func<Element, object> _get;
        private readonly Action<Element, object> _set;

        internal Parameter(Element element, string name, StorageType storageType, BuiltInParameter builtIn)
        {
            Element = element;
            Definition = new Definition(name);
            StorageType = storageType;
            BuiltInParameter = builtIn;
        }

        /// <summary>A parameter whose value the element computes; without a setter it is read-only.</summary>
        internal Parameter(Element element, string name, StorageType storageType, BuiltInParameter builtIn,
                           Func<Element, object> get, Action<Element, object> set)
            : this(element, name, storageType, builtIn)
        {
            _get = get;
            _set = set;
            IsReadOnly = set == null;
        }

        public Element Element { get; }
        public Definition Definition { get; }
        public StorageType StorageType { get; }
        public BuiltInParameter BuiltInParameter { get; }
        public bool IsReadOnly { get; set; }
        public bool HasValue => Value != null;

        private object Value => _get != null ? _get(Element) : _value;

        public string AsString() => StorageType == StorageType.String ? (string)Value : null;
        public int AsInteger() => StorageType == StorageType.Integer && Value != null ? (int)Value : 0;
        public double AsDouble() => StorageType == StorageType.Double && Value != null ? (double)Value : 0.0;
        public ElementId AsElementId() => StorageType == StorageType.ElementId ? (ElementId)Value ?? ElementId.InvalidElementId : null;

        public bool Set(string value) => Assign(StorageType.String, value);
        public bool Set(int value) => Assign(StorageType.Integer, value);
        public bool Set(double value) => Assign(StorageType.Double, value);
        public bool Set(ElementId value) => Assign(StorageType.ElementId, value);

        /// <summary>Sets the value without a transaction, as the host does while it builds an element.</summary>
        internal void Store(object value)
        {
            if (value is double && StorageType == StorageType.Integer)
                value = (int)Math.Round((double)value);
            else if (value is int && StorageType == StorageType.Double)
                value = (double)(int)value;
            if (_set != null)
                _set(Element, value);
            else
                _value = value;
        }

        internal Parameter CopyTo(Element element)
        {
            var copy = _get != null ? new Parameter(element, Definition.Name, StorageType, BuiltInParameter, _get, _set)
                                    : new Parameter(element, Definition.Name, StorageType, BuiltInParameter);
            copy._value = _value;
            copy.IsReadOnly = IsReadOnly;
            return copy;
        }

        private bool Assign(StorageType type, object value)
        {
            if (IsReadOnly)
                throw new Exceptions.InvalidOperationException("The parameter is read-only.");
            if (type != StorageType)
                throw new Exceptions.InvalidOperationException("The value does not match the parameter's storage type.");
            Element.Document?.CheckModifiable();
            Store(value);
            return true;
        }
    }

    public class Category
    {
        internal Category(BuiltInCategory builtIn, string name)
        {
            Id = new ElementId(builtIn);
            Name = name;
        }

        public ElementId Id { get; }
        public string Name { get; }
        /// <summary>
        /// The stub never adds subcategories, so this map is always empty, unlike Revit, where many
        /// categories list their subcategories here.
        /// </summary>
        public CategoryNameMap SubCategories { get; } = new CategoryNameMap();

        public static Category GetCategory(Document doc, BuiltInCategory categoryId) => doc.Settings.Categories.get_Item(categoryId);
    }

    public class CategoryNameMap : IEnumerable<Category>
    {
        private readonly List<Category> _items = new List<Category>();

        public IEnumerator<Category> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The document's categories; one per built-in category, named from the enum.</summary>
    public class Categories : IEnumerable<Category>
    {
        private readonly Dictionary<BuiltInCategory, Category> _items = new Dictionary<BuiltInCategory, Category>();

        internal Categories()
        {
            foreach (BuiltInCategory bic in Enum.GetValues(typeof(BuiltInCategory)))
                if (bic != BuiltInCategory.INVALID)
                    _items[bic] = new Category(bic, NameOf(bic));
        }

        /// <summary>The category's name as the host shows it, made from the enum name: OST_StructuralFraming gives
        /// "Structural Framing", OST_StructConnections "Structural Connections".</summary>
        private static string NameOf(BuiltInCategory category)
        {
            string name = category.ToString().Substring(4);
            if (name.StartsWith("Struct") && !name.StartsWith("Structural"))
                name = "Structural" + name.Substring(6);
            var text = new System.Text.StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                if (i > 0 && char.IsUpper(name[i]) && !char.IsUpper(name[i - 1]))
                    text.Append(' ');
                text.Append(name[i]);
            }
            return text.ToString();
        }

        public Category get_Item(BuiltInCategory categoryId)
        {
            Category category;
            return _items.TryGetValue(categoryId, out category) ? category : null;
        }

        public IEnumerator<Category> GetEnumerator() => _items.Values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Settings
    {
        internal Settings(Document doc) { Categories = new Categories(); }

        public Categories Categories { get; }
    }

    public class CategorySet : IEnumerable<Category>
    {
        private readonly List<Category> _items = new List<Category>();

        public bool Insert(Category category)
        {
            if (category == null || _items.Contains(category))
                return false;
            _items.Add(category);
            return true;
        }

        public IEnumerator<Category> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Units
    {
        /// <summary>
        /// The stub holds only length (millimetres) and angle (decimal degrees) format options,
        /// fixed in code. In Revit every valid unit type has format options, and they come from the
        /// project's settings.
        /// </summary>
        private readonly Dictionary<UnitType, FormatOptions> _options = new Dictionary<UnitType, FormatOptions>
        {
            { UnitType.UT_Length, new FormatOptions(DisplayUnitType.DUT_MILLIMETERS) },
            { UnitType.UT_Angle, new FormatOptions(DisplayUnitType.DUT_DECIMAL_DEGREES) }
        };

        /// <summary>
        /// Any unit type other than length or angle throws KeyNotFoundException in this stub. Revit
        /// returns format options for each valid unit type.
        /// </summary>
        public FormatOptions GetFormatOptions(UnitType unitType) => _options[unitType];
    }

    public class FormatOptions
    {
        public FormatOptions(DisplayUnitType displayUnits) { DisplayUnits = displayUnits; }

        public DisplayUnitType DisplayUnits { get; set; }
    }

    public class Options
    {
        public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Medium;
        public bool ComputeReferences { get; set; }
        public bool IncludeNonVisibleObjects { get; set; }
    }

    public class GeometryElement : IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> _objects;

        public GeometryElement(IEnumerable<GeometryObject> objects) { _objects = objects.ToList(); }

        public IEnumerator<GeometryObject> GetEnumerator() => _objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class ElementFilter
    {
        public abstract bool PassesFilter(Element element);
    }

    public class ElementCategoryFilter : ElementFilter
    {
        private readonly ElementId _categoryId;

        public ElementCategoryFilter(BuiltInCategory category) { _categoryId = new ElementId(category); }

        public override bool PassesFilter(Element element) => element?.Category != null && element.Category.Id == _categoryId;
    }

    public class ElementClassFilter : ElementFilter
    {
        private readonly Type _type;

        public ElementClassFilter(Type type) { _type = type; }

        public override bool PassesFilter(Element element) => element != null && _type.IsInstanceOfType(element);
    }

    public class LogicalOrFilter : ElementFilter
    {
        private readonly List<ElementFilter> _filters;

        public LogicalOrFilter(IList<ElementFilter> filters) { _filters = filters.ToList(); }

        public override bool PassesFilter(Element element) => _filters.Any(f => f.PassesFilter(element));
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private readonly Document _doc;
        private readonly List<ElementFilter> _filters = new List<ElementFilter>();

        public FilteredElementCollector(Document document)
        {
            _doc = document ?? throw new ArgumentNullException("document");
        }

        /// <summary>The elements the view shows: elements (no types, no views) that it does not leave out.</summary>
        public FilteredElementCollector(Document document, ElementId viewId)
            : this(document)
        {
            var view = document.GetElement(viewId) as View ?? throw new Exceptions.ArgumentException("The id is not a view: " + viewId);
            _filters.Add(new ViewFilter(view));
        }

        private class ViewFilter : ElementFilter
        {
            private readonly View _view;

            public ViewFilter(View view) { _view = view; }

            public override bool PassesFilter(Element element) =>
                !(element is ElementType) && !(element is View) && _view.Shows(element);
        }

        public FilteredElementCollector OfClass(Type type) => WherePasses(new ElementClassFilter(type));

        public FilteredElementCollector OfCategory(BuiltInCategory category) => WherePasses(new ElementCategoryFilter(category));

        public FilteredElementCollector WherePasses(ElementFilter filter)
        {
            _filters.Add(filter);
            return this;
        }

        public ICollection<ElementId> ToElementIds() => this.Select(e => e.Id).ToList();

        /// <summary>
        /// With no filter applied, the stub yields every element of the document. Revit instead
        /// throws InvalidOperationException when a collector is iterated before any filter is
        /// applied.
        /// </summary>
        public IEnumerator<Element> GetEnumerator() => _doc.Elements.Where(e => _filters.All(f => f.PassesFilter(e))).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DefinitionFile
    {
        internal DefinitionFile(string filename) { Filename = filename; }

        public string Filename { get; }
        public DefinitionGroups Groups { get; } = new DefinitionGroups();
    }

    public class DefinitionGroups
    {
        private readonly List<DefinitionGroup> _groups = new List<DefinitionGroup>();

        public DefinitionGroup get_Item(string name) => _groups.FirstOrDefault(g => g.Name == name);

        public DefinitionGroup Create(string name)
        {
            if (get_Item(name) != null)
                throw new ArgumentException("A group with this name already exists.");
            var group = new DefinitionGroup(name);
            _groups.Add(group);
            return group;
        }
    }

    public class DefinitionGroup
    {
        internal DefinitionGroup(string name) { Name = name; }

        public string Name { get; }
        public Definitions Definitions { get; } = new Definitions();
    }

    public class Definitions
    {
        private readonly List<Definition> _items = new List<Definition>();

        public Definition get_Item(string name) => _items.FirstOrDefault(d => d.Name == name);

        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            // The stub keeps only the name from the options and ignores the parameter type,
            // UserModifiable and Visible. Revit creates an external definition that carries the
            // type and these settings.
            var definition = new Definition(options.Name);
            _items.Add(definition);
            return definition;
        }
    }

    public class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ParameterType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }
        public ParameterType Type { get; }
        public bool UserModifiable { get; set; } = true;
        public bool Visible { get; set; } = true;
    }

    public abstract class Binding
    {
    }

    public class InstanceBinding : Binding
    {
        public InstanceBinding(CategorySet categories) { Categories = categories; }

        public CategorySet Categories { get; }
    }

    public class BindingMap
    {
        private readonly Dictionary<string, Binding> _bindings = new Dictionary<string, Binding>();

        public bool Insert(Definition key, Binding item, BuiltInParameterGroup parameterGroup)
        {
            // The parameter group argument is ignored here. Revit places the bound parameter under
            // that group.
            if (_bindings.ContainsKey(key.Name))
                return false;
            _bindings[key.Name] = item;
            return true;
        }
    }
}
