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
            Fields = new Dictionary<string, Type>(builder.Fields);
        }

        public Guid GUID { get; }
        public string SchemaName { get; }
        public string VendorId { get; }
        internal IDictionary<string, Type> Fields { get; }

        public static IList<Schema> ListSchemas() => _schemas.ToList();

        public static Schema Lookup(Guid guid) => _schemas.FirstOrDefault(s => s.GUID == guid);

        internal static void Add(Schema schema) => _schemas.Add(schema);
    }

    public class SchemaBuilder
    {
        internal readonly Dictionary<string, Type> Fields = new Dictionary<string, Type>();

        public SchemaBuilder(Guid guid)
        {
            if (Schema.Lookup(guid) != null)
                throw new ArgumentException("A schema with this GUID already exists.");
            Guid = guid;
        }

        internal Guid Guid { get; }
        internal string Name { get; private set; }
        internal string VendorId { get; private set; }
        internal AccessLevel ReadAccess { get; private set; }
        internal AccessLevel WriteAccess { get; private set; }

        public SchemaBuilder SetSchemaName(string name) { Name = name; return this; }
        public SchemaBuilder SetVendorId(string vendorId) { VendorId = vendorId; return this; }
        public SchemaBuilder SetReadAccessLevel(AccessLevel level) { ReadAccess = level; return this; }
        public SchemaBuilder SetWriteAccessLevel(AccessLevel level) { WriteAccess = level; return this; }

        public void AddSimpleField(string name, Type type) => AddField(name, type);
        public void AddArrayField(string name, Type type) => AddField(name, typeof(IList<>).MakeGenericType(type));
        public void AddMapField(string name, Type keyType, Type valueType) => AddField(name, typeof(IDictionary<,>).MakeGenericType(keyType, valueType));

        public Schema Finish()
        {
            if (string.IsNullOrEmpty(Name))
                throw new InvalidOperationException("The schema has no name.");
            var schema = new Schema(this);
            Schema.Add(schema);
            return schema;
        }

        private void AddField(string name, Type type)
        {
            if (Fields.ContainsKey(name))
                throw new ArgumentException("The field already exists: " + name);
            Fields[name] = type;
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
