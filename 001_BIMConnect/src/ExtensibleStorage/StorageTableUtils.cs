/*
 * Keeps one shared table, reached through static members, that maps Revit unique id strings to GTC
 * ids. Create must run first: it loads the table from the document, optionally prunes it and
 * raises the seed. The Insert, SetGTCId, GetReferences and GetValue members then read or extend
 * the table without a null check. Save, Seed and Version instead do nothing or return 0 when no
 * table exists. Keys are turned back into Revit References through GetReferenceFromUniqueId, and
 * nothing reaches the document until Save is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.Revit.DB;
using BIMConnect.Utils;

namespace BIMConnect.ExtensibleStorage
{
    public static class StorageTableUtils
    {
        private static MappingTableData2019 _mappingTable;

        public static void Create(Document doc, bool validateKeys = false)
        {
            if (doc == null)
            {
                throw new ArgumentNullException("doc", "The input document is null");
            }

            _mappingTable = new MappingTableData2019(doc);
            CleanUpTable(validateKeys);
            if (_mappingTable.Table.Count > 0)
            {
                // The seed is kept above a value derived from the largest stored GTC id. With a
                // largest id of 164, maxValue is 160 and temp is 160 * 6.25 / 100 = 10, so a seed
                // of 10 or less becomes 11, while a larger seed is left unchanged.
                var maxValue = _mappingTable.Table.Values.Max() - 4;
                var temp = (int)(maxValue * 6.25 / 100);
                if (_mappingTable.Seed <= temp)
                {
                    _mappingTable.Seed = temp + 1;
                }
            }
        }

        /// <summary>
        /// Adds the element's UniqueId with the object's current ID. An existing entry for that
        /// element is kept, never overwritten.
        /// </summary>
        public static void Insert(this Element element, IGREXObject grexObject)
        {
            if (element != null && grexObject != null && !_mappingTable.Table.ContainsKey(element.UniqueId))
            {
                // Insert
                _mappingTable.Table.Add(element.UniqueId, grexObject.ID);
            }
        }

        /// <summary>
        /// Only a positive id with a non-empty unique id is added, and an existing mapping is left
        /// unchanged.
        /// </summary>
        public static void Insert(this Reference reference, int gtcId)
        {
            var uniqueId = reference.GetUniqueId(_mappingTable.Document);
            if (!string.IsNullOrEmpty(uniqueId) && gtcId > 0 && !_mappingTable.Table.ContainsKey(uniqueId))
            {
                // Insert
                _mappingTable.Table.Add(uniqueId, gtcId);
            }
        }

        /// <summary>
        /// Always takes a fresh id from the model and records nothing in the table; only the seed
        /// is synced to the model's seed.
        /// </summary>
        public static void SetGTCId(IGREXObject grexObject, IGREXModel model)
        {
            if (grexObject == null || model == null) return;
            var newId = model.GenerateNextID();

            grexObject.ID = newId;
            _mappingTable.Seed = model.Seed;
        }

        /// <summary>
        /// With no reference, the object gets a fresh id that is not mapped. Otherwise the
        /// reference's unique id decides the id through the string overload.
        /// </summary>
        public static void SetGTCId(Reference reference, IGREXObject grexObject, IGREXModel model)
        {
            if (grexObject == null || model == null)
                return;
            if (reference == null)
            {
                SetGTCId(grexObject, model);
                return;
            }

            var uniqueId = reference.GetUniqueId(_mappingTable.Document);
            SetGTCId(uniqueId, grexObject, model);
        }

        /// <summary>
        /// Reuses the mapped id when it is non-zero. A missing or zero entry gets
        /// model.GenerateNextID, and the seed is synced to model.Seed. An empty unique id leaves
        /// grexObject.ID untouched.
        /// </summary>
        public static void SetGTCId(string uniqueId, IGREXObject grexObject, IGREXModel model)
        {
            if (string.IsNullOrEmpty(uniqueId) || grexObject == null || model == null)
                return;

            var gtcId = 0;
            if (_mappingTable.Table.ContainsKey(uniqueId))
            {
                gtcId = _mappingTable.Table[uniqueId];
                if (gtcId == 0)
                {
                    gtcId = model.GenerateNextID();
                    _mappingTable.Table[uniqueId] = gtcId;
                    Seed = model.Seed;
                }
            }
            else
            {
                gtcId = model.GenerateNextID();
                _mappingTable.Table.Add(uniqueId, gtcId);
                Seed = model.Seed;
            }

            grexObject.ID = gtcId;
        }

        public static void Save()
        {
            if (_mappingTable != null)
            {
                _mappingTable.Save();
            }
        }

        public static int Seed
        {
            get
            {
                int result = 0;
                if (_mappingTable != null)
                {
                    result = _mappingTable.Seed;
                }
                return result;
            }
            set
            {
                if (_mappingTable != null)
                {
                    _mappingTable.Seed = value;
                }
            }
        }

        public static int Version
        {
            get
            {
                int result = 0;
                if (_mappingTable != null)
                {
                    result = _mappingTable.Version;
                }
                return result;
            }
        }

        /// <summary>
        /// Reverse lookup that collects every key mapped to value and returns References for the
        /// keys that still resolve, skipping the rest.
        /// </summary>
        public static List<Reference> GetReferences(int value)
        {
            var result = new List<Reference>();
            foreach (var key in
                _mappingTable.Table.Where(pair => pair.Value == value).Select(x => x.Key))
            {
                var reference = GetReferenceFromUniqueId(key);
                if (reference != null)
                {
                    result.Add(reference);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns 0 both for an empty id and for an id with no entry, so a result of 0 cannot be
        /// told apart from a stored zero.
        /// </summary>
        public static int GetValue(string uniqueId)
        {
            if (string.IsNullOrEmpty(uniqueId))
                return 0;
            if (_mappingTable.Table.ContainsKey(uniqueId))
            {
                return _mappingTable.Table[uniqueId];
            }
            return 0;
        }

        public static int GetValue(Reference reference)
        {
            var uniqueId = reference.GetUniqueId(_mappingTable.Document);
            return GetValue(uniqueId);
        }

        private static List<string> GetUnusedKeys()
        {
            var result = new List<string>();
            foreach (var key in _mappingTable.Table.Keys)
            {
                var reference = GetReferenceFromUniqueId(key);
                if (reference == null)
                {
                    result.Add(key);
                }
            }
            return result;
        }

        /// <summary>
        /// Runs two passes and saves the table only if either pass removed something.
        /// </summary>
        private static void CleanUpTable(bool validateKeys)
        {
            var hasChanged = false;

            // 1 - unique pair GTC ID / Revit UniqueId
            var newTable = _mappingTable.Table.GroupBy(pair => pair.Value) // Regroup by GTC Id 
                .Select(group => group.First()) // Take first of group
                .ToDictionary(pair => pair.Key, pair => pair.Value); // TO mapping table

            // The grouping keeps the first key seen for each GTC id, in enumeration order: {a: 5,
            // b: 5, c: 7} gives {a: 5, c: 7}, so the two counts differ.
            if (newTable.Count != _mappingTable.Table.Count)
            {
                // Means some GTC_Id were not unique !!!
                _mappingTable.Table = newTable;
                hasChanged = true;
            }

            // 2 - unused keys        
            if (validateKeys)
            {
                // Only when validateKeys is set are entries removed whose key no longer resolves
                // in the document.
                var unusedKeys = GetUnusedKeys();
                for (int i = 0; i < unusedKeys.Count; i++)
                {
                    _mappingTable.Table.Remove(unusedKeys[i]);
                }

                if (unusedKeys.Count > 0)
                {
                    hasChanged = true;
                }
            }

            if (hasChanged)
            {
                Save();
            }
        }

        private static Reference GetReferenceFromUniqueId(string uniqueId)
        {
            if (string.IsNullOrEmpty(uniqueId))
            {
                return null;
            }

            Reference reference = null;
            try
            {
                // A unique id containing '=' is resolved as a subelement with GetSubelement; any
                // other id goes through GetElement. Any exception yields null, which GetUnusedKeys
                // counts as unused.
                if (uniqueId.Contains("="))
                {
                    // Sub element
                    var subElement = _mappingTable.Document.GetSubelement(uniqueId);
                    if (subElement != null)
                    {
                        reference = subElement.GetReference();
                    }
                }
                else
                {
                    var element = _mappingTable.Document.GetElement(uniqueId);
                    if (element != null)
                    {
                        reference = new Reference(element);
                    }
                }
            }
            catch (Exception)
            {
            }
            return reference;
        }
    }
}
