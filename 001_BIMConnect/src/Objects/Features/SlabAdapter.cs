/*
 * Exposes a GREX slab through the common feature-adapter interface. Cut-outs and holes are passed
 * straight to the slab, and null items are ignored. Cut-back values have no effect, and the slab's
 * coordinate system is reported as identity. The hole owner system is taken from the slab outline
 * after it is shifted by the slab offset along its normal.
 */
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.AdvanceSteel.Geometry;
using BIMConnect.Utils;

namespace BIMConnect.Objects.Features
{
    public class SlabAdapter : FeatureAdapter<GREXSlab>
    {
        public SlabAdapter(GREXSlab item) : base(item) { }
        public override double CutBackEnd { set { } }
        public override double CutBackStart { set { } }
        public override int FeaturesCount { get { return _item.NbOfCutOuts; } }
        public override int HolesCount { get { return _item.NbOfHoles; } }
        public override void AddCutOut(IGREXCutOut cutOut) { if (cutOut != null) { _item.AddCutOut(cutOut); } }
        public override void AddHole(GREXHole hole) { if (hole != null) { _item.AddHole(hole); } }
        /// <summary>
        /// An index below zero or at or past the count returns null instead of reading the slab.
        /// </summary>
        public override IGREXCutOut GetCutOut(int index) { return ((index < 0) || (index >= FeaturesCount)) ? null : _item.CutOut[index]; }
        public override GREXHole GetHole(int index) { return ((index < 0) || (index >= HolesCount)) ? null : _item.Hole[index]; }
        public override Matrix3d GetCS() { return Matrix3d.kIdentity; }
        /// <summary>
        /// Example: with Offset 0.2 and normal (0,0,1), the outline moves 0.2 along Z before its
        /// coordinate system is returned.
        /// </summary>
        public override Matrix3d GetOwnerCSHole()
        {
            var offset = _item.Offset;
            var polyline = _item.ToPolyline();
            ADVANCEEXCHANGEMODELLib16.GREXDirection normal = _item.Normal;
            var dir = normal.ToVector3d();
            polyline.TransformBy(Matrix3d.GetTranslation(offset * dir));
            return polyline.GetCS();
        }
    }
}
