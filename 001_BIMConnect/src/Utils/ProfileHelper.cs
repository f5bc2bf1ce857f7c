/*
 * Derives the physical start, end and, for curved members, mid points of an Advance Steel line
 * member from its end points, section reference offsets, insertion offsets and mirroring. The
 * constructor reads the profile, resolves the section's internal name and calls
 * CalculateEndPoints, which caches every point, so the public getters only return stored values.
 * Each point is the origin of the profile frame pushed through a chain of matrices. That chain
 * goes from the section reference point, through a rotation and the member offset, then an axis
 * swap that lays the cross-section across the member axis, and finally a frame placed at each
 * member end.
 */
using System;
using System.Linq;
using Autodesk.AdvanceSteel.Geometry;
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.FamilyMapping.Mapping;

namespace BIMConnect.Utils
{
    public class ProfileHelper
    {
        #region Fields

        /// <summary>
        /// This holds the member's OffsetOnX and OffsetOnY. Z is always zero because the offset
        /// lies in the cross-section plane.
        /// </summary>
        private Vector3d _offset;
        /// <summary>
        /// Nothing in this class assigns this field except the constructor, which sets it to zero.
        /// </summary>
        private double _angle;
        private string _internalName;
        private bool _isCrossSectionMirrored;
        private eReferenceAxis _referenceAxis;

        private Point3d _startPoint;
        private Point3d _endPoint;
        private Point3d _midPoint;
        private IGREXLine _profile;
        #endregion

        #region Constructor
        public ProfileHelper(IGREXLine profile)
        {
            if (profile == null)
            {
                throw new System.ArgumentNullException("profile", "The profile parameter is null!");
            }
            _profile = profile;

            // When the section carries no internal name, it is looked up from its Standard, or
            // from its Class if Standard is empty, together with the section Name.
            if (string.IsNullOrEmpty(_profile.SectionStart.InternalName))
            {
                MappingUtils.GetSectionInternalName(string.IsNullOrEmpty(_profile.SectionStart.Standard)
                                                     ? _profile.SectionStart.Class
                                                     : _profile.SectionStart.Standard
                                                    , _profile.SectionStart.Name
                                                    , out _internalName);
            }
            else
            {
                _internalName = _profile.SectionStart.InternalName;
            }

            double offsetOnX = _profile.OffsetOnX;
            double offsetOnY = _profile.OffsetOnY;
            _offset = new Vector3d(offsetOnX, offsetOnY, 0.0);
            _angle = 0.0;
            // A profile that is neither a column nor a beam keeps the default reference axis and
            // is treated as not mirrored.
            if (_profile is GREXColumn)
            {
                _referenceAxis = (_profile as GREXColumn).ReferenceAxis;
                _isCrossSectionMirrored = System.Convert.ToBoolean((_profile as GREXColumn).IsMirrored);
            }
            else if (_profile is GREXBeam)
            {
                _referenceAxis = (_profile as GREXBeam).ReferenceAxis;
                _isCrossSectionMirrored = System.Convert.ToBoolean((_profile as GREXBeam).IsMirrored);
            }
            CalculateEndPoints();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Used as profile-to-local: the right-hand factor acts first. It moves the section
        /// reference point to the origin, applies the offset, then swaps axes into the member's
        /// frame.
        /// </summary>
        public Matrix3d GetMatProf2Local()
        {
            return GetMatSysAsXY2Sys() * GetMatSys2Phys2d();
        }

        public bool GetCrossSectionMirrored()
        {
            return _isCrossSectionMirrored;
        }

        public Point3d GetPhysStartPoint()
        {
            return _startPoint;
        }

        public Point3d GetPhysEndPoint()
        {
            return _endPoint;
        }

        public Point3d GetPhysMidPoint()
        {
            return _midPoint;
        }

        private Matrix3d GetMatSys2Phys2d()
        {
            Vector3d offset = new Vector3d(_offset.x, _offset.y, 0.0);
            if (_isCrossSectionMirrored)
            {
                // A mirrored section has its X offset reversed, so an OffsetOnX of 0.05 becomes a
                // translation of -0.05.
                offset.x *= -1;
            }
            return new Matrix3d().SetToTranslation(offset) * GetMatRef2Rod() * GetMatPhys2Ref();
        }

        private Matrix3d GetMatPhys2Ref()
        {
            double x = 0.0, y = 0.0;

            // Section types provide the reference offset directly in model units. Every other case
            // asks the native lookup using the internal name resolved in the constructor.
            if (_profile.SectionStart is IGREXSectionType)
            {
                GREXGeometryVector refOffset = (_profile.SectionStart as IGREXSectionType).getRefOffset(_referenceAxis);
                x = refOffset.x;
                y = refOffset.y;
            }
            else
            {
                NativeMethods.getRefOffsets(_internalName, RevitLinkUtils.ConvertRefAxis(_referenceAxis), ref x, ref y);
                // Convert from mm to m
                x /= 1000.0;
                y /= 1000.0;
            }
            
            // The offset is negated so that the chosen reference point of the section lands on the
            // origin. For example, a lookup result of 150 mm becomes 0.15 and a translation of
            // -0.15.
            Vector3d offset = new Vector3d(-x, -y, 0.0);
            Matrix3d matrix = new Matrix3d();
            matrix.SetToTranslation(offset);
            return matrix;
        }

        private Matrix3d GetMatRef2Rod()
        {
            // Because _angle is zero, this step is an identity rotation.
            return new Matrix3d().SetToRotation(_angle, Vector3d.kZAxis);
        }

        private Matrix3d GetMatSysAsXY2Sys()
        {
            Vector3d xAxis = new Vector3d(0.0, 1.0, 0.0);
            Vector3d yAxis = new Vector3d(0.0, 0.0, 1.0);
            // This maps local X to Y, Y to Z and Z to X. A section point (a, b, 0) becomes (0, a,
            // b), and the member's length direction ends up on X.
            Vector3d zAxis = new Vector3d(1.0, 0.0, 0.0);

            return new Matrix3d().SetCoordSystem(Point3d.kOrigin, xAxis, yAxis, zAxis);
        }

        /// <summary>
        /// Builds the frame at a point on the arc. Its X axis runs against the tangent, its Y axis
        /// is the arc normal, and its Z axis is their cross product. The frame is then combined
        /// with the profile-to-local matrix. If any argument is null, it returns a default matrix
        /// instead.
        /// </summary>
        private Matrix3d GetSysMatrixAtPoint(CircArc3d arc3d, Point3d point, IGREXLine line, Matrix3d matProf2Local)
        {
            if (arc3d == null || point == null || line == null || matProf2Local == null)
            {
                return new Matrix3d();
            }
            Vector3d xAxis = arc3d.GetTangentVector(point).Negate().Normalize();
            Vector3d yAxis = arc3d.Normal.Normalize();
            Vector3d zAxis = xAxis.CrossProduct(yAxis);

            if (_isCrossSectionMirrored)
            {
                yAxis.Negate();
            }
            return new Matrix3d().SetCoordSystem(point, xAxis, yAxis, zAxis) * matProf2Local;
        }

        private void CalculateEndPoints()
        {
            Point3d startPoint = _profile.CADStart.ToPoint3d();
            Point3d endPoint = _profile.CADEnd.ToPoint3d();

            // A null mid point marks a straight member. Otherwise the member is treated as a
            // circular arc through the start, the mid point and the end.
            var point = RevitLinkUtils.GetMidPoint(_profile);
            Matrix3d matProf2Local = GetMatProf2Local();

            Matrix3d startMatrix = new Matrix3d();
            Matrix3d endMatrix = new Matrix3d();

            if (point == null)
            {
                // The straight frame points X from end to start and uses the profile normal as its
                // third axis. The cross product is passed as the second axis.
                Vector3d xAxis = startPoint.Subtract(endPoint).Normalize();
                Vector3d yAxis = _profile.Normal.ToVector3d().Normalize();
                Vector3d zAxis = yAxis.CrossProduct(xAxis);
                if (_isCrossSectionMirrored)
                {
                    zAxis.Negate();
                }

                startMatrix.SetCoordSystem(startPoint, xAxis, zAxis, yAxis);
                startMatrix = startMatrix * matProf2Local;
                endMatrix.SetCoordSystem(endPoint, xAxis, zAxis, yAxis);
                endMatrix = endMatrix * matProf2Local;
            }
            else
            {
                var revitMidPoint =  point.ToPoint3d();
                CircArc3d arcProfile = new CircArc3d(startPoint, revitMidPoint, endPoint);
                startMatrix = GetSysMatrixAtPoint(arcProfile, startPoint, _profile, matProf2Local);
                endMatrix = GetSysMatrixAtPoint(arcProfile, endPoint, _profile, matProf2Local);
                Matrix3d midMatrix = GetSysMatrixAtPoint(arcProfile, revitMidPoint, _profile, matProf2Local);

                // Only the curved branch sets _midPoint, so GetPhysMidPoint has nothing computed
                // for straight members.
                _midPoint = new Point3d();
                _midPoint.TransformBy(midMatrix);
            }
            // Each result is a new point transformed by the end's frame matrix, so it carries that
            // frame's placement of the profile origin.
            _startPoint = new Point3d();
            _endPoint = new Point3d();

            // Columns are stored bottom-up. If CADStart is at z 3.0 and CADEnd is at z 0.0, the
            // physical start is taken from the lower end's frame.
            if (_profile is GREXColumn && startPoint.z > endPoint.z)
            {
                _startPoint.TransformBy(endMatrix);
                _endPoint.TransformBy(startMatrix);
            }
            else
            {
                _startPoint.TransformBy(startMatrix);
                _endPoint.TransformBy(endMatrix);
            }
        }
        #endregion
    }
}
