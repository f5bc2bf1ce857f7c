/*
 * Provides the common state for features: the owner's coordinate system, a Revit reference and an
 * exchange id. SetFromAS derives OwnerCS from the owning beam or plate. It inverts the owner's
 * frame, so OwnerCS maps world coordinates into owner-local ones. Subclasses apply OwnerCS when
 * converting to and from GREX, so it must be set before those calls for owned features.
 */
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.FamilyMapping;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Steel;
using Autodesk.Revit.UI;
using BIMConnect.Utils;
using System;

namespace BIMConnect.Objects.Features
{
    public abstract class RevitFeatureBase : RevitObject
    {
        #region Public enums

        public enum FeatureType
        {
            CutOut,
            CuttingPlane,
            Cope,
            Hole
        }

        #endregion Public enums

        #region Public constructors

        /// <summary>
        /// These defaults stand until SetFromAS or a GREX read fills them: no reference, identity
        /// owner frame and Id -1.
        /// </summary>
        protected RevitFeatureBase()
        {
            Reference = null;
            OwnerCS = Matrix3d.kIdentity;
            Id = -1;
        }

        #endregion Public constructors

        #region Public properties

        public abstract FeatureType FeatType { get; }

        public Matrix3d OwnerCS { get; set; }

        public Reference Reference { get; set; }

        public int Id { get; set; }

        #endregion Public properties

        #region Public methods

        /// <summary>
        /// Fails only for a null adapter; the base adds no parameters.
        /// </summary>
        public virtual bool CalculateAdditionalParameters<T>(FeatureAdapter<T> adapter) where T : class
        {
            if (adapter == null)
                return false;

            return true;
        }



        public override bool SetFromRevit(Autodesk.Revit.DB.Document doc, Reference reference)
        {
            return base.SetFromRevit(doc, reference);
        }


        public virtual void SetFromAS(Autodesk.Revit.DB.Document doc, FeatureObject fo)
        {
            var owner = fo.GetOwner();
            // A feature without an owner returns here, before Reference and JointTransferID are
            // set.
            if (owner == null)
                return;
            if (owner is Beam)
            {
                var beam = owner as Beam;
                // The beam frame takes Z from PhysCSStart and X from start to end. Y is Z cross X,
                // and X is then recomputed as Y cross Z, so X stays perpendicular to Z even if the
                // beam axis is not.
                var zDir = beam.PhysCSStart.GetZ().Normalize();
                var origin = beam.GetPointAtStart();
                var xDir = beam.GetPointAtEnd().Subtract(origin).Normalize();
                var yDir = zDir.CrossProduct(xDir);
                xDir = yDir.CrossProduct(zDir);
                var cs = new Matrix3d();
                // Only the origin needs the millimetre-to-feet conversion; the directions have no
                // unit.
                OwnerCS = cs.SetCoordSystem(origin.MMToFeet(), xDir, yDir, zDir).GetInverse();
            }
            else if (owner is Plate)
            {
                var plate = owner as Plate;
                // For a folded plate, only the main fold defines the frame.
                if (plate is FoldedPlate)
                {
                    plate = (plate as FoldedPlate).MainFold;
                }
                var outerContour = plate.GetOuterContour(new Matrix3d(), false, true, Autodesk.AdvanceSteel.Modeler.BodyContext.eBodyContext.kNormal);
                // Unlike the beam branch, the unit conversion comes after the inversion here.
                OwnerCS = RevitGeometryUtils.GetCS(outerContour).GetInverse().MMToFeet();
            }
            // The Revit reference is found through the feature's unique id.
            Reference = SteelElementProperties.GetReference(doc, fo.GetUniqueId());

            JointTransferID = fo.Role;
        }

        public abstract Element CreateToRevit(UIApplication app, Element element);
        #endregion Public methods
    }
}
