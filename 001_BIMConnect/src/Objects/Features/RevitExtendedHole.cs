/*
 * Extends the round-hole model with Alpha_e, head diameter, sunk depth and a tapping flag, and
 * carries them across three representations. Every converter first lets RevitHole handle the
 * shared hole data and then adds these four values. Lengths are in metres for GREX, millimetres
 * for Advance Steel and feet on this object. Alpha_e passes through unconverted in every
 * direction. CreateHole turns HoleType into the matching extended Advance Steel hole kind and
 * fills it. FamilyName is empty and CreateToRevit returns null, so nothing is placed in Revit.
 */
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.AdvanceSteel.Connection;
using Autodesk.AdvanceSteel.Contours;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modeler.BodyContext;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BIMConnect.Utils;
using System;

namespace BIMConnect.Objects.Features
{
    public class RevitExtendedHole : RevitHole
    {
        #region Public Constructors

        public RevitExtendedHole()
        {
            Alpha_e = 0;
            HeadDiameter = 0;
            SunkDepth = 0;
            IsTappingRight = false;
        }

        #endregion Public Constructors

        #region Public Properties
        public override string FamilyName => "";

        public double Alpha_e { get; set; }

        public double HeadDiameter { get; set; }

        public double SunkDepth { get; set; }

        public bool IsTappingRight { get; set; }

        #endregion Public Properties

        #region Public Methods

        public override IGREXObject GetGTCObject(GREXModel model)
        {
            IGREXObject grexObject = base.GetGTCObject(model);
            // If the base produced no object, none of the extra values are written and null is
            // returned. Otherwise the object is treated as a GREXHole.
            if (grexObject != null)
            {          
                (grexObject as GREXHole).Alpha = Alpha_e;
                (grexObject as GREXHole).HeadDiameter = HeadDiameter.FeetToMeter();
                (grexObject as GREXHole).SunkDepth = SunkDepth.FeetToMeter();
                (grexObject as GREXHole).Tapping = Convert.ToInt32(IsTappingRight);               
            }    
       
            return grexObject;
        }

        public override bool SetFromGTC(IGREXObject grexObject)
        {
            base.SetFromGTC(grexObject);
            GREXHole grexHole = grexObject as GREXHole;
            Alpha_e = grexHole.Alpha;
            HeadDiameter = grexHole.HeadDiameter.MeterToFeet();
            SunkDepth = grexHole.SunkDepth.MeterToFeet();
            // Any nonzero Tapping value reads back as true.
            IsTappingRight = Convert.ToBoolean(grexHole.Tapping);
            return true;
        }

        public override void SetFromAS(Document doc, FeatureObject fo)
        {
            base.SetFromAS(doc, fo);
            // This expects fo to be a ConnectionHoleFeature whose Hole is an ExtendedHole. The
            // lengths are converted from millimetres to feet.
            var hole = ((fo as ConnectionHoleFeature).Hole as ExtendedHole);
            this.Alpha_e = hole.Alpha_e;
            this.SunkDepth = hole.SunkDepth.MMToFeet();
            this.HeadDiameter = hole.HeadDiameter.MMToFeet();
            this.IsTappingRight = hole.IsTappingRight;
        }

        public override Element CreateToRevit(UIApplication app, Element element)
        {
            return null;
        }

        #endregion Public Methods

        #region Protected methods

        /// <summary>
        /// Only the seven HoleType values listed below produce a hole. Any other value leaves hole
        /// null, and null is returned without setting any values.
        /// </summary>
        protected override Hole CreateHole()
        {
            ExtendedHole hole = null;
            switch (HoleType)
            {
                // A plain blind hole maps to the extended blind kind, kBlindextHole.
                case eHoleType.kBlindHole:
                    hole = new ExtendedHole(Hole.eHoleType.kBlindextHole);
                    break;

                case eHoleType.kTaperedHole:
                    hole = new ExtendedHole(Hole.eHoleType.kExtTaperedHole);
                    break;

                case eHoleType.kSquareHole:
                    hole = new ExtendedHole(Hole.eHoleType.kExtSquareHole);
                    break;

                case eHoleType.kRoundHole:
                    hole = new ExtendedHole(Hole.eHoleType.kExtRoundHole);
                    break;

                case eHoleType.kTaperedSunkHole:
                    hole = new ExtendedHole(Hole.eHoleType.kExtTaperedSunkHole);
                    break;

                case eHoleType.kRoundSunkHole:
                    hole = new ExtendedHole(Hole.eHoleType.kExtRoundSunkHole);
                    break;
                case eHoleType.kSquareSunkHole:
                    hole = new ExtendedHole(Hole.eHoleType.kExtSquareSunkHole);
                    break;
            }
            if (hole != null)
            {
                hole.Alpha_e = this.Alpha_e;
                // Lengths go from feet to millimetres, for example a Diameter of 0.0656 ft becomes
                // about 20 mm.
                hole.Diameter =this.Diameter.FeetToMM();
                hole.HeadDiameter = this.HeadDiameter.FeetToMM();
                hole.IsTappingRight = this.IsTappingRight;
                hole.SunkDepth = this.SunkDepth.FeetToMM();
            }

            return hole;
        }

        #endregion Protected methods
    }
}
