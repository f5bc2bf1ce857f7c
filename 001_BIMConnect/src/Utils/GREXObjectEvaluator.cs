using ADVANCEEXCHANGEMODELLib16;

namespace BIMConnect.Utils
{
    /// <summary>
    /// Ranks exchange objects in the order they must be created, every rank inside (-1, 100): grids first, then
    /// walls, then members, plates, slabs and isolated footings, continuous footings (they find their wall), loads
    /// and supports, then bolts, anchors and welds, and joints last (they find the parts they link).
    /// </summary>
    public class GREXObjectEvaluator : IPriorityEvaluator<double, IGREXObject>
    {
        public double GetPriority(IGREXObject item)
        {
            if (item is GREXGrid)
                return 0;
            if (item is GREXWall)
                return 1;
            if (item is GREXFootingC)
                return 3;
            if (item is GREXLoad)
                return 4;
            if (item is GREXBoltPattern || item is GREXAnchorPattern || item is GREXWeld)
                return 5;
            if (item is GREXJoint)
                return 6;
            return 2;
        }
    }
}
