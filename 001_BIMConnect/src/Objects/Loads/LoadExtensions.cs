using System.Collections.Generic;
using System.Linq;
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BIMConnect.Utils;

namespace BIMConnect.Objects.Loads
{
    /// <summary>
    /// The conversions of loads between the host and the exchange model. The host keeps forces in kg·ft/s² and
    /// moments in kg·ft²/s², per foot on lines and per square foot on areas; the exchange model keeps newtons and
    /// metres.
    /// </summary>
    public static class LoadExtensions
    {
        private const double Foot = 0.3048;

        public static XYZ FeetToMeter(this XYZ value) => ExtensionMethods.FeetToMeter(value);
        public static XYZ MeterToFeet(this XYZ value) => ExtensionMethods.MeterToFeet(value);
        public static GREXGeometryPoint ToGeometryPoint(this XYZ point) => ExtensionMethods.ToGeometryPoint(point);
        public static XYZ ToXYZ(this GREXGeometryPoint point) => ExtensionMethods.ToXYZ(point);

        public static void FeetToMeterP(this GREXGeometryTorsor torsor, XYZ force, XYZ moment) => SetTorsor(torsor, force * Foot, moment * (Foot * Foot));
        public static void FeetToMeterL(this GREXGeometryTorsor torsor, XYZ force, XYZ moment) => SetTorsor(torsor, force, moment * Foot);
        public static void FeetToMeterA(this GREXGeometryTorsor torsor, XYZ force, XYZ moment) => SetTorsor(torsor, force / Foot, moment);

        public static void MeterToFeetP(this GREXGeometryTorsor torsor, out XYZ force, out XYZ moment) => GetTorsor(torsor, 1.0 / Foot, 1.0 / (Foot * Foot), out force, out moment);
        public static void MeterToFeetL(this GREXGeometryTorsor torsor, out XYZ force, out XYZ moment) => GetTorsor(torsor, 1.0, 1.0 / Foot, out force, out moment);
        public static void MeterToFeetA(this GREXGeometryTorsor torsor, out XYZ force, out XYZ moment) => GetTorsor(torsor, Foot, 1.0, out force, out moment);

        /// <summary>The curves of the load's geometry: only the bounded ones when boundOnly is set.</summary>
        public static List<Curve> GetCurves(this AreaLoad load, Options options, bool boundOnly)
        {
            return (load.get_Geometry(options) ?? Enumerable.Empty<GeometryObject>()).OfType<Curve>().Where(c => !boundOnly || c.IsBound).ToList();
        }

        private static void SetTorsor(GREXGeometryTorsor torsor, XYZ force, XYZ moment)
        {
            // An area load carries no moments: its torsors get zero ones.
            moment = moment ?? XYZ.Zero;
            torsor.Fx = force.X;
            torsor.Fy = force.Y;
            torsor.Fz = force.Z;
            torsor.Mx = moment.X;
            torsor.My = moment.Y;
            torsor.Mz = moment.Z;
        }

        private static void GetTorsor(GREXGeometryTorsor torsor, double forceFactor, double momentFactor, out XYZ force, out XYZ moment)
        {
            force = new XYZ(torsor.Fx, torsor.Fy, torsor.Fz) * forceFactor;
            moment = new XYZ(torsor.Mx, torsor.My, torsor.Mz) * momentFactor;
        }
    }
}
