/*
 * Wraps a GREXBeam so the generic feature manager can read and attach its cut-outs and holes, set
 * its cut-backs and get its frame. Index reads check the index against the count and return null
 * when it is out of range. Null cut-outs or holes are ignored on add.
 */
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.AdvanceSteel.Geometry;
using BIMConnect.Utils;

namespace BIMConnect.Objects.Features
{
    public class BeamAdapter : FeatureAdapter<GREXBeam>
    {
        public BeamAdapter(GREXBeam item) : base(item)
        {
        }

        /// <summary>
        /// Write-only; FeaturesManager sets it from an exported cutting plane whose IsOnStart is
        /// false.
        /// </summary>
        public override double CutBackEnd
        {
            set => _item.CutBackEnd = value;
        }

        public override double CutBackStart
        {
            set => _item.CutBackStart = value;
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
        /// The frame comes from the beam's physical start CS, and holes reuse this same frame.
        /// </summary>
        public override Matrix3d GetCS()
        {
            return _item.GetMatPhysCSStart();
        }

        public override Matrix3d GetOwnerCSHole()
        {
            return GetCS();
        }
    }
}
