// Stand-in for the host application's extensible storage (Autodesk.Revit.DB.ExtensibleStorage): schemas and
// entities kept as plain data on the elements.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public enum AccessLevel
    {
        Public = 1,
        Vendor = 2,
        Application = 3
    }

    public class Schema
    {
        private static readonly List<Schema> _schemas = new List<Schema>();

        internal Schema(SchemaBuilder builder)
        {
            GUID = builder.Guid;
            SchemaName = builder.Name;
            VendorId = builder.VendorId;
            Fields = builder.Fields.ToDictionary(f => f.Name, f => f.ValueType);
            _fields = builder.Fields.Select(f => new Field(this, f.Name, f.ValueType, f.UnitType)).ToList();
        }

        private readonly List<Field> _fields;

        public Guid GUID { get; }
        public string SchemaName { get; }
        public string VendorId { get; }
        internal IDictionary<string, Type> Fields { get; }

        public static IList<Schema> ListSchemas() => _schemas.ToList();

        public IList<Field> ListFields() => _fields.ToList();

        /// <summary>The field of the name; null when the schema has none.</summary>
        public Field GetField(string fieldName) => _fields.FirstOrDefault(f => f.FieldName == fieldName);

        public static Schema Lookup(Guid guid) => _schemas.FirstOrDefault(s => s.GUID == guid);

        internal static void Add(Schema schema) => _schemas.Add(schema);
    }

    /// <summary>A field of a schema: its name, value type (a container type for array and map fields) and unit type.</summary>
    public class Field
    {
        internal Field(Schema schema, string name, Type valueType, UnitType unitType)
        {
            Schema = schema;
            FieldName = name;
            ValueType = valueType;
            UnitType = unitType;
        }

        public Schema Schema { get; }
        public string FieldName { get; }
        public Type ValueType { get; }
        public UnitType UnitType { get; }
    }

    public class FieldBuilder
    {
        internal FieldBuilder(string name, Type valueType)
        {
            Name = name;
            ValueType = valueType;
        }

        internal string Name { get; }
        internal Type ValueType { get; }
        internal UnitType UnitType { get; private set; } = UnitType.UT_Undefined;

        /// <summary>Values of a field with a unit type are kept in internal units.</summary>
        public FieldBuilder SetUnitType(UnitType unitType)
        {
            UnitType = unitType;
            return this;
        }
    }

    public class SchemaBuilder
    {
        internal readonly List<FieldBuilder> Fields = new List<FieldBuilder>();

        public SchemaBuilder(Guid guid)
        {
            if (Schema.Lookup(guid) != null)
                throw new ArgumentException("A schema with this GUID already exists.");
            Guid = guid;
        }

        internal Guid Guid { get; }
        internal string Name { get; private set; }
        internal string VendorId { get; private set; }
        /// <summary>
        /// The read and write access levels are only stored. Entity's Get and Set never check them
        /// here, while the host refuses entity access from add-ins of other vendors or applications
        /// at the Vendor and Application levels.
        /// </summary>
        internal AccessLevel ReadAccess { get; private set; }
        internal AccessLevel WriteAccess { get; private set; }

        public SchemaBuilder SetSchemaName(string name) { Name = name; return this; }
        public SchemaBuilder SetVendorId(string vendorId) { VendorId = vendorId; return this; }
        public SchemaBuilder SetReadAccessLevel(AccessLevel level) { ReadAccess = level; return this; }
        public SchemaBuilder SetWriteAccessLevel(AccessLevel level) { WriteAccess = level; return this; }

        public FieldBuilder AddSimpleField(string name, Type type) => AddField(name, type);
        public FieldBuilder AddArrayField(string name, Type type) => AddField(name, typeof(IList<>).MakeGenericType(type));
        public FieldBuilder AddMapField(string name, Type keyType, Type valueType) => AddField(name, typeof(IDictionary<,>).MakeGenericType(keyType, valueType));

        public Schema Finish()
        {
            // Only a missing name stops Finish here, so double, XYZ and UV fields left without a
            // unit type pass. The host requires a unit type for such fields and will not finish
            // the schema without one.
            if (string.IsNullOrEmpty(Name))
                throw new InvalidOperationException("The schema has no name.");
            var schema = new Schema(this);
            Schema.Add(schema);
            return schema;
        }

        private FieldBuilder AddField(string name, Type type)
        {
            if (Fields.Any(f => f.Name == name))
                throw new ArgumentException("The field already exists: " + name);
            var field = new FieldBuilder(name, type);
            Fields.Add(field);
            return field;
        }
    }

    /// <summary>Field values of one schema; Get of an unset container field returns an empty container.</summary>
    public class Entity
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public Entity() { }

        public Entity(Schema schema) { Schema = schema ?? throw new ArgumentNullException("schema"); }

        internal Entity(Entity other)
        {
            Schema = other.Schema;
            foreach (var pair in other._values)
                _values[pair.Key] = pair.Value;
        }

        public Schema Schema { get; }

        public bool IsValid() => Schema != null;

        public T Get<T>(string fieldName)
        {
            var type = FieldType(fieldName, typeof(T));
            object value;
            if (_values.TryGetValue(fieldName, out value))
                return (T)value;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IDictionary<,>))
                return (T)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(type.GetGenericArguments()));
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IList<>))
                return (T)Activator.CreateInstance(typeof(List<>).MakeGenericType(type.GetGenericArguments()));
            return default(T);
        }

        public void Set<T>(string fieldName, T value)
        {
            FieldType(fieldName, typeof(T));
            var type = typeof(T);
            object stored = value;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IDictionary<,>))
                stored = Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(type.GetGenericArguments()), value);
            else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IList<>))
                stored = Activator.CreateInstance(typeof(List<>).MakeGenericType(type.GetGenericArguments()), value);
            _values[fieldName] = stored;
        }

        public T Get<T>(Field field) => Get<T>(field.FieldName);

        /// <summary>The value converted from internal units to the display unit (for fields with a unit type).</summary>
        public T Get<T>(Field field, DisplayUnitType unitTypeId) => (T)Convert(Get<T>(field.FieldName), v => UnitUtils.ConvertFromInternalUnits(v, unitTypeId));

        public void Set<T>(Field field, T value) => Set(field.FieldName, value);

        /// <summary>Keeps the value converted from the display unit to internal units (for fields with a unit type).</summary>
        public void Set<T>(Field field, T value, DisplayUnitType unitTypeId)
        {
            if (field.UnitType == UnitType.UT_Undefined)
                throw new ArgumentException("The field " + field.FieldName + " has no unit type.");
            Set(field.FieldName, (T)Convert(value, v => UnitUtils.ConvertToInternalUnits(v, unitTypeId)));
        }

        /// <summary>Converts a double, an XYZ or a list of them.</summary>
        private static object Convert(object value, Func<double, double> convert)
        {
            if (value is double number)
                return convert(number);
            if (value is XYZ point)
                return new XYZ(convert(point.X), convert(point.Y), convert(point.Z));
            if (value is IList<double> numbers)
                return numbers.Select(convert).ToList();
            if (value is IList<XYZ> points)
                return points.Select(p => (XYZ)Convert(p, convert)).ToList();
            return value;
        }

        private Type FieldType(string fieldName, Type requested)
        {
            if (!IsValid())
                throw new InvalidOperationException("The entity is not valid.");
            Type type;
            if (!Schema.Fields.TryGetValue(fieldName, out type))
                throw new ArgumentException("The schema has no field " + fieldName);
            if (type != requested)
                throw new ArgumentException("The field " + fieldName + " is not of type " + requested.Name);
            return type;
        }
    }

    public class DataStorage : Element
    {
        public static DataStorage Create(Document document) => document.AddElement(new DataStorage());
    }

    public class ExtensibleStorageFilter : ElementFilter
    {
        private readonly Guid _schemaGuid;

        public ExtensibleStorageFilter(Guid schemaGuid) { _schemaGuid = schemaGuid; }

        public override bool PassesFilter(Element element) => element != null && element.HasEntity(_schemaGuid);
    }
}
