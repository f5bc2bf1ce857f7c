using ADVANCEEXCHANGEMODELLib16;
using Autodesk.AdvanceSteel.Geometry;
using BIMConnect.Objects.Features;

namespace BIMConnect.Objects
{
    /// <summary>
    /// What straight and cylindrical walls share: the contour on the wall's centre surface (in feet), the end points
    /// of its location line, the thickness, the name and role, and the features.
    /// </summary>
    public abstract class RevitWall : RevitObject
    {
        protected FeaturesManager<GREXWall> _featManager = new FeaturesManager<GREXWall>();

        public Polyline3d Contour { get; set; } = new Polyline3d();

        public Point3d StartPoint { get; set; } = new Point3d();

        public Point3d EndPoint { get; set; } = new Point3d();

        public double Thickness { get; set; }

        public string Name { get; set; } = string.Empty;

        public string Role { get; set; } = string.Empty;
    }
}
