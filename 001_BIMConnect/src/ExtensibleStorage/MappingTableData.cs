/*
 * Stores a map from int keys to int values, plus a version and a seed number, in Revit extensible
 * storage on the document's ProjectInformation element. The constructor loads any stored entity
 * through Read. Callers then change Table, Version or Seed in memory and call Save, which writes
 * them back inside a committed transaction. Read and Save both find the schema by its GUID and
 * build it with CreateSchema when it is absent. The map is stored as two parallel int arrays,
 * which Read pairs back up by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using BIMConnect.Utils;

namespace BIMConnect.ExtensibleStorage
{
    public class MappingTableData2017 : IMappingTable<MappingTableData2017, int, int>
    {
        /// <summary>
        /// Read and Save get and set entity fields by these strings, so they must match the names
        /// CreateSchema registers.
        /// </summary>
        private static readonly string FieldVersion = "VERSION";
        private static readonly string FieldSeed = "GTC_SEED";
        private static readonly string FieldElementId = "ELEMENT_ID";
        private static readonly string FieldGTCId = "GTC_ID";

        private static readonly string SchemaName = "BIMConnect";
        public static readonly Guid SchemaGuid = new Guid("{727B3A91-FFE1-4BCE-8FB7-C5D1B3015CE9}");

        private Document _doc;

        /// <summary>
        /// A null document throws ArgumentNullException. Otherwise Version and Seed start at 0 with
        /// an empty Table, and Read then overwrites them from any stored entity.
        /// </summary>
        public MappingTableData2017(Document doc)
        {
            if (doc == null)
            {
                throw new ArgumentNullException("doc", "The input document is null");
            }
            _doc = doc;
            Version = 0;
            Seed = 0;
            Table = new Dictionary<int, int>();
            Read();
        }

        public IDictionary<int, int> Table { get; set; }

        public int Version { get; set; }

        public int Seed { get; set; }

        public Document Document
        {
            get { return _doc; }
        }

        public void Read()
        {
            if (_doc == null || _doc.ProjectInformation == null)
            {
                return;
            }

            // Table is replaced before reading. If the document has no valid entity, the map ends
            // up empty while Version and Seed keep their earlier values.
            Table = new Dictionary<int, int>();
            var schema = Schema.ListSchemas().Where(x => x.GUID == SchemaGuid).FirstOrDefault();
            if (schema == null)
            {
                schema = CreateSchema();
            }
            if (schema != null)
            {
                var entityData = _doc.ProjectInformation.GetEntity(schema);
                if (entityData != null && entityData.IsValid())
                {
                    Version = entityData.Get<int>(FieldVersion);
                    Seed = entityData.Get<int>(FieldSeed);
                    IList<int> values = entityData.Get<IList<int>>(FieldElementId);
                    IList<int> values2 = entityData.Get<IList<int>>(FieldGTCId);

                    // Keys and values are paired by index only when both arrays have the same
                    // length; otherwise the table stays empty. For keys [10, 11] and values [3, 4]
                    // the result is {10: 3, 11: 4}.
                    if (values.Count == values2.Count)
                    {
                        for (int i = 0; i < values.Count; i++)
                        {
                            // Normally should never find any duplicates
                            if (!Table.ContainsKey(values[i]))
                            {
                                Table.Add(values[i], values2[i]);
                            }
                        }
                    }
                }
            }
        }

        public void Save()
        {
            if (_doc == null || _doc.ProjectInformation == null)
            {
                return;
            }

            var schema = Schema.ListSchemas().Where(x => x.GUID == SchemaGuid).FirstOrDefault();
            if (schema == null)
            {
                schema = CreateSchema();
            }
            if (schema != null)
            {
                // Create an instance of an extensible storage data entity with this schema 
                Entity entityData = _doc.ProjectInformation.GetEntity(schema);

                // If the element has no entity for this schema yet, a new one is built so the
                // fields can be set.
                if (entityData == null || (entityData.IsValid() == false))
                {
                    entityData = new Entity(schema);
                }
                entityData.Set<int>(FieldVersion, Version);
                entityData.Set<int>(FieldSeed, Seed);

                // Keys and Values of one dictionary enumerate in matching order, so index i of
                // both lists forms one pair, which Read relies on.
                entityData.Set<IList<int>>(FieldElementId, Table.Keys.ToList());
                entityData.Set<IList<int>>(FieldGTCId, Table.Values.ToList());

                // SetEntity changes the document, so it runs inside a transaction that
                // StartAndCommit opens and commits. The transaction title comes from a resource
                // string.
                TransactionManager.StartAndCommit<bool>(_doc, BIMConnectResManager.GetString("R105"), () =>
                {
                    _doc.ProjectInformation.SetEntity(entityData);
                    return true;
                }, null);
            }
        }

        public void Clear()
        {

        }

        /// <summary>
        /// Returns null if building the schema throws, and Read and Save then skip all storage
        /// work.
        /// </summary>
        private Schema CreateSchema()
        {
            Schema schema = null;
            try
            {
                var schemaBuilder = new SchemaBuilder(SchemaGuid);
                schemaBuilder.SetSchemaName(SchemaName);
                schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);

                // Define fields
                schemaBuilder.AddSimpleField(FieldVersion, typeof(int));
                schemaBuilder.AddSimpleField(FieldSeed, typeof(int));
                schemaBuilder.AddArrayField(FieldElementId, typeof(int));
                schemaBuilder.AddArrayField(FieldGTCId, typeof(int));

                schema = schemaBuilder.Finish();
            }
            catch (Exception)
            {
            }
            return schema;
        }
    }

    public interface IMappingTable<T, TKey, TResult>
    {
        void Read();
        void Save();
        void Clear();

        int Version { get; set; }

        IDictionary<TKey, TResult> Table { get; set; }
    }
}
