using ADVANCEEXCHANGEMODELLib16;
using Autodesk.AdvanceSteel.Geometry;
using BIMConnect.Utils;

namespace BIMConnect.Objects.Features
{
    /// <summary>
    /// Slab adapter over the exchange slab; slabs carry no cut-backs and no own coordinate system,
    /// so those members are inert.
    /// </summary>
    public class SlabAdapter : FeatureAdapter<GREXSlab>
    {
        public SlabAdapter(GREXSlab item) : base(item) { }
        public override double CutBackEnd { set { } }
        public override double CutBackStart { set { } }
        public override int FeaturesCount { get { return ((IGREXSlab)_item).NbOfCutOuts; } }
        public override int HolesCount { get { return ((IGREXSlab)_item).NbOfHoles; } }
        public override void AddCutOut(IGREXCutOut cutOut) { if (cutOut != null) { ((IGREXSlab)_item).AddCutOut(cutOut); } }
        public override void AddHole(GREXHole hole) { if (hole != null) { ((IGREXSlab)_item).AddHole(hole); } }
        /// <summary>
        /// Out-of-range indices give null instead of reaching the COM indexer.
        /// </summary>
        public override IGREXCutOut GetCutOut(int index) { return ((index < 0) || (index >= FeaturesCount)) ? null : ((IGREXSlab)_item).CutOut[index]; }
        public override GREXHole GetHole(int index) { return ((index < 0) || (index >= HolesCount)) ? null : ((IGREXSlab)_item).Hole[index]; }
        public override Matrix3d GetCS() { return Matrix3d.kIdentity; }
        /// <summary>
        /// Holes are placed on the slab outline shifted along its normal by the slab offset, so the
        /// hole system sits on the offset surface rather than the reference surface.
        /// </summary>
        public override Matrix3d GetOwnerCSHole()
        {
            var offset = ((IGREXSlab)_item).Offset;
            var polyline = (((IGREXSurface)_item).ToPolyline());
            ADVANCEEXCHANGEMODELLib16.GREXDirection normal = ((IGREXSlab)_item).Normal;
            var dir = normal.ToVector3d();
            polyline.TransformBy(Matrix3d.GetTranslation(offset * dir));
            var cs = polyline.GetCS();
            return cs;
        }
    }
}
