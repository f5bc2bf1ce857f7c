/*
 * Wraps a GREXPlate for the feature manager: cut-outs and holes are read by index with a range
 * check and added only when non-null. Plates take no cut-backs, so both setters discard the value
 * and a cutting plane's distance is lost on export.
 */
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.AdvanceSteel.Geometry;
using BIMConnect.Utils;

namespace BIMConnect.Objects.Features
{
    public class PlateAdapter : FeatureAdapter<GREXPlate>
    {
        public PlateAdapter(GREXPlate item) : base(item)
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
        /// The frame comes from the plate outline moved along its normal by the offset. An offset
        /// of 5 with normal (0,0,1) shifts the outline 5 along Z before GetCS.
        /// </summary>
        public override Matrix3d GetCS()
        {
            var offset = _item.Offset;
            var polyline = _item.ToPolyline();
            var normal = _item.Normal.ToVector3d();
            polyline.TransformBy(Matrix3d.GetTranslation(offset * normal));
            return polyline.GetCS();
        }

        /// <summary>
        /// Holes share the same offset outline frame.
        /// </summary>
        public override Matrix3d GetOwnerCSHole()
        {
            return GetCS();
        }
    }
}
