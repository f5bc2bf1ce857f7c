/*
 * Places round-hole features in Revit as instances of the AS_EXT_ROUND_HOLE family, loaded from
 * the template directory. CreateToRevit sizes Depth from the host wall or floor thickness. It then
 * places one instance per location, oriented along the Z axis of CS, sets the instance's Diameter
 * and Depth, and cuts the host with it where Revit allows. Each placement commits in its own
 * transaction. CreateHole gives Advance Steel a plain hole sized in millimetres.
 */
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.FamilyMapping;
using Autodesk.FamilyMapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BIMConnect.Utils;
using System;

namespace BIMConnect.Objects.Features
{
    public class RevitRoundHole : RevitHole
    {
        #region Public constructors

        public RevitRoundHole() : base()
        {
            // Marks this as a round hole so the shared hole logic treats it accordingly.
            HoleType = eHoleType.kRoundHole;
        }

        #endregion Public constructors

        #region Public properties
        public override string FamilyName => "AS_EXT_ROUND_HOLE";


        #endregion Public properties

        #region Public methods

        public override Element CreateToRevit(UIApplication app, Element element)
        {
            // Without a host element nothing is placed.
            if (element == null)
                return null;

            Document doc = app.getActiveDocument();

            if (element is HostObject)
            {
                double wallThickness = 0.0;
                if (element is Wall)
                    wallThickness = (element as Wall).WallType.get_Parameter(BuiltInParameter.WALL_ATTR_WIDTH_PARAM).GetParameterValue<double>();
                else if (element is Floor)
                    wallThickness = (element as Floor).FloorType.get_Parameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM).GetParameterValue<double>();

                // Depth exceeds the host thickness by 0.05 ft on each side, for example a 0.5 ft
                // wall gives 0.6 ft. Other host objects get 0.1 ft.
                this.Depth = 0.05 + wallThickness + 0.05;
            }

            FamilyInstance rvtRoundHole = null;
            try
            {
                // The family file path is the template directory plus the family name plus ".rfa".
                string familyPath = FamilyTemplates.GetDirectory(app) + FamilyName + ".rfa";

                FamilySymbol symbol = RevitFamily.LoadFamily(doc, familyPath, this.FamilyName);
                if (symbol != null)
                {
                    // A family symbol must be active before NewFamilyInstance can use it.
                    if (!symbol.IsActive)
                        symbol.Activate();

                    foreach (var location in this.Locations)
                    {
                        // A copy is placed, so the stored location stays relative to CS.
                        var locationPoint = new Point3d(location);
                        if (this.CS != null)
                        {
                            // The location is moved into world coordinates by CS and then shifted
                            // 0.05 ft along the CS Z axis.
                            locationPoint.TransformBy(this.CS);
                            locationPoint.TransformBy(Matrix3d.GetTranslation(this.CS.GetZ() * 0.05));
                        }

                        TransactionManager.StartAndCommit(doc, BIMConnectResManager.GetString("R116"), () =>
                        {
                            rvtRoundHole = doc.Create.NewFamilyInstance(locationPoint.ToXYZ(), symbol, this.CS.GetZ().ToXYZ(), null, StructuralType.NonStructural);

                            if (rvtRoundHole != null)
                            {
                                // Parameters are looked up by the property names Diameter and
                                // Depth, so the family must define parameters with exactly those
                                // names.
                                rvtRoundHole.LookupParameter(PropertyUtils.GetPropertyName<RevitRoundHole>(this, x => x.Diameter)).Set(this.Diameter);
                                rvtRoundHole.LookupParameter(PropertyUtils.GetPropertyName<RevitRoundHole>(this, x => x.Depth)).Set(this.Depth);
                                // Regenerating applies the new sizes before the host is cut.
                                doc.Regenerate();

                                if (InstanceVoidCutUtils.CanBeCutWithVoid(element))
                                {
                                    InstanceVoidCutUtils.AddInstanceVoidCut(doc, element, rvtRoundHole);
                                }
                            }
                            return true;
                        }
                        );
                    }
                }
            }
            catch (Exception ex)
            {
            }

            // Returns the last instance created, or null. An exception ends placement and returns
            // whatever was created before it.
            return rvtRoundHole;
        }

        #endregion Public methods

        #region Protected methods

        public override void SetFromAS(Document doc, FeatureObject fo)
        {
            base.SetFromAS(doc, fo);
        }

        protected override Hole CreateHole()
        {
            // The Advance Steel hole takes only the diameter, converted from feet to millimetres.
            return new Hole(this.Diameter.FeetToMM());
        }

        #endregion Protected methods
    }
}
