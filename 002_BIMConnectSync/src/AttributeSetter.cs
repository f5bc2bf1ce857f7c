/*
 * Pushes single attributes of an exchange-model object onto an existing Revit element, or onto the
 * Advance Steel object behind it, while sync items are processed. SetValue is the entry point: it
 * looks up the attribute name in a fixed table and runs the matching setter, turning any exception
 * into false. Every setter takes the same four arguments and branches on the runtime kind of the
 * file object (plate, slab, wall, member, beam, column, joint or grid). All setters except the
 * grid one act only on the first reference and resolve it in the active document. Edits to Advance
 * Steel objects run inside a FabricationTransaction that is committed only after the change
 * succeeds. hostObject is read only by the grid setter, and SetMaterial passes it on to
 * SetThickness.
 */
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.CADLink.Database;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.AdvanceSteel.Runtime;
using Autodesk.FamilyMapping;
using Autodesk.FamilyMapping.FamilyProfile;
using Autodesk.FamilyMapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BIMConnect;
using BIMConnect.ExtensibleStorage;
using BIMConnect.Objects;
using BIMConnect.Utils;
using RvtDwgAddon;
using RVT = Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BIMConnectSync
{
    public static class AttributeSetter
    {
        /// <summary>
        /// Keys are matched with the dictionary's default ordinal, case-sensitive comparer, so
        /// "material" finds no entry and SetValue returns false. Each value must fit the shared
        /// setter signature. "Grid Group Details" reaches SetGridLinesX, which handles only the X
        /// grid lines of the grid.
        /// </summary>
        private static Dictionary<string, Func<IGREXObject, IGREXObject, IList<Reference>, UIApplication, bool>> _functionsMap =
          new Dictionary<string, Func<IGREXObject, IGREXObject, IList<Reference>, UIApplication, bool>>()
          {
            { "Thickness", SetThickness },
            { "Material", SetMaterial },
            { "Type", SetType },
            { "ReleaseStart", SetReleasesStart },
            { "ReleaseEnd", SetReleasesEnd },
            { "Position", SetPosition },
            { "Angle", SetAngle },
            { "Approval status", SetApprovalStatus },
            { "Connection parameters", SetParameters },
            { "Grid Group Details", SetGridLinesX }
          };

        /// <summary>
        /// Executes action to set data to revit element,
        /// when sync item being processed
        /// </summary>
        /// <param name="attributeName">Name of the sync attribute</param>
        /// <param name="fileObject">Geometry's file object instance</param>
        /// <param name="hostObject">geometry's host object instance</param>
        /// <param name="references">Revit object reference</param>
        /// <param name="app">Revit running instance</param>
        /// <returns>True for success and otherwise false</returns>
        public static bool SetValue(string attributeName, IGREXObject fileObject, IGREXObject hostObject, IList<Reference> references, UIApplication app)
        {
            // Stays false for a rejected input, an unknown attribute name or a setter that throws.
            bool result = false;

            // Only the name and the file object are checked here; a null hostObject, references or
            // app reaches the setter unchanged.
            if (String.IsNullOrEmpty(attributeName) || fileObject == null)
            {
                return result;
            }

            // Any exception thrown by a setter is swallowed here, so callers see only false.
            // Changes the setter made before it threw are not rolled back in this method.
            try
            {
                // A name with no table entry skips the call and leaves the result false.
                if (_functionsMap.ContainsKey(attributeName))
                {
                    result = _functionsMap[attributeName](fileObject, hostObject, references, app);
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Set thickness to the revit element
        /// </summary>
        /// <param name="fileObject">Geometry's file object instance</param>
        /// <param name="hostObject">geometry's host object instance</param>
        /// <param name="references">Revit object reference</param>
        /// <param name="app">Revit running instance</param>
        /// <returns>True for success and otherwise false</returns>
        public static bool SetThickness(IGREXObject fileObject, IGREXObject hostObject, IList<Reference> references, UIApplication app)
        {
            bool result = false;
            // Only the first reference is used. Every branch depends on it resolving in the active
            // document.
            RVT.Document doc = app.getActiveDocument();
            Reference reference = references.FirstOrDefault();
            //Plate
            if (fileObject is IGREXPlate)
            {
                // Plates are accepted only when the reference belongs to the structural connection
                // plates category. A missing category or any other category returns false without
                // opening a transaction.
                Category revitCategory = reference.GetCategory(doc);
                if(revitCategory == null)
                {
                    return result;
                }
                if (revitCategory.Id.IntegerValue != (int)BuiltInCategory.OST_StructConnectionPlates)
                {
                    return result;
                }
                // The Advance Steel edit runs in this transaction. If no filer object is found,
                // the transaction is disposed without Commit, so nothing is written.
                using (FabricationTransaction baseTransaction = new FabricationTransaction(doc, false, BIMConnectResManager.GetString("R190"), true))
                {
                    // Maps the Revit reference to the Advance Steel database object that stores
                    // the plate.
                    FilerObject filerObj = doc.GetFilerObject(reference);
                    if (filerObj != null)
                    {
                        (filerObj as Plate).Thickness = ((fileObject as IGREXPlate).Thickness).MeterToMM();
                        // The result is set before Commit. If Commit throws, SetValue's catch
                        // still reports false overall.
                        result = true;
                        baseTransaction.Commit();
                    }
                }
            }
            else if (fileObject is IGREXSlab)
            {
                // A slab's thickness is not set directly. The floor is given the type that
                // GetOrCreateSymbol finds or builds for the converted object, because a Revit
                // floor's thickness comes from its type.
                Element element = doc.GetElement(reference);
                if (!(element is Floor))
                {
                    return result;
                }
                Floor floor = element as Floor;
                // A null result means the file object has no Revit counterpart, so no type can be
                // derived and false is returned.
                RevitObject revitObject = RevitFactoryObject.GetObject(fileObject);
                if (revitObject == null)
                {
                    return result;
                }
                FloorType floorType = app.GetOrCreateSymbol<FloorType>(revitObject);
                if (floorType != null)
                {
                    floor.FloorType = floorType;
                    result = true;
                }
            }
            else if (fileObject is IGREXWall)
            {
                // Walls follow the same path as slabs: thickness changes by assigning a matching
                // wall type.
                Element element = doc.GetElement(reference);
                if (!(element is Wall))
                {
                    return result;
                }
                Wall wall = element as Wall;
                RevitObject revitObject = RevitFactoryObject.GetObject(fileObject);
                if (revitObject == null)
                {
                    return result;
                }
                WallType wallType = app.GetOrCreateSymbol<WallType>(revitObject);
                if (wallType != null)
                {
                    wall.WallType = wallType;
                    result = true;
                }
            }
            // File objects that are not a plate, slab or wall fall through here with false.
            return result;
        }

        /// <summary>
        /// Set material to the revit element
        /// </summary>
        /// <param name="fileObject">Geometry's file object instance</param>
        /// <param name="hostObject">geometry's host object instance</param>
        /// <param name="references">Revit object reference</param>
        /// <param name="app">Revit running instance</param>
        /// <returns>True for success and otherwise false</returns>
        public static bool SetMaterial(IGREXObject fileObject, IGREXObject hostObject, IList<Reference> references, UIApplication app)
        {
            bool result = false;

            // Only members carry a material here; any other file object returns false before the
            // document is touched.
            if (!(fileObject is IGREXMember))
            {
                return result;
            }

            RVT.Document doc = app.getActiveDocument();
            Reference reference = references.FirstOrDefault();
            RVT.Element element = doc.GetElement(reference);
            IGREXMember member = fileObject as IGREXMember;
            // The material property is read through TryCatch, and a null result (no material)
            // returns false.
            GREXMaterial mat = RevitLinkUtils.TryCatch<GREXMaterial>(() => member.Material);
            if (mat == null)
            {
                return result;
            }
            string materialName = mat.Name;
            // Existing Revit materials are matched by name with CompareTo, which is
            // culture-sensitive. The first match is taken.
            RVT.Material materialElement = app.GetElementsFromModel<RVT.Material>().Where(x => x.Name.CompareTo(materialName) == 0).FirstOrDefault();
            if (materialElement == null)
            {
                // With no matching material in the model, the exchange material is registered
                // through SetFromGTC and then imported. A null import leaves nothing to assign, so
                // the result stays false.
                RevitMaterials.SetFromGTC(new List<IGREXObject>() { mat });
                materialElement = (RevitMaterials.ImportMaterial(mat, app) as RVT.Material);
            }
            else if (RevitMaterials.GetMaterialByName(materialName) == null)
            {
                // The material already exists in Revit but is unknown to RevitMaterials' name
                // lookup, so a mapping is added for later lookups.
                RevitMaterials.AddMaterialMap(mat, materialElement);
            }
            if (materialElement != null)
            {
                if (element is FamilyInstance)
                {
                    // For family instances the parameter named "Structural material" is tried
                    // first. If it is missing, the element's generic material parameter is used
                    // instead.
                    RVT.Parameter p = element.ParameterByName("Structural material"); //Built in parameter/Structural
                    if (p == null)
                    {
                        p = element.GetMaterialParameter();
                    }
                    ParameterUtils.SetParameterValue(ref p, materialElement.Id);
                    result = true;
                }
                else if (element is RVT.Wall || element is RVT.Floor)
                {
                    // A wall's or floor's material lives in its type, so the type is reassigned
                    // through SetThickness. Its result becomes this method's result.
                    result = SetThickness(fileObject, hostObject, references, app);
                }
                else
                {
                    // Other elements get the built-in structural material parameter. This branch
                    // leaves the result false.
                    RVT.Parameter materialParameter = element.get_Parameter(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM);
                    ParameterUtils.SetParameterValue(ref materialParameter, materialElement.Id);
                }
            }
            return result;
        }

        /// <summary>
        /// Set family type to the revit element
        /// </summary>
        /// <param name="fileObject">Geometry's file object instance</param>
        /// <param name="hostObject">geometry's host object instance</param>
        /// <param name="references">Revit object reference</param>
        /// <param name="app">Revit running instance</param>
        /// <returns>True for success and otherwise false</returns>
        public static bool SetType(IGREXObject fileObject, IGREXObject hostObject, IList<Reference> references, UIApplication app)
        {
            bool result = false;
            // Every branch needs the converted object, so a file object without a Revit
            // counterpart returns false before the element is read.
            RevitObject revitObject = RevitFactoryObject.GetObject(fileObject);
            if (revitObject == null)
            {
                return result;
            }
            RVT.Document doc = app.getActiveDocument();
            Reference reference = references.FirstOrDefault();
            RVT.Element element = doc.GetElement(reference);
            // A family instance takes the symbol found or created for the converted object.
            if (element is FamilyInstance) // Family type 
            {
                FamilySymbol symbol = app.GetOrCreateSymbol<FamilySymbol>(revitObject);
                if (symbol != null)
                {
                    (element as FamilyInstance).Symbol = symbol;
                    result = true;
                }
            }
            else if (element is Wall) // Wall type
            {
                WallType wallType = app.GetOrCreateSymbol<WallType>(revitObject);
                if (wallType != null)
                {
                    Wall wall = element as Wall;
                    // The wall type is assigned only when the names differ. If the element already
                    // has a type with the same name, it is left alone and false is returned.
                    if (wall.WallType.Name.CompareTo(wallType.Name) != 0)
                    {
                        wall.WallType = wallType;
                        result = true;
                    }
                }
            }
            else if (element is Floor) // Floor type
            {
                FloorType floorType = app.GetOrCreateSymbol<FloorType>(revitObject);
                if (floorType != null)
                {
                    Floor floor = element as Floor;
                    // Floors use the same name test as walls: an unchanged type name returns
                    // false.
                    if (floor.FloorType.Name.CompareTo(floorType.Name) != 0)
                    {
                        floor.FloorType = floorType;
                        result = true;
                    }
                }
            }
            else if (element is StructuralConnectionHandler) // Structural Connection Handler
            {
                StructuralConnectionHandler structConnElement = element as StructuralConnectionHandler;
                RevitJoint revitJoint = revitObject as RevitJoint;
                // If the joint's internal name already equals the handler's current connection
                // rule, nothing changes and true is returned.
                if(revitJoint.InternalName.Equals(StructuralConnectionTypesData.GetConnectionRule(structConnElement, doc)))
                {
                    result = true;
                    return result;
                }
                Dictionary<string, PaletteItem> items = StructuralConnectionTypesData.GetItems();
                // Searches the palette items for the one whose Command equals the joint's internal
                // name, ignoring case. With no match, FirstOrDefault gives a default pair whose
                // Value is null, and false is returned.
                KeyValuePair<string, PaletteItem> keyValPair = items.Where(x => x.Value.Command.Equals(revitJoint.InternalName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                if (keyValPair.Value == null)
                {
                    return result;
                }
                // An existing handler type is reused when its ConnectionGuid equals the palette
                // item's TypeId. Otherwise a type is created from the item's description and
                // TypeId.
                StructuralConnectionHandlerType structureType = app.GetElementsFromModel<StructuralConnectionHandlerType>().
                    Where(x => x.ConnectionGuid.Equals(keyValPair.Value.TypeId)).FirstOrDefault();

                if (structureType == null)
                {
                    structureType = StructuralConnectionHandlerType.Create(doc, keyValPair.Value.Description, keyValPair.Value.TypeId, keyValPair.Value.Description);
                }
                if (structureType != null)
                {
                    // The handler keeps its identity and only its type changes.
                    structConnElement.ChangeTypeId(structureType.Id);
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Set start releases to the revit element
        /// </summary>
        /// <param name="fileObject">Geometry's file object instance</param>
        /// <param name="hostObject">geometry's host object instance</param>
        /// <param name="references">Revit object reference</param>
        /// <param name="app">Revit running instance</param>
        /// <returns>True for success and otherwise false</returns>
        public static bool SetReleasesStart(IGREXObject fileObject, IGREXObject hostObject, IList<Reference> references, UIApplication app)
        {
            bool result = false;
            // Releases apply to line objects only, and within those only to beams and columns. Any
            // other line kind returns false.
            if (!(fileObject is IGREXLine))
            {
                return result;
            }
            RVT.Document doc = app.getActiveDocument();
            Reference reference = references.FirstOrDefault();
            // Releases are written to the element's analytical model, not to the physical element.
            AnalyticalModel analyticalModel = doc.GetElement(reference).GetAnalyticalModel();
            if (fileObject is IGREXBeam)
            {
                // For a beam, the file's start release goes to Revit's start release. For a
                // column, the same file start release goes to the top release.
                result = RevitReleases.SetReleasesToRevit(analyticalModel, RevitLinkUtils.TryCatch<GREXGeometryTorsor>(() => (fileObject as IGREXLine).ReleaseStart), RevitReleases.ReleaseStart);
            }
            else if (fileObject is IGREXColumn)
            {
                result = RevitReleases.SetReleasesToRevit(analyticalModel, RevitLinkUtils.TryCatch<GREXGeometryTorsor>(() => (fileObject as IGREXLine).ReleaseStart), RevitReleases.ReleaseTop);
            }
            // Returns whatever SetReleasesToRevit reported, or false when the line is neither a
            // beam nor a column.
            return result;
        }

        /// <summary>
        /// Set release End to the revit element
        /// </summary>
        /// <param name="fileObject">Geometry's file object instance</param>
        /// <param name="hostObject">geometry's host object instance</param>
        /// <param name="references">Revit object reference</param>
        /// <param name="app">Revit running instance</param>
        /// <returns>True for success and otherwise false</returns>
        public static bool SetReleasesEnd(IGREXObject fileObject, IGREXObject hostObject, IList<Reference> references, UIApplication app)
        {
            bool result = false;
            if (!(fileObject is IGREXLine))
            {
                return result;
            }
            RVT.Document doc = app.getActiveDocument();
            Reference reference = references.FirstOrDefault();
            // Same lookup as SetReleasesStart. Only the end of the line and the Revit release slot
            // differ.
            AnalyticalModel analyticalModel = doc.GetElement(reference).GetAnalyticalModel();
            if (fileObject is IGREXBeam)
            {
                result = RevitReleases.SetReleasesToRevit(analyticalModel, RevitLinkUtils.TryCatch<GREXGeometryTorsor>(() => (fileObject as IGREXLine).ReleaseEnd), RevitReleases.ReleaseEnd);
            }
            else if (fileObject is IGREXColumn)
            {
                // For a column, the file's end release maps to the bottom release, mirroring the
                // start-to-top mapping.
                result = RevitReleases.SetReleasesToRevit(analyticalModel, RevitLinkUtils.TryCatch<GREXGeometryTorsor>(() => (fileObject as IGREXLine).ReleaseEnd), RevitReleases.ReleaseBottom);
            }
            return result;
        }

        /// <summary>
        /// Set position to the revit element
        /// </summary>
        /// <param name="fileObject">Geometry's file object instance</param>
        /// <param name="hostObject">geometry's host object instance</param>
        /// <param name="references">Revit object reference</param>
        /// <param name="app">Revit running instance</param>
        /// <returns>True for success and otherwise false</returns>
        public static bool SetPosition(IGREXObject fileObject, IGREXObject hostObject, IList<Reference> references, UIApplication app)
        {
            bool result = false;
            RVT.Document doc = app.getActiveDocument();
            Reference reference = references.FirstOrDefault();
            //Plate
            if (fileObject is IGREXPlate)
            {
                // Plates are repositioned only when the reference belongs to the structural
                // connection plates category, as in SetThickness.
                Category revitCategory = reference.GetCategory(doc);
                if(revitCategory == null)
                {
                    return result;
                }
                if (revitCategory.Id.IntegerValue != (int)BuiltInCategory.OST_StructConnectionPlates)
                {
                    return result;
                }
                // The converted object supplies the new contour. It is used as a RevitSteelPlate
                // below.
                RevitObject revitObj = RevitFactoryObject.GetObject(fileObject);
                if(revitObj == null)
                {
                    return result;
                }
                using (FabricationTransaction baseTransaction = new FabricationTransaction(doc, false, BIMConnectResManager.GetString("R190"), true))
                {
                    FilerObject filerObj = doc.GetFilerObject(reference);
                    if (filerObj != null)
                    {
                        Plate plate = filerObj as Plate;
                        RevitSteelPlate revitsteelPlate = revitObj as RevitSteelPlate;
                        // SetOuterContour replaces the plate outline and reports two sets of
                        // object ids.
                        plate.SetOuterContour(revitsteelPlate.Contour, out IEnumerable<ObjectId> objectIds, out IEnumerable<ObjectId> outObjIds3D);
                        // Each object id returned in objectIds is opened and deleted from the
                        // Advance Steel database. Ids in outObjIds3D are left in place.
                        foreach (ObjectId objId in objectIds)
                        {
                            FilerObject obj = DatabaseManager.Open(objId);
                            if (obj != null)
                            {
                                obj.DelFromDb();
                            }
                        }
                        // Dependent construction is refreshed after the contour change and the
                        // deletions, and before Commit, so the committed state includes the
                        // update.
                        plate.UpdateDrivenConstruction();
                        result = true;
                        baseTransaction.Commit();
                    }
                }
            }
            //Beam
            else if(fileObject is IGREXBeam)
            {
                IGREXBeam beam = fileObject as IGREXBeam;
                // Beam end points are converted from the file's meter coordinates to Revit feet.
                // The midpoint is converted only when GetMidPoint returns one.
                XYZ start = beam.CADStart.ToXYZ().MeterToFeet();
                XYZ end = beam.CADEnd.ToXYZ().MeterToFeet();
                XYZ midPoint = RevitLinkUtils.GetMidPoint(beam);
                if (midPoint != null)
                {
                    midPoint = midPoint.MeterToFeet();
                }
                RVT.Element element = doc.GetElement(reference);
                // Only elements placed by a curve are moved. If CreateCurve returns null, the
                // current location is kept.
                if (element.Location != null && element.Location is LocationCurve)
                {
                    LocationCurve locationCurve = (LocationCurve)element.Location;
                    Curve curve  = RevitLinkUtils.CreateCurve(start, end, midPoint);
                    if (curve != null)
                    {
                        locationCurve.Curve = curve;
                    }
                }
                // With a start section, the justifications are recomputed from the profile data.
                // The profile standard falls back to the section class when Standard is empty.
                if(beam.SectionStart != null)
                {
                    string profileStandard = string.IsNullOrEmpty(beam.SectionStart.Standard) ? beam.SectionStart.Class : beam.SectionStart.Standard;
                    GREXMaterial mat = RevitLinkUtils.TryCatch<GREXMaterial>(() => beam.Material);
                    FamilyInfoImpl profileInfo = new FamilyInfoImpl(SyncObjectType.Beam,
                        profileStandard, beam.SectionStart.Name, beam.SectionStart.Class, true, beam.SectionStart is IGREXSectionType);
                    IFamilyProfileDataProvider profileData = new GTCBeamProfileData(beam, profileInfo);
                    FamilyInstance beamElement = element as FamilyInstance;
                    BeamUtils.SetJustifications(beamElement, profileData.GetProfileData());
                }
                // A beam reports true even when the element had no location curve to update.
                result = true;
            }
            //Column
            else if (fileObject is IGREXColumn)
            {
                // Column end points come from the physical start and end that ProfileHelper
                // computes, converted from meters to feet.
                ProfileHelper profile = new ProfileHelper(fileObject as IGREXColumn);
                XYZ start = profile.GetPhysStartPoint().ToXYZ().MeterToFeet();
                XYZ end = profile.GetPhysEndPoint().ToXYZ().MeterToFeet();
                RVT.Element element = doc.GetElement(reference);
                // A column element without a location is left unchanged and returns false.
                if (element.Location != null)
                {
                    // For a column axis that is not vertical within 0.0001, the column is made
                    // end-point driven (slanted column type 2) before it is moved.
                    if(!(start.Subtract(end).IsParallelTo(XYZ.BasisZ, 0.0001)))
                    {
                        // Value 2 of the slanted-column parameter is written before the location
                        // is set.
                        RVT.Parameter slantedTypeParameter = element.get_Parameter(BuiltInParameter.SLANTED_COLUMN_TYPE_PARAM);
                        ParameterUtils.SetParameterValue(ref slantedTypeParameter, 2);
                    }
                    if (element.Location is LocationCurve)
                    {
                        LocationCurve locationCurve = (LocationCurve)element.Location;
                        // Line.CreateBound throws when the points are closer than Revit's
                        // short-curve tolerance. That exception ends in SetValue's catch as false.
                        Line curve = Line.CreateBound(start, end);
                        if (curve != null)
                        {
                            locationCurve.Curve = curve;
                        }
                    }
                    else if(element.Location is LocationPoint)
                    {
                        ((LocationPoint)element.Location).Point = start;
                        // A point-placed column is moved to the start point, and its levels are
                        // then set from the start and end points.
                        ColumnUtils.SetLevels(element as FamilyInstance, app, start, end);
                    }
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Set parameter to the revit element
        /// </summary>
        /// <param name="fileObject">Geometry's file object instance</param>
        /// <param name="hostObject">geometry's host object instance</param>
        /// <param name="references">Revit object reference</param>
        /// <param name="app">Revit running instance</param>
        /// <returns>True for success and otherwise false</returns>
        public static bool SetParameters(IGREXObject fileObject, IGREXObject hostObject, IList<Reference> references, UIApplication app)
        {
            bool result = false;
            //Joint
            if (fileObject is IGREXJoint)
            {
                // Only joints are handled. A joint without a Revit counterpart returns false
                // before the document is read.
                RevitObject revitObject = RevitFactoryObject.GetObject(fileObject);
                if (revitObject == null)
                {
                    return result;
                }
                RVT.Document doc = app.getActiveDocument();
                // ExecuteAllTasks is run on the document before the connection element is looked
                // up.
                RevitLinkUtils.ExecuteAllTasks(doc);
                // The element is resolved by the ElementId of the first reference, not through
                // doc.GetElement.
                RVT.Element element = RevitLinkUtils.GetElement(references.FirstOrDefault().ElementId, doc);
                if (element is StructuralConnectionHandler)
                {
                    StructuralConnectionHandler sch = element as StructuralConnectionHandler;
                    ElementId typeId = sch.GetTypeId();
                    var connHandlerType = doc.GetElement(typeId) as StructuralConnectionHandlerType;
                    // A handler with a custom type is first switched to the default type for the
                    // joint's internal name. It is then marked to override its type parameters, so
                    // the values loaded below belong to this instance.
                    if (connHandlerType.IsCustom())
                    {
                        RevitJoint revitJoint = revitObject as RevitJoint;
                        StructuralConnectionHandlerType connType = RevitLinkUtils.GetOrCreateDefaultType(app, revitJoint.InternalName);
                        sch.ChangeTypeId(connType.Id);
                    }
                    sch.OverrideTypeParams = true;
                }
                // The parameter load runs in an Advance Steel transaction that is committed only
                // if the filer object is found.
                using (FabricationTransaction baseTransaction = new FabricationTransaction(doc, false, BIMConnectResManager.GetString("R212"), true))
                {
                    FilerObject filerObj = doc.GetFilerObject(references.FirstOrDefault());
                    if (filerObj != null)
                    {
                        RevitJoint revitJoint = revitObject as RevitJoint;
                        // The filer is filled in a fixed order: the joint version first, then each
                        // parameter value under its key, in the order Parameters enumerates them.
                        // Load then reads that sequence into the connection object, and Update
                        // rebuilds it.
                        IFiler filer = new Filer();
                        filer.WriteVersion(revitJoint.Version);
                        foreach (KeyValuePair<string, object> keyValPair in revitJoint.Parameters)
                        {
                            filer.WriteItem(keyValPair.Value, keyValPair.Key);
                        }
                        (filerObj as UserAutoConstructionObject).Load(filer);
                        (filerObj as UserAutoConstructionObject).Update();
                        // The result and Commit follow Load and Update, so an exception in either
                        // leaves the transaction uncommitted.
                        result = true;
                        baseTransaction.Commit();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Set angle to the revit element
        /// </summary>
        /// <param name="fileObject">Geometry's file object instance</param>
        /// <param name="hostObject">geometry's host object instance</param>
        /// <param name="references">Revit object reference</param>
        /// <param name="app">Revit running instance</param>
        /// <returns>True for success and otherwise false</returns>
        public static bool SetAngle(IGREXObject fileObject, IGREXObject hostObject, IList<Reference> references, UIApplication app)
        {
            bool result = false;
            RVT.Document doc = app.getActiveDocument();
            Reference reference = references.FirstOrDefault();
            RVT.Element element = doc.GetElement(reference);
            // Rotation is derived from the profile data, not read directly. Beams and columns use
            // their own profile-data and rotation helpers.
            if (fileObject is IGREXBeam)
            {
                IGREXBeam beam = fileObject as IGREXBeam;
                // With no start section no profile can be built, and false is returned.
                if(beam.SectionStart != null)
                {
                    // The section class stands in for the profile standard when Standard is empty.
                    string profileStandard = string.IsNullOrEmpty(beam.SectionStart.Standard) ? beam.SectionStart.Class : beam.SectionStart.Standard;
                    GREXMaterial mat = RevitLinkUtils.TryCatch<GREXMaterial>(() => beam.Material);
                    FamilyInfoImpl profileInfo = new FamilyInfoImpl(SyncObjectType.Beam,
                        profileStandard, beam.SectionStart.Name, beam.SectionStart.Class, true, beam.SectionStart is IGREXSectionType);
                    IFamilyProfileDataProvider profileData = new GTCBeamProfileData(beam, profileInfo);
                    FamilyInstance beamElement = element as FamilyInstance;
                    // Only the Angle of the computed profile data is applied to the beam instance.
                    BeamUtils.SetRotation(beamElement, profileData.GetProfileData().Angle);
                    result = true;
                }
            }
            else if (fileObject is IGREXColumn)
            {
                IGREXColumn column = fileObject as IGREXColumn;
                // Columns follow the beam path, with SyncObjectType.Column and
                // GTCColumnProfileData.
                if (column.SectionStart != null)
                {
                    string profileStandard = string.IsNullOrEmpty(column.SectionStart.Standard) ? column.SectionStart.Class : column.SectionStart.Standard;
                    GREXMaterial mat = RevitLinkUtils.TryCatch<GREXMaterial>(() => column.Material);
                    FamilyInfoImpl profileInfo = new FamilyInfoImpl(SyncObjectType.Column,
                        profileStandard, column.SectionStart.Name, column.SectionStart.Class, true, column.SectionStart is IGREXSectionType);
                    IFamilyProfileDataProvider profileData = new GTCColumnProfileData(column, profileInfo);
                    FamilyInstance columnElement = element as FamilyInstance;
                    // The column instance is rotated to the profile data's Angle.
                    ColumnUtils.SetRotation(columnElement, profileData.GetProfileData().Angle);
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Set Approval status to the revit element
        /// </summary>
        /// <param name="fileObject">Geometry's file object instance</param>
        /// <param name="hostObject">geometry's host object instance</param>
        /// <param name="references">Revit object reference</param>
        /// <param name="app">Revit running instance</param>
        /// <returns>True for success and otherwise false</returns>
        public static bool SetApprovalStatus(IGREXObject fileObject, IGREXObject hostObject, IList<Reference> references, UIApplication app)
        {
            bool result = false;
            //Joint
            if (fileObject is IGREXJoint)
            {
                // Only joints carry an approval status; other file objects return false.
                RVT.Document doc = app.getActiveDocument();
                Reference reference = references.FirstOrDefault();
                RVT.Element element = doc.GetElement(reference);
                // The status is read through IGREXJoint2, and the handler is passed by reference
                // to RevitJoint.SetApprovalStatus.
                IGREXJoint2 gtcJoint = fileObject as IGREXJoint2;
                StructuralConnectionHandler structConnElement = element as StructuralConnectionHandler;
                RevitJoint.SetApprovalStatus(doc, ref structConnElement, gtcJoint.ApprovalStatus);
                // True once the status call returns without throwing.
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Set X grid line to the revit element
        /// </summary>
        /// <param name="fileObject">Geometry's file object instance</param>
        /// <param name="hostObject">geometry's host object instance</param>
        /// <param name="references">Revit object reference</param>
        /// <param name="app">Revit running instance</param>
        /// <returns>True for success and otherwise false</returns>
        public static bool SetGridLinesX(IGREXObject fileObject, IGREXObject hostObject, IList<Reference> references, UIApplication app)
        {
            bool result = false;
            // This setter has its own try. Any exception returns false, and grids already changed
            // or deleted before it stay that way.
            try
            {
                // All references are used here, one per Revit grid. References that resolve to no
                // element are skipped.
                List<RVT.Element> revitGrids = new List<RVT.Element>();
                RVT.Document doc = app.getActiveDocument();
                foreach (Reference gridRef in references)
                {
                    RVT.Element element = doc.GetElement(gridRef);
                    if(element != null)
                    {
                        revitGrids.Add(element);
                    }
                }
                // The level plan views are used to find a view in which each grid can be shown.
                var structureViews = RevitStructureLevelViews.GetStructureViewsForLevels(doc);
                IGREXGrid gtcGrid = fileObject as IGREXGrid;
                List<IGREXGridLine> sourceLines = new List<IGREXGridLine>();
                // X grid lines are collected by index from 0 to NbOfXGridLines - 1. A file object
                // that is not a grid makes gtcGrid null, and the exception here returns false.
                for (int i = 0; i < gtcGrid.NbOfXGridLines; i++)
                {
                    sourceLines.Add(gtcGrid.get_GridLineX(i) as IGREXGridLine);
                }
                // Both the file lines and the Revit grids are put through OrderGridAxesList, so
                // existing grids are visited in the same axis order as the file lines.
                IList<IGREXGridLine> gtcLines = RevitLinkUtils.OrderGridAxesList(sourceLines);
                foreach (RVT.Element elem in RevitLinkUtils.OrderGridAxesList(revitGrids))
                {
                    Grid revitGrid = elem as Grid;
                    bool recreate = false;
                    // The first plan view in which the grid can be visible is taken. With none,
                    // the grid is treated as unmatched.
                    ViewPlan view = structureViews.Where(x => revitGrid.CanBeVisibleInView(x)).FirstOrDefault();
                   
                    // A Revit grid is paired with a file line only by exact name equality.
                    IGREXGridLine gtcLine = gtcLines.FirstOrDefault(gl => gl.Name == revitGrid.Name);
                    if (view != null && gtcLine!=null)
                    {
                        // The curve is edited in place only when both grid ends are view-specific
                        // in that view. Otherwise the grid is recreated.
                        if (revitGrid.GetDatumExtentTypeInView(DatumEnds.End0, view) == DatumExtentType.ViewSpecific &&
                            revitGrid.GetDatumExtentTypeInView(DatumEnds.End1, view) == DatumExtentType.ViewSpecific)
                        {
                            // The file line is built in feet and fitted to the view by
                            // TryConvertToViewLine before it is applied.
                            XYZ start = gtcLine.Start.ToXYZ().MeterToFeet();
                            XYZ end = gtcLine.End.ToXYZ().MeterToFeet();
                            Line line = Line.CreateBound(start, end);
                            line = RevitGrid.GtcToRevitAxis.TryConvertToViewLine(line, view);
                            try
                            {
                                // The line is applied reversed: a file line running from A to B is
                                // set on the grid as B to A.
                                revitGrid.SetCurveInView(DatumExtentType.ViewSpecific, view, line.CreateReversed());
                            }
                            catch (Exception)
                            {
                                // If Revit rejects the view curve, the grid is recreated instead
                                // of being left as it was.
                                recreate = true;
                            }
                        }
                        else
                        {
                            recreate = true;
                        }
                            
                        // Removing the matched file line keeps it out of the creation loop below.
                        // Each file line can therefore match at most one Revit grid.
                        gtcLines.Remove(gtcLine);
                    }
                    else
                    {
                        // No associated Revit grid so remove it because it doesn't
                        // correspond to a displayed grid
                        doc.Delete(revitGrid.Id);
                    }
                    // Only grids that were matched can reach this point with recreate set, so
                    // gtcLine is the line they were paired with.
                    if (recreate)
                    {
                        // The grid is rebuilt from the file line and the host object, and the
                        // existing Revit grid is passed in as well.
                        RevitGrid.ReCreateGridAxis(app, gtcLine, hostObject, revitGrid);
                    }
                }
                // The file lines left over had no Revit grid with the same name. Each is created
                // in Revit and recorded in the storage table against the file grid.
                foreach (IGREXGridLine gridLine in gtcLines)
                {
                    // Width and height start at zero and are passed by reference to CreateToRevit,
                    // as is the view list, which that call may replace.
                    double width = 0;
                    double height = 0;
                    RevitGrid.GtcToRevitAxis gtcToRevit = new RevitGrid.GtcToRevitAxis(gridLine);
                    StorageTableUtils.Insert(RevitGrid.CreateToRevit(app, gtcToRevit, ref width, ref height, ref structureViews), gtcGrid);
                }
                // True only when matching, deletion, recreation and creation all finished without
                // an exception.
                result = true;
            }
            catch (Exception)
            {
            }
            return result;
        }
    }
}
