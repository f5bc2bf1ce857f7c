using System.Collections.Generic;
using Autodesk.AdvanceSteel.Geometry;

namespace BIMConnect.Utils
{
    /// <summary>
    /// Orders points along a direction: by the projection of their position onto it, the point
    /// furthest back first. Points level along the direction compare equal.
    /// </summary>
    public class IPoint3dComparer : IComparer<Point3d>
    {
        private readonly Vector3d _direction;

        public IPoint3dComparer(Vector3d direction)
        {
            _direction = new Vector3d(direction);
        }

        public int Compare(Point3d first, Point3d second)
        {
            if (first == null || second == null)
                return first == null ? (second == null ? 0 : -1) : 1;
            return Position(first).CompareTo(Position(second));
        }

        private double Position(Point3d point)
        {
            return point.Subtract(Point3d.kOrigin).DotProduct(_direction);
        }
    }
}
