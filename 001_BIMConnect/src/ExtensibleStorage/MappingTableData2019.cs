/*
 * Keeps a string-to-int map and two int counters, Version and Seed, in a Revit document through
 * extensible storage on one DataStorage element. The constructor resets everything to zero or
 * empty, then Read loads any stored values. If no storage element exists yet, Read creates one
 * holding an empty entity and keeps the defaults. Save copies the in-memory values into the entity
 * and writes it in a transaction, but skips the write when IsUpToDate finds the stored values
 * already equal. The schema is found among loaded schemas by its fixed GUID, or built on first
 * use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BIMConnect.Utils;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace BIMConnect.ExtensibleStorage
{
    public class MappingTableData2019 : IMappingTable<MappingTableData2019, string, int>
    {
        /// <summary>
        /// GetSchema and LookupDataStorage both match on this GUID, so data saved under one GUID is
        /// not found under another.
        /// </summary>
        private static readonly Guid SchemaGuid = new Guid("{26C47D3F-B20D-4F7B-BAAE-16A69EEDC6D6}");
        private static readonly string Vendor = "ADSK";
        private static readonly string SchemaName = "AdvanceSteelExtension";

        /// <summary>
        /// These names must match the fields built in GetSchema and used by every Get and Set
        /// below.
        /// </summary>
        private static readonly string FieldVersion = "Version";
        private static readonly string FieldSeed = "Seed";
        private static readonly string FieldRevitUniqueIdToGTCIdMap = "RevitUniqueIdToGTCIdMap";

        private Document _doc;

        /// <summary>
        /// Throws for a null document. Read runs immediately, so the instance reflects stored data
        /// and may open a transaction when no storage element exists yet.
        /// </summary>
        public MappingTableData2019(Document doc)
        {
            if (doc == null)
            {
                throw new ArgumentNullException("doc", @"The input document is null");
            }

            _doc = doc;

            Version = 0;
            Seed = 0;
            Table = new Dictionary<string, int>();

            Read();
        }

        public IDictionary<string, int> Table
        {
            get; set;
        }

        public int Version
        {
            get; set;
        }

        /// <summary>
        /// Resets only the in-memory values; the document keeps its stored data until the next
        /// Save.
        /// </summary>
        public void Clear()
        {
            Version = 0;
            Seed = 0;
            Table.Clear();
        }

        /// <summary>
        /// Leaves the current in-memory values unchanged when a storage element has to be created
        /// or holds no valid entity. Otherwise it replaces all three values with the stored ones.
        /// </summary>
        public void Read()
        {
            Schema schema = GetSchema();
            DataStorage dataStorage = LookupDataStorage(_doc, schema);
            if (dataStorage == null)
            {
                dataStorage = CreateDataStorage(_doc, schema);
                return;
            }

            Entity entity = dataStorage.GetEntity(schema);
            if (entity == null || !entity.IsValid())
            {
                // No entity is stored - first run for this document
                return;
            }

            Version = entity.Get<int>(FieldVersion);
            Seed = entity.Get<int>(FieldSeed);
            // Table is replaced by the map read from the entity rather than merged into the
            // existing dictionary.
            Table = entity.Get<IDictionary<string, int>>(FieldRevitUniqueIdToGTCIdMap);
        }

        /// <summary>
        /// The existing entity is reused when valid, or a new one is made from the schema. Both are
        /// compared against memory before any transaction is opened.
        /// </summary>
        public void Save()
        {
            Schema schema = GetSchema();
            DataStorage dataStorage = LookupDataStorage(_doc, schema);
            Entity entity = dataStorage.GetEntity(schema);
            if (entity == null || !entity.IsValid())
            {
                entity = new Entity(schema);
            }

            if (IsUpToDate(entity))
            {
                return;
            }

            // The fields are set on the in-memory entity first; only SetEntity inside the
            // transaction writes it to the storage element.
            entity.Set<int>(FieldVersion, Version);
            entity.Set<int>(FieldSeed, Seed);
            entity.Set<IDictionary<string, int>>(FieldRevitUniqueIdToGTCIdMap, Table);

            TransactionManager.StartAndCommit(_doc, BIMConnectResManager.GetString("R105"), () =>
            {
                dataStorage.SetEntity(entity);
                return true;
            });
        }

        public int Seed
        {
            get; set;
        }

        public Document Document
        {
            get
            {
                return _doc;
            }
        }

        /// <summary>
        /// Looks up the loaded schema by GUID. If none is found, it builds one with public read and
        /// write access, two int fields and a string-to-int map field. It returns null if building
        /// throws.
        /// </summary>
        private Schema GetSchema()
        {
            Schema schema = Schema.ListSchemas().Where(x => x.GUID == SchemaGuid).FirstOrDefault();
            if (schema == null)
            {
                try
                {
                    SchemaBuilder schemaBuilder = new SchemaBuilder(SchemaGuid);
                    schemaBuilder.SetVendorId(Vendor);
                    schemaBuilder.SetSchemaName(SchemaName);
                    schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                    schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);

                    // Create fields
                    schemaBuilder.AddSimpleField(FieldVersion, typeof(int));
                    schemaBuilder.AddSimpleField(FieldSeed, typeof(int));
                    schemaBuilder.AddMapField(FieldRevitUniqueIdToGTCIdMap, typeof(string), typeof(int));
                    schema = schemaBuilder.Finish();
                }
                catch (Exception)
                {
                    // We could not create the schema, so function will return null
                }
            }
            return schema;
        }

        /// <summary>
        /// Returns null for a null document or schema. Otherwise it returns the first DataStorage
        /// element carrying an entity of this schema, or null if none has one; any further matches
        /// are ignored.
        /// </summary>
        private DataStorage LookupDataStorage(Document document, Schema schema)
        {
            if (document == null || schema == null)
            {
                return null;
            }

            // Look for an existing DataStorage element
            FilteredElementCollector collector = new FilteredElementCollector(document);
            collector.OfClass(typeof(DataStorage));
            var dataStorages = collector.WherePasses(new ExtensibleStorageFilter(schema.GUID))
                .OfType<DataStorage>();

            return dataStorages.FirstOrDefault();
        }

        /// <summary>
        /// Attaching an empty entity inside the transaction is what lets later
        /// ExtensibleStorageFilter lookups find this element. The element is named after the
        /// schema.
        /// </summary>
        private DataStorage CreateDataStorage(Document document, Schema schema)
        {
            DataStorage dataStorage = null;
            TransactionManager.StartAndCommit(document, BIMConnectResManager.GetString("R209"), () =>
            {
                dataStorage = DataStorage.Create(document);
                dataStorage.Name = schema.SchemaName;
                Entity entity = new Entity(schema);
                dataStorage.SetEntity(entity);
                return true;
            });
            return dataStorage;
        }

        /// <summary>
        /// Compares stored and in-memory values field by field. Example: stored map {a:1, b:2} and
        /// Table {a:1, b:3} have equal counts, but key b differs, so the result is false.
        /// </summary>
        private bool IsUpToDate(Entity entity)
        {
            int version = entity.Get<int>(FieldVersion);
            int seed = entity.Get<int>(FieldSeed);
            IDictionary<string, int> map = entity.Get<IDictionary<string, int>>(FieldRevitUniqueIdToGTCIdMap);

            if (version != Version)
            {
                return false;
            }

            if (seed != Seed)
            {
                return false;
            }

            // Check both Count because they could have different one
            if (map.Count != Table.Count)
            {
                return false;
            }

            foreach (var item in map)
            {
                int value = -1;
                if (Table.TryGetValue(item.Key, out value))
                {
                    if (value == item.Value)
                    {
                        continue;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            return true;
        }
    }
}
