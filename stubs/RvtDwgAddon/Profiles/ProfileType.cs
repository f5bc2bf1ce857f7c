// Stand-in for the steel modeler's profile library (Autodesk.AdvanceSteel.Profiles): the profile of a member.
// A plain stand-in: it keeps its names and, when known, its cross-section outline; the faces it reports are
// computed from that outline.
using System;
using System.Linq;
using Autodesk.AdvanceSteel.Geometry;

namespace Autodesk.AdvanceSteel.Profiles
{
    /// <summary>
    /// A profile named "section#@§@#class"; the outline (when known) lies in the section plane
    /// (X, Y) of the member, in millimeters.
    /// </summary>
    public class ProfileType
    {
        public enum eProfType
        {
            kProfUnknown,
            kProfUnfolding1Simple
        }

        internal const string NameSeparator = "#@§@#";

        private readonly Polyline3d outline;

        internal ProfileType(string internalName, Polyline3d outline)
            : this(internalName, outline, eProfType.kProfUnknown)
        {
        }

        internal ProfileType(string internalName, Polyline3d outline, eProfType type)
        {
            InternalName = internalName;
            this.outline = outline == null ? null : new Polyline3d(outline);
            Type = (int)type;
            string[] parts = internalName.Split(new[] { NameSeparator }, StringSplitOptions.None);
            SectionClass = parts[0];
            RunName = parts.Length > 1 ? parts[1] : string.Empty;
        }

        public string InternalName { get; }

        /// <summary>
        /// The profile kind, as the number of an eProfType.
        /// </summary>
        public int Type { get; }

        /// <summary>
        /// Profiles of the stand-in are never built from a rule.
        /// </summary>
        public bool IsDynamic => false;

        public string RunName { get; }

        private string SectionClass { get; }

        /// <summary>
        /// The section class and class name, both the section part of the internal name.
        /// </summary>
        public void GetSectionClass(out string sectionClass, out string className)
        {
            sectionClass = SectionClass;
            className = SectionClass;
        }

        /// <summary>
        /// The coordinate system of the profile face hit from the point along the direction, both
        /// given in member coordinates (Z along the member): origin at the hit point, Z the outward
        /// face normal, X along the member. Without an outline, or when nothing is hit, the face is
        /// the plane through the point facing against the direction.
        /// </summary>
        public Matrix3d GetFaceCSAtPoint(Point3d point, Vector3d direction, bool hullSection, bool onMinAngleSide)
        {
            Vector3d d = new Vector3d(direction).Normalize();
            Vector3d flat = new Vector3d(d.x, d.y, 0.0);
            if (outline != null && outline.IsValid && !flat.IsZeroLength() && !outline.Normal.IsZeroLength())
            {
                var closed = new Polyline3d(outline) { IsClosed = true };
                closed.GetCurves(out Curve3d[] curves);
                var start = new Point3d(point.x, point.y, 0.0);
                var ray = new LineSeg3d(start, start + new Vector3d(flat).Normalize() * 1e9);
                var tol = new Tol(1e-6, 1e-6);
                Curve3d hitCurve = null;
                Point3d hitPoint = null;
                foreach (Curve3d curve in curves)
                {
                    if (!curve.IntersectWith(ray, out Point3d[] found, tol))
                    {
                        continue;
                    }
                    foreach (Point3d candidate in found.Where(f => f.DistanceTo(start) > 1e-9))
                    {
                        if (hitPoint == null || candidate.DistanceTo(start) < hitPoint.DistanceTo(start))
                        {
                            hitPoint = candidate;
                            hitCurve = curve;
                        }
                    }
                }
                if (hitPoint != null)
                {
                    // Outward: tangent × outline normal, the outline running counter-clockwise around it.
                    Vector3d normal = hitCurve.GetTangentVector(hitPoint).CrossProduct(outline.Normal).Normalize();
                    double travelled = hitPoint.DistanceTo(start) / flat.GetLength();
                    var origin = new Point3d(hitPoint.x, hitPoint.y, point.z + d.z * travelled);
                    Vector3d x = Vector3d.kZAxis;
                    return new Matrix3d().SetCoordSystem(origin, x, normal.CrossProduct(x), normal);
                }
            }
            Vector3d z = -d;
            Vector3d xAxis = z.GetPerpVector();
            return new Matrix3d().SetCoordSystem(point, xAxis, z.CrossProduct(xAxis), z);
        }
    }
}
