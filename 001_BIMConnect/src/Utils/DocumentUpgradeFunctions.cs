/*
 * Moves a document's family-mapping data through two storage formats. The 2017 step reads the
 * values of an old shared parameter into a MappingTableData2017 table keyed by integer element id,
 * saves it and unbinds two shared parameters. The 2019 step reads that table, rekeys it by element
 * UniqueId into MappingTableData2019, saves it and erases the 2017 schema with all its entities.
 * Model changes go through TransactionManager.StartAndCommit.
 */
using Autodesk.FamilyMapping.Utils;
using Autodesk.Revit.DB;
using BIMConnect;
using BIMConnect.ExtensibleStorage;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BIMConnect.Utils
{
    public static class DocumentUpgradeFunctions
    {
        #region Public Functions

        /// <summary>
        /// A null document is ignored. The order matters: the 2019 step consumes the table the 2017
        /// step has just saved, so swapping the calls would leave those values unmigrated on this
        /// pass.
        /// </summary>
        public static void Upgrade(Autodesk.Revit.DB.Document doc)
        {
            bool result = false;

            if (doc != null)
            {
                result |= UpgradeDocTo2017(doc);

                UpgradeDocTo2019(doc);                
            }
        }
        #endregion

        #region Private Functions
        private static bool UpgradeDocTo2017(Document doc)
        {         
            bool docModified = false;
            // Upgrade from 2017 to 2018
            //==========================
            // Delete the BCMappedID shared parameter from the projectInfo, families and profiles
            Guid bimguidGUID = new Guid("{2EFA6164-B299-44FC-A5F6-78B220BC99D5}");   //BCMAPPED_RVTID
            SharedParameterElement parRVT_ID = SharedParameterElement.Lookup(doc, bimguidGUID);
    
            // When the parameter is not in the document, nothing is read or removed and false is
            // returned.
            if (parRVT_ID != null)
            {              
                //get all families and profiles
                ElementParameterFilter parFilter = new ElementParameterFilter(
                    ParameterFilterRuleFactory.CreateGreaterOrEqualRule(parRVT_ID.Id, 0));
                // The rule keeps only elements that carry the parameter with a value of at least
                // 0. For example, an element holding 12 passes, while one holding -1 or lacking
                // the parameter does not.
                FilteredElementCollector collector = new FilteredElementCollector(doc);
                collector.WherePasses(parFilter);                

                var metaData = new MappingTableData2017(doc);
                foreach (Element elem in collector)
                {
                    //create the mapping entry (the table is empty)
                    Parameter param = elem.ParameterByName(parRVT_ID.Name);
                    // The project information element supplies the Seed rather than a table entry.
                    // Every other element adds its integer id mapped to the parameter value, and a
                    // repeated id keeps its first value.
                    if (elem is ProjectInfo)
                    {
                        metaData.Seed = ParameterUtils.GetParameterValue<int>(param);
                    }
                    else
                    {
                        int cleanID = elem.Id.IntegerValue;
                        if(!metaData.Table.ContainsKey(cleanID))
                            metaData.Table.Add(cleanID, ParameterUtils.GetParameterValue<int>(param));
                    }
                }              

                // Saved before the bindings are removed, so the values are stored before the
                // parameter they came from is unbound.
                metaData.Save();

                // Delete the shared parameter
                Guid progGUID = new Guid("{056B8C54-AE0C-4769-8C3D-FE0722DCC0DA}");  //BIMPROGRESS_GUID

                var sharedParams = new List<SharedParameterElement> { parRVT_ID, SharedParameterElement.Lookup(doc, progGUID) };

                foreach (var sharedParam in sharedParams)
                {
                    if (sharedParam != null)
                    {                  
                        InternalDefinition defInternal = sharedParam.GetDefinition() as InternalDefinition;
      
                        // Only a bound definition is removed, each in its own transaction, and
                        // docModified records that a removal was started.
                        if (defInternal != null && doc.ParameterBindings.Contains(defInternal))
                        {
                            docModified = true;
                            TransactionManager.StartAndCommit(doc, BIMConnectResManager.GetString("R104"), () =>
                            {
                                return doc.ParameterBindings.Remove(defInternal);
                            });
                        }
                    }
                }
            }
            return docModified;
        }

        private static bool UpgradeDocTo2019(Document doc)
        {
            bool saveDocument = false;

            var metaData2017 = new MappingTableData2017(doc);
            // Runs only when the 2017 table has entries; otherwise nothing is written and false is
            // returned.
            if (metaData2017.Table.Count > 0)
            {
                // Upgrade from 2017 to 2019 extensible storage storage
                var metaData = new MappingTableData2019(doc);

                metaData.Seed = metaData2017.Seed;
                metaData.Version = metaData2017.Version;

                foreach (var pair in metaData2017.Table)
                {
                    // Ids whose element no longer exists are dropped, and a UniqueId that is
                    // already present keeps its first value.
                    var elem = doc.GetElement(new ElementId(pair.Key));
                    if (elem != null && !metaData.Table.ContainsKey(elem.UniqueId))
                        metaData.Table.Add(elem.UniqueId, pair.Value);
                }

                // Saved before the old schema is erased, so the migrated entries exist before the
                // source data is deleted.
                metaData.Save();

                TransactionManager.StartAndCommit(doc, "Delete Schema", () =>
                {
                    var schema = Autodesk.Revit.DB.ExtensibleStorage.Schema.ListSchemas().Where(x =>
                        x.GUID == MappingTableData2017.SchemaGuid).FirstOrDefault();
                    if (schema != null)
                    {
                        Autodesk.Revit.DB.ExtensibleStorage.Schema.EraseSchemaAndAllEntities(schema, true);
                    }
                    saveDocument = true;
                    return true;
                });

            }

            return saveDocument;
        }

        #endregion
    }
}
