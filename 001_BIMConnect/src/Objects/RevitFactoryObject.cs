/*
 * Picks and fills the wrapper class for an item crossing between Revit and the exchange model. The
 * Revit-side GetObject sends subelement references to GetObjectFromSubElement, and otherwise tests
 * the element's class and then its category id against the constants, with the first match
 * winning. The exchange-side GetObject tests the GREX type and, for walls and loads, their data.
 * Both Revit paths end by calling SetFromRevit and drop the wrapper when it returns false, while
 * the exchange path calls SetFromGTC unless createOnly is set. Anything that no branch matches
 * yields null.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.FamilyMapping.Utils;
using ADVANCEEXCHANGEMODELLib16;
using RvtDwgAddon;
using BIMConnect.Utils;

namespace BIMConnect.Objects
{
    public static class RevitFactoryObject
    {
        /// <summary>
        /// These ids are compared with Category.Id.IntegerValue. Modifiers, Profiles and Joints are
        /// matched only for subelements, and Hardware only for elements.
        /// </summary>
        private const int CategoryModifiers = -2009047;
        private const int CategoryWelds = -2009046;
        private const int CategoryHardware = -2009044;
        private const int CategoryBolts = -2009041;
        private const int CategoryAnchors = -2009039;
        private const int CategoryPlates = -2009038;
        private const int CategoryProfiles = -2009037;
        private const int CategoryJoints = -2009030;

        public static RevitObject GetObject(Document doc, Reference reference)
        {
            if (doc == null || reference == null)
                return null;

            // Subelement references are handled entirely by the subelement path, which has no
            // special-part fallback.
            if (reference.IsSubelement())
                return GetObjectFromSubElement(doc, reference);

            Element element = doc.GetElement(reference);

            // Annotation symbols are never wrapped.
            if (element == null || element is AnnotationSymbol)
                return null;

            RevitObject revitObj = null;

            if (element is Autodesk.Revit.DB.Wall)
            {
                Autodesk.Revit.DB.Wall wall = element as Autodesk.Revit.DB.Wall;
                // Only basic walls are wrapped; any other wall kind leaves revitObj null, so null
                // is returned.
                if (wall.WallType != null && wall.WallType.Kind == WallKind.Basic)
                {
                    if(element.IsCylindricalWall())
                        revitObj = new RevitCylindricalWall();
                    else
                        revitObj = new RevitPolygonalWall();
                }
            }
            else if (element is Autodesk.Revit.DB.Floor)
            {
                var floor = element as Autodesk.Revit.DB.Floor;
                // A floor whose slab shape editor is enabled becomes a special part only when its
                // solid can be exported, and yields null otherwise; any other floor becomes a
                // slab.
                if (floor.SlabShapeEditor != null && floor.SlabShapeEditor.IsEnabled)
                {
                    if (RevitLinkUtils.CanExportSolid(element))
                        revitObj = new RevitSpecialPart();
                }
                else
                    revitObj = new RevitSlab();
            }
            else if (element is Autodesk.Revit.DB.WallFoundation)
            {
                var typeId = element.GetTypeId();
                // A wall foundation is wrapped only when it has a valid type id.
                if (typeId != null && typeId != ElementId.InvalidElementId)
                    revitObj = new RevitFootingC();
            }
            else if (element is Autodesk.Revit.DB.FamilyInstance)
            {
                Autodesk.Revit.DB.FamilyInstance familyInstance = (Autodesk.Revit.DB.FamilyInstance)element;
                // The order settles a family instance that passes several tests: beam comes before
                // column, then footing, then old plate, and the exportable-solid test comes last.
                if (familyInstance.IsBeam())
                    revitObj = new RevitBeam();
                else if (familyInstance.IsColumn())
                    revitObj = new RevitColumn();
                else if (familyInstance.IsFooting())
                    revitObj = new RevitFootingI();
                else if (familyInstance.IsOldSteelPlate())
                    revitObj = new RevitPlateObsolete();
                else if (RevitLinkUtils.CanExportSolid(element))
                    revitObj = new RevitSpecialPart();
            }
            else if (element is Autodesk.Revit.DB.Structure.Hub)
            {
                revitObj = new RevitNode();
            }
            else if (element is Autodesk.Revit.DB.Structure.LoadBase)
            {
                // LoadBase types other than point, line and area loads get no wrapper.
                if (element is Autodesk.Revit.DB.Structure.PointLoad)
                    revitObj = new Loads.RevitPointLoad();
                else if (element is Autodesk.Revit.DB.Structure.LineLoad)
                    revitObj = new Loads.RevitLineLoad();
                else if (element is Autodesk.Revit.DB.Structure.AreaLoad)
                    revitObj = new Loads.RevitAreaLoad();
            }
            else if (element is Autodesk.Revit.DB.Structure.BoundaryConditions)
            {
                revitObj = new RevitBoundaryConditions();
            }
            else if (element is Autodesk.Revit.DB.Structure.StructuralConnectionHandler)
            {
                if ((element as Autodesk.Revit.DB.Structure.StructuralConnectionHandler).IsCustom())
                    revitObj = new RevitCustomJoint();
                else
                    revitObj = new RevitJoint();
            }
            else if (element.Category.Id.IntegerValue == CategoryWelds)
            {
                // Category tests are reached only after every class test above has failed. The
                // Hardware branch sets nothing, so such elements get no wrapper and never reach
                // the special-part fallback.
                revitObj = new RevitWeld();
            }
            else if (element.Category.Id.IntegerValue == CategoryHardware)
            {
            }
            else if (element.Category.Id.IntegerValue == CategoryBolts)
            {
                revitObj = new RevitBolt();
            }
            else if (element.Category.Id.IntegerValue == CategoryAnchors)
            {
                revitObj = new RevitAnchor();
            }
            else if (element.Category.Id.IntegerValue == CategoryPlates)
            {
                // The filer object is read inside a FabricationTransaction that is disposed when
                // the block ends; a plate with no filer object gets no wrapper.
                using (FabricationTransaction tranSteel = new FabricationTransaction(doc, true, BIMConnectResManager.GetString("R187")))
                {
                    FilerObject filerObj = SteelUtils.GetFilerObject(doc, reference);
                    if (filerObj != null)
                    {
                        if (filerObj is Autodesk.AdvanceSteel.Modelling.FoldedPlate)
                            revitObj = new RevitFoldedPlate();
                        else
                            revitObj = new RevitSteelPlate();
                    }
                }
            }
            else if (RevitLinkUtils.CanExportSolid(element))
            {
                // Any remaining element whose solid can be exported becomes a special part.
                revitObj = new RevitSpecialPart();
            }
            // A wrapper that cannot fill itself from Revit is discarded, so callers get either a
            // filled wrapper or null.
            if (revitObj != null && !revitObj.SetFromRevit(doc, reference))
                revitObj = null;

            return revitObj;
        }

        static private RevitObject GetObjectFromSubElement(Document doc, Reference reference)
        {
            // Returns null when the reference resolves to no subelement.
            Subelement subelement = doc.GetSubelement(reference);
            if (subelement == null)
                return null;
            
            RevitObject revitObj = null;

            // Modifiers are recognised only here, as subelements.
            if (subelement.Category.Id.IntegerValue == CategoryModifiers)
            {
                revitObj = new RevitModifier();
            }
            else if (subelement.Category.Id.IntegerValue == CategoryWelds)
            {
                revitObj = new RevitWeld();
            }
            else if (subelement.Category.Id.IntegerValue == CategoryBolts)
            {
                revitObj = new RevitBolt();
            }
            else if (subelement.Category.Id.IntegerValue == CategoryAnchors)
            {
                revitObj = new RevitAnchor();
            }
            else if (subelement.Category.Id.IntegerValue == CategoryPlates)
            {
                using (FabricationTransaction tranSteel = new FabricationTransaction(doc, true, BIMConnectResManager.GetString("R187")))
                {
                    FilerObject filerObj = SteelUtils.GetFilerObject(doc, reference);
                    if (filerObj != null)
                    {
                        if (filerObj is Autodesk.AdvanceSteel.Modelling.FoldedPlate)
                            revitObj = new RevitFoldedPlate();
                        else
                            revitObj = new RevitSteelPlate();
                    }
                }
            }
            else if (subelement.Category.Id.IntegerValue == CategoryProfiles)
            {
                // A profile is classified by its steel beam's Role: a role containing "Column" (a
                // case-sensitive string.Contains) becomes a column and any other beam a beam,
                // while a filer object that is not a beam gets no wrapper.
                using (FabricationTransaction tranSteel = new FabricationTransaction(doc, true, BIMConnectResManager.GetString("R186")))
                {
                    FilerObject filerObj = SteelUtils.GetFilerObject(doc, reference);
                    if (filerObj != null && filerObj is Autodesk.AdvanceSteel.Modelling.Beam)
                    {
                        if ((filerObj as Autodesk.AdvanceSteel.Modelling.Beam).Role.Contains("Column"))
                            revitObj = new RevitColumn();
                        else
                            revitObj = new RevitBeam();
                    }
                }
            }
            else if (subelement.Category.Id.IntegerValue == CategoryJoints)
            {
                revitObj = new RevitJoint();
            }

            // As on the element path, a wrapper whose SetFromRevit returns false is dropped.
            if (revitObj != null && !revitObj.SetFromRevit(doc, reference))
                revitObj = null;

            return revitObj;
        }

        /// <summary>
        /// With createOnly set, the wrapper is returned empty, without SetFromGTC. A wrapper whose
        /// SetFromGTC throws is not returned.
        /// </summary>
        public static RevitObject GetObject(IGREXObject grexObject, bool createOnly = false)
        {
            RevitObject revitObj = null;
            try
            {
                // Tests run in order and the first match wins. GREXFoldedPlate is tested before
                // GREXPlate, and the plate branch also excludes GREXPlateFold, so a plate fold
                // goes on to the later tests.
                if (grexObject is GREXWall)
                {
                    // A radius that ISEQUAL finds equal to zero gives a polygonal wall, and any
                    // other radius a cylindrical one, which matches the zero radius
                    // RevitCylindricalWall starts with.
                    if (RevitLinkUtils.ISEQUAL(((GREXWall)grexObject).CylinderRadius, 0.0))
                        revitObj = new RevitPolygonalWall();
                    else
                        revitObj = new RevitCylindricalWall();
                }
                else if (grexObject is GREXBeam)
                    revitObj = new RevitBeam();
                else if (grexObject is GREXColumn)
                    revitObj = new RevitColumn();
                else if (grexObject is GREXPolyBeam)
                    revitObj = new RevitPolyBeam();
                else if (grexObject is GREXFoldedPlate)
                    revitObj = new RevitFoldedPlate();
                else if (grexObject is GREXPlate && !(grexObject is GREXFoldedPlate) && !(grexObject is GREXPlateFold))
                    revitObj = new RevitSteelPlate();
                else if (grexObject is GREXSlab)
                    revitObj = new RevitSlab();
                else if (grexObject is GREXFootingC)
                    revitObj = new RevitFootingC();
                else if (grexObject is GREXFootingI)
                    revitObj = new RevitFootingI();
                else if (grexObject is GREXLoad)
                {
                    var load = (GREXLoad)grexObject;
                    int nbOfTorsors = load.NbOfTorsors;
                    int nbOfPts = load.NbOfPoints;
                    // The load kind comes from the torsor and point counts: 1 and 1 is a point
                    // load, 2 and 2 a line load, and 3 torsors with more than 3 points an area
                    // load. Three torsors with exactly 3 points, or any other mix, gives no
                    // wrapper.
                    if (nbOfTorsors == 1 && nbOfPts == 1)
                        revitObj = new Loads.RevitPointLoad();
                    else if (nbOfTorsors == 2 && nbOfPts == 2)
                        revitObj = new Loads.RevitLineLoad();
                    else if (nbOfTorsors == 3 && nbOfPts > 3)
                        revitObj = new Loads.RevitAreaLoad();
                }
                else if (grexObject is GREXJoint)
                    revitObj = new RevitJoint();
                else if (grexObject is GREXSpecialPart)
                    revitObj = new RevitSpecialPart();
                else if (grexObject is GREXGrid)
                    revitObj = new RevitGrid();
                else if (grexObject is GREXBoltPattern)
                    revitObj = new RevitBolt();
                else if (grexObject is GREXAnchorPattern)
                    revitObj = new RevitAnchor();
                else if (grexObject is GREXWeld)
                    revitObj = new RevitWeld();

                // bRet starts true, so createOnly or an unmatched type skips SetFromGTC; an
                // unmatched type still returns null because revitObj is null.
                bool bRet = true;
                if (revitObj != null && !createOnly)
                    bRet = revitObj.SetFromGTC(grexObject);
                if (bRet == false)
                    return null;
            }
            catch (Exception)
            {
                return null;
            }
            return revitObj;
        }
    }
}
