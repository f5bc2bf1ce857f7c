/*
 * Defines what FeaturesManager needs from an exchange object of type T: reading and writing
 * cut-outs and holes, setting cut-backs and getting coordinate systems. There is one subclass for
 * each object kind.
 */
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.AdvanceSteel.Geometry;

namespace BIMConnect.Objects.Features
{
    public abstract class FeatureAdapter<T> where T : class
    {
        protected T _item;

        protected FeatureAdapter(T item)
        {
            _item = item;
        }

        public abstract double CutBackStart { set; }
        public abstract double CutBackEnd { set; }
        public abstract int HolesCount { get; }
        public abstract int FeaturesCount { get; }
        public abstract IGREXCutOut GetCutOut(int index);
        public abstract GREXHole GetHole(int index);
        public abstract void AddCutOut(IGREXCutOut cutOut);
        public abstract void AddHole(GREXHole hole);
        public abstract Matrix3d GetCS();
        /// <summary>
        /// The frame given to holes; it may differ from GetCS, as WallAdapter shows.
        /// </summary>
        public abstract Matrix3d GetOwnerCSHole();
        public T GetItem()
        {
            return _item;
        }
    }
}
