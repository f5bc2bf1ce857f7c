/*
 * Stores plate geometry in Revit extensible storage and reads it back. ExensibleStoragePlateData
 * carries the outline points and bulges, the normal, thickness, offset and a list of features.
 * CreatePlateSchema builds a schema whose field set depends on the feature count. SavePlateData
 * fills an Entity of that schema, and ReadPlateData rebuilds the data from an entity. Fields are
 * matched by name: the constants plus a feature index suffix. Length values pass through meters in
 * both directions. Most failures are swallowed and come back as null, false or a skipped field.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BIMConnect.Utils
{
    /// <summary>
    /// The feature lists are parallel and indexed 0..NoOfFeatures-1. Entry i of FeaturesPoints,
    /// FeaturesBulges, featCSOrig, featCSxAxis and featCSyAxis describes the same feature.
    /// </summary>
    public class ExensibleStoragePlateData
    {
        public const string ParamPoints = "vertices";
        public const string ParamBulges = "bulges";
        public const string ParamNormal = "platenormal";
        public const string ParamThickness = "thickness";
        public const string ParamOffset = "offset";
        /// <summary>
        /// Per-feature field names append the index to these prefixes. For example, feature 2's
        /// vertices are stored under "featVertices2".
        /// </summary>
        public const string ParamNoFeat = "numberOfFeats";
        public const string ParamFeatPoints = "featVertices";
        public const string ParamFeatBulges = "featBulges";
        public const string ParamFeatCSOrig = "featCSOrig";
        public const string ParamFeatCSX = "featCSxAxis";
        public const string ParamFeatCSY = "featCSyAxis";

        public IList<XYZ> Points
        { get; set; }

        public IList<double> Bulges
        { get; set; }

        public XYZ Normal
        { get; set; }

        public double Thickness
        { get; set; }

        public double Offset
        { get; set; }

        public int NoOfFeatures
        { get; set; }

        public IList<List<XYZ>> FeaturesPoints
        { get; set; }

        public IList<List<double>> FeaturesBulges
        { get; set; }

        public List<XYZ> featCSOrig
        { get; set; }

        public IList<XYZ> featCSxAxis
        { get; set; }

        public IList<XYZ> featCSyAxis
        { get; set; }

        /// <summary>
        /// Starts with empty lists, a zero normal and zero counts, so a failed read still yields a
        /// usable, empty object.
        /// </summary>
        public ExensibleStoragePlateData()
        {
            Points = new List<XYZ>();
            Bulges = new List<double>();
            Normal = new XYZ();
            Thickness = 0;
            Offset = 0;
            NoOfFeatures = 0;

            FeaturesPoints = new List<List<XYZ>>();
            FeaturesBulges = new List<List<double>>();
            featCSOrig = new List<XYZ>();
            featCSxAxis = new List<XYZ>();
            featCSyAxis = new List<XYZ>();
        }
    }

    public class ExtensibleStoragePlateUtils
    {
        public ExtensibleStoragePlateUtils()
        {
        }

        /// <summary>
        /// Only the first schema GUID on the element is looked up. An element with no entities
        /// gives Guid.Empty from FirstOrDefault, and the method returns null.
        /// </summary>
        public Schema GetSchema(Element elem)
        {
            Schema schema = null;
            Guid schemaGuid = elem.GetEntitySchemaGuids().FirstOrDefault();
            if (schemaGuid != Guid.Empty)
            {
                schema = Schema.Lookup(schemaGuid);
            }

            return schema;
        }

        /// <summary>
        /// Defines 6 fixed fields plus 5 per feature. For example, NoOfFeatures = 2 gives 16
        /// fields. Returns null if Finish throws. A field that fails to add is dropped silently by
        /// the helper.
        /// </summary>
        public Schema CreatePlateSchema(string strSchemaName, ExensibleStoragePlateData plateData)
        {
            Schema schema = null;
            try
            {
                // Each call uses a fresh GUID, so every call registers a separate schema even with
                // the same name.
                SchemaBuilder schemaBuilder = new SchemaBuilder(Guid.NewGuid());
                schemaBuilder.SetSchemaName(strSchemaName);
                schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);

                AddArrayToSchema(ExensibleStoragePlateData.ParamPoints, typeof(XYZ), ref schemaBuilder);
                AddArrayToSchema(ExensibleStoragePlateData.ParamBulges, typeof(double), ref schemaBuilder);
                AddSimpleFieldToSchema(ExensibleStoragePlateData.ParamNormal, typeof(XYZ), ref schemaBuilder);
                AddSimpleFieldToSchema(ExensibleStoragePlateData.ParamThickness, typeof(double), ref schemaBuilder);
                AddSimpleFieldToSchema(ExensibleStoragePlateData.ParamOffset, typeof(double), ref schemaBuilder);
                AddSimpleFieldToSchema(ExensibleStoragePlateData.ParamNoFeat, typeof(Int32), ref schemaBuilder);

                // The feature count here must cover the data later saved. SavePlateData writes
                // features by name and silently skips any field the schema lacks.
                for (int i = 0; i < plateData.NoOfFeatures; i++)
                {
                    string s = ExensibleStoragePlateData.ParamFeatPoints + i.ToString();
                    AddArrayToSchema(s, typeof(XYZ), ref schemaBuilder);

                    s = ExensibleStoragePlateData.ParamFeatBulges + i.ToString();
                    AddArrayToSchema(s, typeof(double), ref schemaBuilder);

                    s = ExensibleStoragePlateData.ParamFeatCSOrig + i.ToString();
                    AddSimpleFieldToSchema(s, typeof(XYZ), ref schemaBuilder);

                    s = ExensibleStoragePlateData.ParamFeatCSX + i.ToString();
                    AddSimpleFieldToSchema(s, typeof(XYZ), ref schemaBuilder);

                    s = ExensibleStoragePlateData.ParamFeatCSY + i.ToString();
                    AddSimpleFieldToSchema(s, typeof(XYZ), ref schemaBuilder);
                }

                schema = schemaBuilder.Finish();
            }
            catch (Exception)
            {
            }

            return schema;
        }

        /// <summary>
        /// Returns null when the schema is null or creating or filling the entity fails.
        /// </summary>
        public Entity SavePlateData(Schema schema, ExensibleStoragePlateData plateData)
        {
            Entity entityData = null;
            if (schema == null)
            {
                return entityData;
            }

            try
            {
                // Each Save helper catches its own errors and skips absent fields. Only failures
                // outside them, such as the list indexing below, reach this catch.
                entityData = new Entity(schema);

                SaveXYZArray(ExensibleStoragePlateData.ParamPoints, schema, plateData.Points, ref entityData);
                SaveDoubleArray(ExensibleStoragePlateData.ParamBulges, schema, plateData.Bulges, ref entityData);
                SaveXYZ(ExensibleStoragePlateData.ParamNormal, schema, plateData.Normal, ref entityData);
                SaveDouble(ExensibleStoragePlateData.ParamThickness, schema, plateData.Thickness, ref entityData);
                SaveDouble(ExensibleStoragePlateData.ParamOffset, schema, plateData.Offset, ref entityData);
                SaveInt(ExensibleStoragePlateData.ParamNoFeat, schema, plateData.NoOfFeatures, ref entityData);

                for (int i = 0; i < plateData.NoOfFeatures; i++)
                {
                    string s = ExensibleStoragePlateData.ParamFeatPoints + i.ToString();
                    // Throws if a feature list is shorter than NoOfFeatures; the catch below then
                    // returns null.
                    SaveXYZArray(s, schema, plateData.FeaturesPoints[i], ref entityData);

                    s = ExensibleStoragePlateData.ParamFeatBulges + i.ToString();
                    SaveDoubleArray(s, schema, plateData.FeaturesBulges[i], ref entityData);

                    s = ExensibleStoragePlateData.ParamFeatCSOrig + i.ToString();
                    SaveXYZ(s, schema, plateData.featCSOrig[i], ref entityData);

                    s = ExensibleStoragePlateData.ParamFeatCSX + i.ToString();
                    SaveXYZ(s, schema, plateData.featCSxAxis[i], ref entityData);

                    s = ExensibleStoragePlateData.ParamFeatCSY + i.ToString();
                    SaveXYZ(s, schema, plateData.featCSyAxis[i], ref entityData);
                }
            }
            catch (Exception)
            {
                entityData = null;
            }

            return entityData;
        }

        /// <summary>
        /// Returns false only when the entity is null or reading throws. plateData is always a new,
        /// non-null object, possibly partly filled.
        /// </summary>
        public bool ReadPlateData(Schema schema, Entity entityData, out ExensibleStoragePlateData plateData)
        {
            bool bSuccess = false;
            plateData = new ExensibleStoragePlateData();

            if (entityData == null)
            {
                return bSuccess;
            }

            try
            {
                // Collects every field by name during the first pass, so per-feature fields can be
                // found once NoOfFeatures is known.
                var dict = new Dictionary<string, Field>();

                foreach (Field field in schema.ListFields())
                {
                    dict.Add(field.FieldName, field);
                    if (field.FieldName == ExensibleStoragePlateData.ParamPoints)
                    {
                        // Lengths are read in meters, mirroring the meter units used when saving.
                        plateData.Points = entityData.Get<IList<XYZ>>(field, DisplayUnitType.DUT_METERS);
                    }
                    else if (field.FieldName == ExensibleStoragePlateData.ParamBulges)
                    {
                        plateData.Bulges = entityData.Get<IList<double>>(field, DisplayUnitType.DUT_METERS);
                    }
                    else if (field.FieldName == ExensibleStoragePlateData.ParamThickness)
                    {
                        plateData.Thickness = entityData.Get<double>(field, DisplayUnitType.DUT_METERS);
                    }
                    else if (field.FieldName == ExensibleStoragePlateData.ParamOffset)
                    {
                        plateData.Offset = entityData.Get<double>(field, DisplayUnitType.DUT_METERS);
                    }
                    else if (field.FieldName == ExensibleStoragePlateData.ParamNormal)
                    {
                        plateData.Normal = entityData.Get<XYZ>(field, DisplayUnitType.DUT_METERS);
                    }
                    else if (field.FieldName == ExensibleStoragePlateData.ParamNoFeat)
                    {
                        // The feature count is stored as a plain integer with no unit.
                        plateData.NoOfFeatures = entityData.Get<Int32>(field);
                    }
                }

                // This runs after the field loop because the feature count may only be known once
                // all fields are scanned.
                for (int i = 0; i < plateData.NoOfFeatures; i++)
                {
                    string s = ExensibleStoragePlateData.ParamFeatPoints + i.ToString();
                    Field f;
                    dict.TryGetValue(s, out f);
                    // A feature without a points field is skipped entirely, including its bulges
                    // and coordinate system. The parallel lists can then be shorter than
                    // NoOfFeatures.
                    if (f != null)
                    {
                        plateData.FeaturesPoints.Add(entityData.Get<IList<XYZ>>(f, DisplayUnitType.DUT_METERS).ToList());

                        s = ExensibleStoragePlateData.ParamFeatBulges + i.ToString();
                        Field fbulge;
                        dict.TryGetValue(s, out fbulge);
                        if (fbulge != null)
                        {
                            plateData.FeaturesBulges.Add(entityData.Get<IList<double>>(fbulge, DisplayUnitType.DUT_METERS).ToList());
                        }

                        s = ExensibleStoragePlateData.ParamFeatCSOrig + i.ToString();
                        Field fcsorg;
                        dict.TryGetValue(s, out fcsorg);
                        if (fcsorg != null)
                        {
                            plateData.featCSOrig.Add(entityData.Get<XYZ>(fcsorg, DisplayUnitType.DUT_METERS));
                        }

                        s = ExensibleStoragePlateData.ParamFeatCSX + i.ToString();
                        Field fcsx;
                        dict.TryGetValue(s, out fcsx);
                        if (fcsx != null)
                        {
                            plateData.featCSxAxis.Add(entityData.Get<XYZ>(fcsx, DisplayUnitType.DUT_METERS));
                        }

                        s = ExensibleStoragePlateData.ParamFeatCSY + i.ToString();
                        Field fcsy;
                        dict.TryGetValue(s, out fcsy);
                        if (fcsy != null)
                        {
                            plateData.featCSyAxis.Add(entityData.Get<XYZ>(fcsy, DisplayUnitType.DUT_METERS));
                        }
                    }
                }
                // Reported as success even when some per-feature fields were missing.
                bSuccess = true;
            }
            catch (Exception)
            {
            }

            return bSuccess;
        }

        /// <summary>
        /// Double and XYZ fields are tagged as lengths so Entity.Set and Get can convert units. Int
        /// fields get no unit. Any error leaves the field out of the schema.
        /// </summary>
        private void AddArrayToSchema(string strName, Type fieldType, ref SchemaBuilder schemaBuilder)
        {
            try
            {
                FieldBuilder fieldBuilder = schemaBuilder.AddArrayField(strName, fieldType);
                if (fieldType == typeof(double) || fieldType == typeof(XYZ))
                {
                    fieldBuilder.SetUnitType(UnitType.UT_Length);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same unit rule as AddArrayToSchema, but for single-valued fields.
        /// </summary>
        private void AddSimpleFieldToSchema(string strName, Type fieldType, ref SchemaBuilder schemaBuilder)
        {
            try
            {
                FieldBuilder fieldBuilder = schemaBuilder.AddSimpleField(strName, fieldType);
                if (fieldType == typeof(double) || fieldType == typeof(XYZ))
                {
                    fieldBuilder.SetUnitType(UnitType.UT_Length);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes nothing when the schema has no field of this name. Errors are swallowed, so a
        /// failed write leaves the field at its default.
        /// </summary>
        private void SaveXYZ(string strName, Schema schema, XYZ pt, ref Entity entityData)
        {
            try
            {
                Field field = schema.GetField(strName);
                if (field != null)
                {
                    // The point is given in meters and converted by Revit to its internal length
                    // unit.
                    entityData.Set(field, pt, DisplayUnitType.DUT_METERS);
                }
            }
            catch (Exception)
            {
            }
        }

        private void SaveDouble(string strName, Schema schema, double val, ref Entity entityData)
        {
            try
            {
                Field field = schema.GetField(strName);
                if (field != null)
                {
                    entityData.Set(field, val, DisplayUnitType.DUT_METERS);
                }
            }
            catch (Exception)
            {
            }
        }

        private void SaveInt(string strName, Schema schema, int val, ref Entity entityData)
        {
            try
            {
                Field field = schema.GetField(strName);
                if (field != null)
                {
                    // Integer fields are set without a unit, matching their untyped definition in
                    // the schema.
                    entityData.Set(field, val);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Array counterpart of SaveXYZ: absent fields are skipped and errors are swallowed.
        /// </summary>
        private void SaveXYZArray(string strName, Schema schema, IList<XYZ> pts, ref Entity entityData)
        {
            try
            {
                Field field = schema.GetField(strName);
                if (field != null)
                {
                    entityData.Set(field, pts, DisplayUnitType.DUT_METERS);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Like SaveXYZArray, but for the bulge lists stored as length-typed doubles.
        /// </summary>
        private void SaveDoubleArray(string strName, Schema schema, IList<double> dbls, ref Entity entityData)
        {

            try
            {
                Field field = schema.GetField(strName);
                if (field != null)
                {
                    entityData.Set(field, dbls, DisplayUnitType.DUT_METERS);
                }
            }
            catch (Exception)
            {
            }
        }
    }

}
