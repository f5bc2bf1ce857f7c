/*
 * Slotted-hole variant of RevitHole that adds a slot Length in feet. CreateToRevit loads the
 * slotted-hole family and places one instance per location. Each instance gets its diameter, depth
 * and length set, and cuts the host element where a void cut is allowed. The exchange and Advance
 * Steel conversions carry Length on top of the base fields. CreateHole builds an Advance Steel
 * slotted hole oriented along the slot axis.
 */
using System;
using Autodesk.AdvanceSteel.DotNetRole;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.Revit.DB;
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.Revit.UI;
using Autodesk.FamilyMapping.Utils;
using BIMConnect.Utils;
using Autodesk.AdvanceSteel.Contours;
using Autodesk.AdvanceSteel.Connection;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.AdvanceSteel.Arrangement;

namespace BIMConnect.Objects.Features
{
    public class RevitSlottedHole : RevitHole
    {
        /// <summary>
        /// Default constructor : initial values for all data fields
        /// </summary>
        public RevitSlottedHole()
        {
            // Replaces the base default hole type.
            HoleType = eHoleType.HT_SLOTTED;
            Length = 1;
        }

        /// <summary>
        /// Family name
        /// </summary>
        public override string FamilyName
        {
            get
            {
                return @"AS_EXT_SLOTTED_HOLE";
            }
        }

        /// <summary>
        /// Length
        /// </summary>
        public double Length { get; set; }

        /// <summary>
        /// Create the object in Revit
        /// </summary>
        /// <param name="app"></param>
        /// <param name="element">hole owner element</param>
        /// <returns></returns>
        public override Element CreateToRevit(UIApplication app, Element element)
        {
            // A null owner returns null without placing anything.
            if (element == null)
                return null;

            Document doc = RevitLinkUtils.getActiveDocument(app);

            // For wall and floor we take there thickness into account
            if (element is HostObject)
            {
                // Walls and floors get a depth of their type thickness plus 0.05 on each side, so
                // a 0.5 wall width gives 0.6. Other host objects keep thickness 0 and get 0.1.
                // Non-host elements keep the current Depth.
                double thickness = 0;
                if (element is Wall)
                {
                    thickness = (element as Wall).WallType.get_Parameter(BuiltInParameter.WALL_ATTR_WIDTH_PARAM).GetParameterValue<double>();
                }
                else if (element is Floor)
                {
                    thickness = (element as Floor).FloorType.get_Parameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM).GetParameterValue<double>();
                }
                Depth = 0.05 + thickness + 0.05;
            }

            FamilyInstance rvtSlottedHole = null;

            // Load family
            try
            {
                // The family file path is the template directory plus the family name plus ".rfa".
                string familyFile = FamilyTemplates.GetDirectory(app) + FamilyName + @".rfa";
                FamilySymbol symbol = RevitFamily.LoadFamily(doc, familyFile, FamilyName);
                if (symbol != null)
                {
                    if (!symbol.IsActive)
                    {
                        // A symbol must be active before NewFamilyInstance can place it.
                        symbol.Activate();
                    }

                    // Each location is placed in its own transaction. rvtSlottedHole ends up
                    // holding the last instance created, which is what the method returns.
                    foreach (Point3d location in Locations)
                    {
                        Point3d locationPoint = new Point3d(location);
                        if (CS != null)
                        {
                            // Locations are stored relative to CS, so a copy is moved into world
                            // coordinates before placement.
                            locationPoint.TransformBy(CS); // convert to WCS
                            // The point is also shifted by 0.05 along the CS Z axis, the same
                            // margin added to each side of Depth.
                            locationPoint.TransformBy(Matrix3d.GetTranslation(CS.GetZ() * 0.05));
                        }
                        TransactionManager.StartAndCommit(doc, BIMConnectResManager.GetString("R116"), () =>
                        {
                            // Each instance uses CS Z as its direction. The family parameters are
                            // looked up by the property names, so they must be called Diameter,
                            // Depth and Length.
                            rvtSlottedHole = doc.Create.NewFamilyInstance(locationPoint.ToXYZ(), symbol, CS.GetZ().ToXYZ(), null, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                            if (rvtSlottedHole != null)
                            {
                                rvtSlottedHole.LookupParameter(this.GetPropertyName(x => x.Diameter)).Set(this.Diameter);
                                rvtSlottedHole.LookupParameter(this.GetPropertyName(x => x.Depth)).Set(Depth);
                                rvtSlottedHole.LookupParameter(this.GetPropertyName(x => x.Length)).Set(this.Length);
                                // Regenerate runs after the parameters are set and before the void
                                // cut is added to the host.
                                doc.Regenerate();

                                if (InstanceVoidCutUtils.CanBeCutWithVoid(element))
                                    InstanceVoidCutUtils.AddInstanceVoidCut(doc, element, rvtSlottedHole);
                            }
                            return true;
                        });
                    }
                }
            }
            catch (Exception)
            {
                // Could not create the hole
            }

            return rvtSlottedHole;
        }

        /// <summary>
        /// Get IGRExObject from BIMConnect object
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public override IGREXObject GetGTCObject(GREXModel model)
        {
            IGREXObject grexObject = base.GetGTCObject(model);
            if (grexObject != null)
            {
                (grexObject as GREXHole).Length = Length.FeetToMeter();
            }
            return grexObject;
        }

        /// <summary>
        /// Set BIMConnect object from IGRExObject
        /// </summary>
        /// <param name="grexObject">IGREXObject with connection information</param>
        /// <returns></returns>
        public override bool SetFromGTC(IGREXObject grexObject)
        {
            base.SetFromGTC(grexObject);
            GREXHole slottedHole = (GREXHole)grexObject;
            // The base class reads the common fields, so only Length is read here.
            this.Length = slottedHole.Length.MeterToFeet();
            return true;
        }

        /// <summary>
        /// Set data from Advance Steel connection
        /// </summary>
        /// <param name="doc">Revit document</param>
        /// <param name="fo">Advance Steel hole feature</param>
        public override void SetFromAS(Document doc, FeatureObject fo)
        {
            base.SetFromAS(doc, fo);
            SlottedHole slottedHole = (fo as ConnectionHoleFeature).Hole as SlottedHole;
            // The slot length comes from Advance Steel in millimeters.
            this.Length = slottedHole.SlotLength.MMToFeet();
            // CreateHole always builds an Along slot, so a perpendicular slot is stored by turning
            // CS 90 degrees about Z: the new X is the old Y, and the new Y is the old negative X.
            if (slottedHole.SlotDirection == SlottedHole.eDirection.Perpendicular)
            {
                Point3d p; Vector3d x, y, z;
                CS.GetCoordSystem(out p, out x, out y, out z);
                CS.SetCoordSystem(p, y, -x, z);
            }
        }

        protected override Hole CreateHole()
        {
            // Diameter and length are converted from feet to millimeters for the Advance Steel
            // slotted hole.
            return new SlottedHole(this.Diameter.FeetToMM(), this.Length.FeetToMM(), SlottedHole.eDirection.Along);
        }
    }
}
