/*
 * Wraps a GREXWall for the feature manager, with range-checked index reads and adds that ignore
 * null for cut-outs and holes. Walls take no cut-backs, so both setters discard the value.
 */
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.AdvanceSteel.Geometry;
using BIMConnect.Utils;

namespace BIMConnect.Objects.Features
{
    public class WallAdapter : FeatureAdapter<GREXWall>
    {
        public WallAdapter(GREXWall item) : base(item)
        {
        }

        public override double CutBackEnd
        {
            set { /*NA*/ }
        }

        public override double CutBackStart
        {
            set { /*NA*/ }
        }

        public override int FeaturesCount => _item.NbOfCutOuts;
        public override int HolesCount => _item.NbOfHoles;

        public override void AddCutOut(IGREXCutOut cutOut)
        {
            if (cutOut == null) return;

            _item.AddCutOut(cutOut);
        }

        public override void AddHole(GREXHole hole)
        {
            if (hole == null) return;

            _item.AddHole(hole);
        }

        public override IGREXCutOut GetCutOut(int index)
        {
            if (index < 0 || index >= FeaturesCount) return null;

            return _item.get_CutOut(index);
        }

        public override GREXHole GetHole(int index)
        {
            if (index < 0 || index >= HolesCount) return null;

            return _item.get_Hole(index);
        }

        /// <summary>
        /// Identity frame: wall cut-outs are read in the exchange model's own coordinates, not
        /// relative to the wall.
        /// </summary>
        public override Matrix3d GetCS()
        {
            return Matrix3d.kIdentity;
        }

        /// <summary>
        /// Only holes get a frame tied to the wall: the outline moved along its normal by the
        /// offset. An offset of 0.1 with normal (1,0,0) shifts it 0.1 along X.
        /// </summary>
        public override Matrix3d GetOwnerCSHole()
        {
            var offset = _item.Offset;
            var polyline = _item.ToPolyline();
            var normal = _item.Normal.ToVector3d();
            polyline.TransformBy(Matrix3d.GetTranslation(offset * normal));
            return polyline.GetCS();
        }
    }
}
