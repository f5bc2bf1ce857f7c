/*
 * Represents a beam cope (a notch) that converts between an Advance Steel BeamNotch and the GREX
 * exchange cope. The coordinate system and radius are kept in feet. Values are read from
 * millimetres on the Advance Steel side and converted to and from metres on the GREX side. Export
 * and import also permute the coordinate axes, and each composes the system with the owner's
 * coordinate system.
 */
using System.Xml.Serialization;
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.FamilyMapping;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BIMConnect.Utils;

namespace BIMConnect.Objects.Features
{
    public class RevitCope : RevitFeatureBase
    {
        private bool _isConcrete;
        public RevitCope()
        {
            CS = Matrix3d.kIdentity;
            Radius = 0d;
            _isConcrete = false;
        }
        public override FeatureType FeatType
        {
            get { return FeatureType.Cope; }
        }
        public override SyncObjectType SyncType
        {
            get { return SyncObjectType.Cope; }
        }

        public Matrix3d CS { get; set; }
        public double Radius { get; set; }


        /// <summary>
        /// Converts the system to metres and, unless _isConcrete is set, composes it with the owner
        /// system. The axes are then remapped to X = y×x, Y = y and Z = x. Example: x=(1,0,0) and
        /// y=(0,1,0) give X=(0,0,-1), Y=(0,1,0) and Z=(1,0,0).
        /// </summary>
        public override IGREXObject GetGTCObject(GREXModel model)
        {
            GREXCope cope = new GREXCopeClass();
            SetInfo(cope);
            Matrix3d m3d = CS.FeetToMeter();
            if (!_isConcrete)
                m3d = m3d.TransformBy(OwnerCS.FeetToMeter());

            m3d.GetCoordSystem(out var origin, out var xAxis, out var yAxis, out var zAxis);
            m3d.SetCoordSystem(origin, yAxis.CrossProduct(xAxis), yAxis, xAxis);
            cope.CoordinateSystem = m3d.ToCoordinateSystem();
            cope.Radius = Radius.FeetToMeter();
            return cope;
        }

        /// <summary>
        /// Reverses the export axis remapping with X = z, Y = y and Z = -x. The example above gives
        /// back (1,0,0), (0,1,0) and (0,0,1). The result is then composed with OwnerCS, the radius
        /// is converted to feet, and the GREX ID is copied.
        /// </summary>
        public override bool SetFromGTC(IGREXObject grexObject)
        {
            base.SetFromGTC(grexObject);
            GREXCope cope = grexObject as GREXCope;
            Matrix3d m3d = cope.CoordinateSystem.ToMatrix3d().MeterToFeet();
            m3d.GetCoordSystem(out var origin, out var xAxis, out var yAxis, out var zAxis);
            m3d.SetCoordSystem(origin, zAxis, yAxis, -xAxis);
            CS = m3d.TransformBy(OwnerCS);
            Radius = cope.Radius.MeterToFeet();
            Id = cope.ID;
            return true;
        }


        /// <summary>
        /// The sign of the radius records which corner is rounded: negative for a bottom notch
        /// corner, positive for a top one, and 0 for any other corner type. For example, a 20 mm
        /// bottom corner is stored as -20 mm converted to feet.
        /// </summary>
        public override void SetFromAS(Document doc, FeatureObject fo)
        {
            base.SetFromAS(doc, fo);
            BeamNotch bn = fo as BeamNotch;
            double radius = 0;
            if (bn.CornerType == BeamNotch.eBeamNotchCornerType.kCornerTypeNotchBottom)
            {
                radius = -bn.CornerRadius;
            }
            else if (bn.CornerType == BeamNotch.eBeamNotchCornerType.kCornerTypeNotchTop)
            {
                radius = bn.CornerRadius;
            }
            CS = bn.CS.MMToFeet();
            Radius = radius.MMToFeet();
        }

        public override Element CreateToRevit(UIApplication app, Element element)
        {
            return null;
        }
    }
}
