/*
 * Carries a cutting plane feature between Advance Steel beam shortenings, the GREX exchange model
 * and this object. SetFromAS reads the plane normal, end flag, origin and insertion length from a
 * beam shortening, converting millimetres to feet. GetGTCObject builds a frame from Origin and
 * Normal through GetCS, then maps it through OwnerCS in metres. SetFromGTC reverses those steps to
 * recover Origin and Normal. Only the frame is written beyond SetInfo, so Distance and IsOnStart
 * are set from Advance Steel only. OwnerCS keeps the identity from the base constructor unless
 * SetFromAS found an owner.
 */
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.FamilyMapping;
using Autodesk.Revit.DB;
using BIMConnect.Utils;
using System.Windows.Forms;

namespace BIMConnect.Objects.Features
{
    public class RevitCuttingPlane : RevitFeatureBase
    {
        public RevitCuttingPlane()
        {
            Origin = Autodesk.AdvanceSteel.Geometry.Point3d.kOrigin;
            Normal = Autodesk.AdvanceSteel.Geometry.Vector3d.kIdentity;
            Distance = 0;
            IsOnStart = false;
        }

        public RevitCuttingPlane(Point3d origin, Vector3d normal, double distance,
            bool isOnStart)
        {
            Origin = origin;
            Normal = normal;
            Distance = distance;
            IsOnStart = isOnStart;
        }

        public Point3d Origin { get; set; }
        public Vector3d Normal { get; set; }
        public double Distance { get; set; }
        public bool IsOnStart { get; set; }

        public override FeatureType FeatType => FeatureType.CuttingPlane;

        public override SyncObjectType SyncType => SyncObjectType.CuttingPlane;

        public override IGREXObject GetGTCObject(GREXModel model)
        {
            GREXCuttingPlane grexData = new GREXCuttingPlaneClass();
            SetInfo(grexData);

            // Both matrices are converted to metres before combining, so the feature frame and the
            // owner frame are in the same unit when multiplied.
            var cs = GetCS().FeetToMeter().TransformBy(OwnerCS.FeetToMeter());
            grexData.CoordinateSystem = cs.ToCoordinateSystem();

            return grexData;
        }

        public override bool SetFromGTC(IGREXObject grexObject)
        {
            base.SetFromGTC(grexObject);

            GREXCuttingPlane grexData = grexObject as GREXCuttingPlane;

            // The steps run in reverse order: metres go back to feet first, because OwnerCS itself
            // is held in feet.
            var transform = grexData.CoordinateSystem.ToMatrix3d().MeterToFeet().TransformBy(OwnerCS);
            Origin = transform.GetOrigin();
            // GetCS puts Normal on the Z axis, so the Z column of the frame gives the normal back.
            Normal = transform.GetZ().Normalize();
            Id = grexData.ID;
            return true;
        }

        public override void SetFromAS(Autodesk.Revit.DB.Document doc, FeatureObject fo)
        {
            base.SetFromAS(doc, fo);

            BeamShortening asBeamShortening = fo as BeamShortening;
            // Without a beam the properties keep whatever the base call and the constructor left.
            if (asBeamShortening.GetBeam() == null) return;

            // The normal is the Z axis of the shortening's Mat2WCS, negated.
            Normal = asBeamShortening.Recipe.Mat2WCS.GetZ().Negate();
            // IsOnStart is true only when the shortened end is kStart.
            IsOnStart = asBeamShortening.End == Beam.eEnd.kStart;
            Origin = asBeamShortening.CS.GetOrigin().MMToFeet();
            Distance = asBeamShortening.InsLength.MMToFeet();
        }

        /// <summary>
        /// Builds a right-handed frame with Z along Normal, X from GetPerpVector and Y as Z cross
        /// X. Only Origin and the Z direction carry meaning, because X is whatever perpendicular
        /// GetPerpVector returns.
        /// </summary>
        public Matrix3d GetCS()
        {
            Vector3d zDir = new Vector3d(Normal);
            Vector3d xDir = zDir.GetPerpVector();
            Vector3d yDir = zDir.CrossProduct(xDir);

            Matrix3d cs = new Matrix3d();
            return cs.SetCoordSystem(Origin, xDir, yDir, zDir);
        }

        /// <summary>
        /// Creates nothing in Revit and always returns null.
        /// </summary>
        public override Element CreateToRevit(Autodesk.Revit.UI.UIApplication app, Element element)
        {
            return null;
        }
    }
}
