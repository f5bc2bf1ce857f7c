/*
 * Helpers that link Revit elements to Advance Steel objects and compute the geometry for cutting
 * one beam against another. The lookup methods go from a Revit Reference to its Advance Steel
 * FilerObject through the fabrication unique id and the current database's handle dictionary, and
 * back from an ObjectId or Guid to the Revit Element. The fabrication methods make sure elements
 * carry fabrication information, or write an unfolded beam inside a FabricationTransaction.
 * GetCutOuterCS drives the geometry helpers: it moves both system lines onto the physical lines
 * and intersects the extended primary curve with the secondary's curves. It then picks the
 * candidate point nearest the preferred end and builds an oriented face coordinate system through
 * GetFaceCSAtPoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.CADLink.Database;
using Autodesk.AdvanceSteel.DocumentManagement;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Steel;
using Autodesk.FamilyMapping;
using Autodesk.FamilyMapping.FamilyProfile;
using ADVANCEEXCHANGEMODELLib16;
using RvtDwgAddon;
using Autodesk.FamilyMapping.Utils;
using Document = Autodesk.Revit.DB.Document;
using Plane = Autodesk.AdvanceSteel.Geometry.Plane;

namespace BIMConnect.Utils
{

    public static class SteelUtils
    {
        #region Helpers

        /// <summary>
        /// Pairs a candidate point with a distance score so candidates can be sorted, nearest
        /// first, in GetCutOuterCS and GetClosestPointToCurve.
        /// </summary>
        public class GeomInfo
        {
            public GeomInfo()
            {
                Distance = 0;
                Point = new Point3d();
            }

            public GeomInfo(double distance, Point3d point)
            {
                Distance = distance;
                Point = point;
            }

            public double Distance
            {
                set;
                get;
            }

            public Point3d Point
            {
                set;
                get;
            }
        }

        #endregion

        #region API

        /// <summary>
        /// Returns null when there is no current Advance Steel document or database. Otherwise it
        /// maps the Revit reference to its fabrication unique id and resolves that id to a handle
        /// through the database's uid dictionary.
        /// </summary>
        public static FilerObject GetFilerObject(Document doc, Reference reference)
        {
            FilerObject filerObject = null;
            var asDoc = DocumentManager.GetCurrentDocument();

            if (asDoc != null)
            {
                var database = asDoc.CurrentDatabase;
                if (database != null)
                {
                    var uid = SteelElementProperties.GetFabricationUniqueID(doc, reference);
                    filerObject = FilerObject.GetFilerObjectByHandle(database.getUidDictionary().GetHandle(uid));
                }
            }
            return filerObject;
        }

        /// <summary>
        /// A null document or kNull id returns null. Otherwise it opens the Advance Steel object,
        /// finds the Revit reference stored under the object's unique id, and resolves its element
        /// id in the document.
        /// </summary>
        public static Element GetElement(Document doc, ObjectId id)
        {
            if (doc == null || id == ObjectId.kNull)
            {
                return null;
            }

            var revitElement = (Element)null;
            var asObject = DatabaseManager.Open(id);
            var reference = SteelElementProperties.GetReference(doc, asObject.GetUniqueId());
            if (reference != null)
            {
                revitElement = RevitLinkUtils.GetElement(reference.ElementId, doc);
            }

            return revitElement;
        }

        /// <summary>
        /// Same lookup as the ObjectId overload, but it starts from the unique id itself.
        /// Guid.Empty returns null.
        /// </summary>
        public static Element GetElement(Document doc, Guid uid)
        {
            if (doc == null || uid == Guid.Empty)
            {
                return null;
            }

            var revitElement = (Element)null;
            var reference = SteelElementProperties.GetReference(doc, uid);
            if (reference != null)
            {
                revitElement = RevitLinkUtils.GetElement(reference.ElementId, doc);
            }

            return revitElement;
        }

        /// <summary>
        /// Fabrication information is added one element at a time, and only for non-subelement
        /// references whose element lacks it, so the later GetFilerObject call has a unique id to
        /// find. Subelements skip that step but are still looked up. References that resolve to no
        /// filer object are left out, so the result can be shorter than the input.
        /// </summary>
        public static List<FilerObject> AddFabricationInformationForRevitElements(Document doc, ICollection<Reference> references)
        {
            var filerObjects = new List<FilerObject>();
            foreach (var reference in references)
            {
                if (!reference.IsSubelement())
                {
                    var element = doc.GetElement(reference);
                    if (element != null && !element.HasFabrication())
                    {
                        List<ElementId> ids = new List<ElementId>();
                        ids.Add(element.Id);
                        SteelElementProperties.AddFabricationInformationForRevitElements(doc, ids);
                    }
                }

               var filerObject = SteelUtils.GetFilerObject(doc, reference);
                if (filerObject != null)
                {
                    filerObjects.Add(filerObject);
                }
            }

            return filerObjects;
        }

        public static bool AddFabricationInformationForUnfoldedProfile(FamilyInstance familyInstance, Document doc, IGREXSection section, FamilyProfileData data)
        {
            // Returns false without a transaction unless the section is dynamic, the symbol's "Is
            // Unfolded" parameter is nonzero, and the section outline converts to a valid
            // polyline.
            if (!RevitSymbols.IsPSDynamic(section))
                return false;

            if (!Convert.ToBoolean(familyInstance.Symbol.LookupParameter("Is Unfolded").GetParameterValue<int>()))
                return false;

            var outline = section.ToPolyline().MeterToMM();
            if (outline == null || !outline.IsValid)
                return false;

            var isSuccessfulTransaction = false;
            try
            {
                // The outline and thickness are converted from metres to millimetres, and the
                // start and end points from feet to millimetres. The beam is written to the
                // database before its unique id is attached to the Revit instance.
                using (var t = new FabricationTransaction(doc, false, BIMConnectResManager.GetString("R214"), true))
                {
                    var unfolded = new UnfoldedStraightBeam(outline,
                        data.StartPoint.ToPoint3d().FeetToMM(),
                        data.EndPoint.ToPoint3d().FeetToMM(),
                        data.Normal.ToVector3d(),
                        section.Thickness.MeterToMM(),
                        section.Portioning);

                    unfolded.WriteToDb();

                    isSuccessfulTransaction = SteelElementProperties.AddToElement(familyInstance,
                        unfolded.GetUniqueId(), true);

                    // Commit is reached whether or not AddToElement returned true, so the result
                    // reflects only that call. Any exception inside the block makes the method
                    // return false.
                    t.Commit();
                }
            }
            catch (Exception)
            {
                isSuccessfulTransaction = false;
            }

            return isSuccessfulTransaction;
        }

        /// <summary>
        /// 
        /// Calculate the outer CS of a hull profile section with respect to the main profile
        /// 
        /// </summary>
        /// <param name="outerCS">
        /// [out] Outer Coordinate System of the profile
        /// </param>
        /// <param name="end">
        /// [out] beamEnd of the main profile
        /// </param>
        public static void GetCutOuterCS(this Beam  mainBeam, Beam secBeam, int nPreferedBeamEnd,
            out Matrix3d outerCS, out Beam.eEnd end, bool bOuter, bool bOnMinAngleSide)
        {
            // If either system line cannot be obtained, outerCS stays a default-constructed matrix
            // and end stays kStartEnd.
            outerCS = new Matrix3d();
            end = Beam.eEnd.kStartEnd;
            var tol = new Tol(1e-6, 1e-6);
            Curve3d curveOfPrimary = null;
            Curve3d curveSecondary = null;

            //Primary
            mainBeam.GetSystemlineCurve(ref curveOfPrimary, true, true);
            if (curveOfPrimary != null)
            {
                //Secondary
                secBeam.GetSystemlineCurve(ref curveSecondary, true, true);
                if (curveSecondary != null)
                {
                    //Fitting to phys curve
                    Curve3d curveOfPrimary1;
                    // The system line is shifted by the system-to-physical start offset so that
                    // intersections use the physical axis. If the offset curve is null, the
                    // unshifted curve is kept.
                    curveOfPrimary.Get3dOffset(mainBeam.GetCurrentSys2PhysOffset3d(), out curveOfPrimary1);
                    if (curveOfPrimary1 != null)
                    {
                        curveOfPrimary = curveOfPrimary1;
                    }
                    Curve3d curveSecondary1;
                    curveSecondary.Get3dOffset(secBeam.GetCurrentSys2PhysOffset3d(), out curveSecondary1);
                    if (curveSecondary1 != null)
                    {
                        curveSecondary = curveSecondary1;
                    }
                    //From composite into Curve List
                    List<Curve3d> openSecCurves = new List<Curve3d>();
                    // A composite secondary line is split into its segments so each one is
                    // intersected separately.
                    if (curveSecondary.GetType() == Curve3d.EntityType.kCompositeCurve3d)
                    {
                        Curve3d[] curvesArray;
                        (curveSecondary as CompositeCurve3d).GetCurveList(out curvesArray);
                        openSecCurves.AddRange(curvesArray);
                    }
                    else
                    {
                        openSecCurves.Add(curveSecondary);
                    }

                    //Curve(of primary beam) infinity
                    var curveofprimaryinfinity = curveOfPrimary.GetInfiniteCurve();

                    int crvCount = openSecCurves.Count;
                    List<Point3d> pointList = new List<Point3d>();

                    for (int i = 0; i < crvCount; i++)
                    {
                        //Intersection of primary with secondary-profile
                        Point3d secondaryPoint = openSecCurves[i].EvalPoint(0);
                        Vector3d tangentAtSecPoint;
                        // The normal is taken from the whole secondary curve at the secondary's
                        // start origin, and this call overwrites secondaryPoint. If the normal has
                        // zero length, the Y axis of the secondary's start coordinate system is
                        // used instead.
                        Vector3d secondaryNormal = curveSecondary.GetNormalAtPoint(secBeam.PhysCSStart.GetOrigin(), out tangentAtSecPoint, out secondaryPoint);
                        if (secondaryNormal.IsZeroLength())
                        {
                            secondaryNormal = secBeam.PhysCSStart.GetY();
                        }
                        // This vector is perpendicular to both the normal and the tangent.
                        // Intersecting along both it and the normal gives candidates from two
                        // cutting directions per segment.
                        Vector3d tangentialcross = curveSecondary.GetTangentVector(secondaryPoint);
                        tangentialcross = secondaryNormal.CrossProduct(tangentialcross);

                        pointList.AddRange(IntersectCurves(curveofprimaryinfinity, openSecCurves[i], secondaryNormal, tol));
                        pointList.AddRange(IntersectCurves(curveofprimaryinfinity, openSecCurves[i], tangentialcross, tol));
                    }

                    // When nothing intersects, the closest point between the two curves is the
                    // single candidate. From here on pointList is never empty.
                    if (pointList.Count == 0)
                    {
                        Point3d firstIntersectionPoint;
                        curveSecondary.GetClosestPointTo(curveofprimaryinfinity, out firstIntersectionPoint);
                        pointList.Add(firstIntersectionPoint);
                    }

                    //Pos for beam cut or segment
                    Point3d returnPoint = new Point3d();

                    double dStart = 0.0;
                    double dEnd = 0.0;
                    Point3d pStart = null;
                    Point3d pEnd = null;
                    // dStart and dEnd are the primary curve's parameter range. Either stays 0 when
                    // the curve reports no such end point.
                    if (curveOfPrimary.HasStartPoint(out pStart) && pStart != null)
                    {
                        dStart = curveOfPrimary.GetParamOf(pStart);
                    }
                    if (curveOfPrimary.HasEndPoint(out pEnd) && pEnd != null)
                    {
                        dEnd = curveOfPrimary.GetParamOf(pEnd);
                    }

                    Point3d intersectionPointPreferred = new Point3d();
                    bool bCircular = false;

                    int nPrefEndPoint = nPreferedBeamEnd;
                    // -1 means no preferred end. The end is then chosen as the one of mainBeam
                    // nearest the closest point between the curves, and that point is kept for the
                    // circular case below.
                    if (nPrefEndPoint == -1)
                    {
                        Point3d firstIntersectionPoint;
                        intersectionPointPreferred = curveSecondary.GetClosestPointTo(curveofprimaryinfinity, out firstIntersectionPoint);
                        nPrefEndPoint = (int)mainBeam.GetEndAt(intersectionPointPreferred);
                    }

                    if ((curveofprimaryinfinity.GetType() == Curve3d.EntityType.kCircArc3d))
                    {
                        var circlePrimary = curveofprimaryinfinity as CircArc3d;
                        if (circlePrimary.Type == CircArc3d.ArcType.kCircle)
                        {
                            bCircular = true;
                        }
                    }
                    // On a full-circle primary with no preferred end, parameters give no usable
                    // end distance, so candidates are ranked by straight-line distance to the
                    // closest point between the curves.
                    if (nPreferedBeamEnd == -1 && bCircular)
                    {
                        //get closest point
                        List<GeomInfo> geomInfoList = new List<GeomInfo>();
                        for (int i = 0; i < pointList.Count; i++)
                        {
                            geomInfoList.Add(new GeomInfo()
                            {
                                Distance = pointList[i].DistanceTo(intersectionPointPreferred),
                                Point = pointList[i]
                            });
                        }
                        geomInfoList.Sort((x, y) => RevitLinkUtils.ISEQUAL(x.Distance, y.Distance) ? 0 : ((x.Distance > y.Distance) ? 1 : -1));
                        returnPoint = geomInfoList.FirstOrDefault().Point;
                    }
                    else
                    {
                        // In every other case candidates are ranked by parameter distance to the
                        // preferred end.
                        GetClosestPointToCurve(pointList, curveofprimaryinfinity, dStart, dEnd, ref returnPoint, nPrefEndPoint, tol);
                    }


                    //Detecting end of beam
                    double dParam = 0.0;
                    // On a circle, the parameter is set to 0 or 1 depending on which beam end is
                    // nearer the chosen point. Otherwise it is the point's parameter on the
                    // extended primary curve.
                    if (bCircular)
                    {
                        dParam = (mainBeam.GetEndAt(returnPoint) == Beam.eEnd.kStartEnd) ? 0.0 : 1.0;
                    }
                    else
                    {
                        dParam = curveofprimaryinfinity.GetParamOf(returnPoint);
                    }
                    //Tangent Vector at intersection point On the primary for Start CS
                    Vector3d tangentPrimary = curveofprimaryinfinity.GetTangentVector(returnPoint);

                    //Long Side
                    double dCalcLenShort = dEnd - dParam;
                    double dCalcLenBack = dParam - dStart;

                    if (dCalcLenShort < dCalcLenBack)
                    {
                        tangentPrimary = tangentPrimary * -1;
                    }

                    if (!bOuter)
                    {
                        tangentPrimary = tangentPrimary * -1;
                    }

                    //Calc ground
                    Vector3d actualXVecPri = mainBeam.GetCSAtPoint(returnPoint).GetX();
                    Vector3d actualXVec = secBeam.GetCSAtPoint(returnPoint).GetX();

                    actualXVecPri.Normalize();
                    actualXVec.Normalize();

                    Matrix3d faceCS = new Matrix3d();
                    // When both beams' X axes are parallel at the point, the secondary's
                    // coordinate system is used as is. Otherwise the secondary profile's face is
                    // found from the point, looking along the primary tangent.
                    if (actualXVecPri.IsParallelTo(actualXVec, tol))
                    {
                        faceCS = secBeam.GetCSAtPoint(returnPoint);
                    }
                    else
                    {
                        faceCS = secBeam.GetFaceCSAtPoint(ref returnPoint, ref tangentPrimary, true, bOnMinAngleSide);
                    }

                    Point3d faceCSOrigin = new Point3d();
                    Vector3d faceCSX, faceCSY, faceCSZ;
                    faceCS.GetCoordSystem(out faceCSOrigin, out faceCSX, out faceCSY, out faceCSZ);

                    Vector3d tangentAtOrigin = curveOfPrimary.GetTangentVector(faceCSOrigin);
                    // Z is flipped, together with Y so the system stays right-handed, so that it
                    // points against the primary tangent at the start end and along it at the end
                    // end.
                    if (dCalcLenBack < dCalcLenShort)
                    {
                        end = Beam.eEnd.kStartEnd;
                        if (faceCSZ.DotProduct(tangentAtOrigin) > 0)
                        {
                            faceCS.SetCoordSystem(faceCSOrigin, faceCSX, -faceCSY, -faceCSZ);
                        }

                    }
                    else
                    {
                        end = Beam.eEnd.kEndEnd;
                        if (faceCSZ.DotProduct(tangentAtOrigin) < 0)
                        {
                            faceCS.SetCoordSystem(faceCSOrigin, faceCSX, -faceCSY, -faceCSZ);
                        }
                    }

                    // The system is rebuilt from the final face Z. X becomes primary Z × face Z
                    // and Y becomes face Z × X, so X lies perpendicular to the primary's Z axis.
                    Vector3d zVec1;
                    Vector3d zVec2;
                    Vector3d cross;
                    zVec1 = mainBeam.GetCSAtPoint(faceCSOrigin).GetZ();
                    zVec2 = faceCS.GetZ();
                    cross = zVec1.CrossProduct(zVec2);
                    zVec1 = zVec2.CrossProduct(cross);

                    faceCS.SetCoordSystem(faceCSOrigin, cross, zVec1, zVec2);
                    outerCS = faceCS;

                }
            }
        }


        /// <summary>
        /// Builds a member coordinate system on the physical curve. Its Z axis is the tangent,
        /// reversed unless the cross-section is mirrored. Its Y axis is the curve normal, or the
        /// start coordinate system's Z if the normal has zero length, and its X axis is normal ×
        /// tangent. The point and normalized direction are moved into that system, the profile type
        /// returns the face system there, and the result is transformed back. Without a system line
        /// it returns a default matrix.
        /// </summary>
        public static Matrix3d GetFaceCSAtPoint(this Beam mainBeam, ref Point3d point, ref Vector3d direction, bool hullSection, bool bOnMinAngleSide)
        {
            Matrix3d result = new Matrix3d();
            Curve3d curve = null;
            mainBeam.GetSystemlineCurve(ref curve, true, false);
            if (curve != null)
            {
                Curve3d curveOfPrimary;
                curve.Get3dOffset(mainBeam.GetCurrentSys2PhysOffset3d(), out curveOfPrimary);
                if (curveOfPrimary != null)
                {
                    curve = curveOfPrimary;
                }
                Point3d closestPointTo = curve.GetClosestPointTo(point);
                Vector3d tangent = curve.GetTangentVector(closestPointTo);
                if (!mainBeam.IsCrossSectionMirrored)
                {
                    tangent *= -1.0;
                }
                // The origin is the point returned here, which replaces the closest point found
                // above.
                Vector3d x = curve.GetNormalAtPoint(mainBeam.PhysCSStart.GetOrigin(), out _, out closestPointTo);
                if (x.IsZeroLength())
                {
                    x = mainBeam.PhysCSStart.GetZ();
                }
                Vector3d y = x.CrossProduct(tangent);
                Matrix3d source = new Matrix3d();
                source.SetCoordSystem(closestPointTo, y, x, tangent);
                Matrix3d inverse = source.GetInverse();
                // Copies are transformed, so the caller's point and direction keep their values
                // despite being passed by ref.
                Point3d pointOnFaceInMemberCS = new Point3d(point);
                Vector3d directionPointingToFace = new Vector3d(direction);
                directionPointingToFace.Normalize();
                pointOnFaceInMemberCS.TransformBy(inverse);
                directionPointingToFace.TransformBy(inverse);
                result = mainBeam.GetProfType().GetFaceCSAtPoint(pointOnFaceInMemberCS, directionPointingToFace, hullSection, bOnMinAngleSide);
                result = result.TransformBy(source);
            }
            return result;
        }

        /// <summary>
        /// Vector from the system-line origin to the physical origin at the beam start. Both
        /// helpers add it to the system line to reach the physical line.
        /// </summary>
        public static Vector3d GetCurrentSys2PhysOffset3d(this Beam mainBeam)
        {
            Point3d sysOrigin = Point3d.kOrigin;
            Point3d physOrigin = Point3d.kOrigin;
            sysOrigin.TransformBy(mainBeam.SysCSStart);
            physOrigin.TransformBy(mainBeam.PhysCSStart);
            return physOrigin - sysOrigin;
        }

        /// <summary>
        /// Curve types not listed return null. A LineSeg3d becomes an unbounded Line3d through its
        /// start point along its normalized direction; every other kind is passed to its own type's
        /// constructor.
        /// </summary>
        public static Curve3d GetInfiniteCurve(this Curve3d curve)
        {
            Curve3d result = null;
            switch (curve.GetType())
            {
                case Curve3d.EntityType.kCircArc3d:
                    result = GetInfiniteCurve(curve as CircArc3d);
                    break;
                case Curve3d.EntityType.kCompositeCurve3d:
                    result = GetInfiniteCurve(curve as CompositeCurve3d);
                    break;
                case Curve3d.EntityType.kEllipArc3d:
                    result = GetInfiniteCurve(curve as EllipArc3d);
                    break;
                case Curve3d.EntityType.kLine3d:
                    result = GetInfiniteCurve(curve as Line3d);
                    break;
                case Curve3d.EntityType.kLineSeg3d:
                    result = GetInfiniteCurve(curve as LineSeg3d);
                    break;
                case Curve3d.EntityType.kRay3d:
                    result = GetInfiniteCurve(curve as Ray3d);
                    break;
            }
            return result;
        }

        public static Curve3d GetInfiniteCurve(this Line3d line)
        {
            return new Line3d(line);
        }

        public static Curve3d GetInfiniteCurve(this LineSeg3d lineSeg)
        {
            return new Line3d(lineSeg.StartPoint, (lineSeg.EndPoint - lineSeg.StartPoint).Normalize());
        }

        public static Curve3d GetInfiniteCurve(this CircArc3d circArc)
        {
            return new CircArc3d(circArc);
        }

        public static Curve3d GetInfiniteCurve(this EllipArc3d ellipticArc)
        {
            return new EllipArc3d(ellipticArc);
        }

        public static Curve3d GetInfiniteCurve(this CompositeCurve3d compositeCurve)
        {
            return new CompositeCurve3d(compositeCurve);
        }

        public static Curve3d GetInfiniteCurve(this Ray3d line)
        {
            return new Ray3d(line);
        }

        /// <summary>
        /// When the point is equally far from both ends, it is assigned to kEndEnd.
        /// </summary>
        public static Beam.eEnd GetEndAt(this Beam beam, Point3d point)
        {
            if (point.DistanceTo(beam.GetPointAtStart()) < point.DistanceTo(beam.GetPointAtEnd()))
            {
                return Beam.eEnd.kStartEnd;
            }
            return Beam.eEnd.kEndEnd;
        }

        /// <summary>
        /// Collects the points where curve crosses planes built from the boundary and direction,
        /// keeping those that lie on the boundary. For an arc whose normal is parallel to
        /// direction, the arc's own plane is used. Otherwise the arc plane is intersected only when
        /// not perpendicular, and a radial plane is intersected through each crossing of the
        /// curve's projection with the arc. Lines and segments use one plane through the boundary,
        /// built with direction × its direction. Any other boundary type yields an empty list.
        /// </summary>
        public static List<Point3d> IntersectCurves(Curve3d curve, Curve3d curveBoundary, Vector3d direction, Tol tol)
        {
            List<Point3d> list = new List<Point3d>();
            bool intersectBoundaryPlane = false;
            Plane plane = null;
            if (curveBoundary is CircArc3d)
            {
                CircArc3d circArc3d = curveBoundary as CircArc3d;
                plane = new Plane(circArc3d.Center, circArc3d.Normal);
                if (circArc3d.Normal.IsParallelTo(direction, tol))
                {
                    intersectBoundaryPlane = true;
                }
                else
                {
                    Point3d[] planePoints = new Point3d[0];
                    List<Point3d> pointsOnBoundary = new List<Point3d>();
                    if (!circArc3d.Normal.IsPerpendicularTo(direction, tol))
                    {
                        plane.IntersectWith(curve, ref planePoints, tol);
                        GetClosestPointsToCurve(curveBoundary, planePoints, ref pointsOnBoundary, tol);
                        list.AddRange(pointsOnBoundary);
                    }
                    curve.Project(plane, circArc3d.Normal).IntersectWith(curveBoundary, out Point3d[] crossings, tol);
                    for (int i = 0; i < crossings.Length; i++)
                    {
                        plane = new Plane(crossings[i], (crossings[i] - circArc3d.Center).Normalize());
                        planePoints = new Point3d[0];
                        pointsOnBoundary.Clear();
                        plane.IntersectWith(curve, ref planePoints, tol);
                        GetClosestPointsToCurve(curveBoundary, planePoints, ref pointsOnBoundary, tol);
                        list.AddRange(pointsOnBoundary);
                    }
                }
            }
            else if (curveBoundary is Line3d)
            {
                intersectBoundaryPlane = true;
                Line3d line3d = curveBoundary as Line3d;
                plane = new Plane(line3d.PointOnLine, line3d.Direction, direction.CrossProduct(line3d.Direction));
            }
            else if (curveBoundary is LineSeg3d)
            {
                intersectBoundaryPlane = true;
                LineSeg3d lineSeg3d = curveBoundary as LineSeg3d;
                // The segment direction runs from end to start. This only flips the plane's second
                // axis and does not change which points lie on it.
                Vector3d segmentDirection = (lineSeg3d.StartPoint - lineSeg3d.EndPoint).Normalize();
                plane = new Plane(lineSeg3d.StartPoint, segmentDirection, direction.CrossProduct(segmentDirection));
            }
            if (plane != null && intersectBoundaryPlane)
            {
                Point3d[] boundaryPlanePoints = new Point3d[0];
                plane.IntersectWith(curve, ref boundaryPlanePoints, tol);
                GetClosestPointsToCurve(curveBoundary, boundaryPlanePoints, ref list, tol);
            }
            return list;
        }

        /// <summary>
        /// Adds the points that lie on the curve within tol. If closestPoints is still empty
        /// afterwards, including entries added before the call, every point is added instead, so
        /// non-empty input always contributes. A null array adds nothing.
        /// </summary>
        public static void GetClosestPointsToCurve(Curve3d curve, Point3d[] points, ref List<Point3d> closestPoints, Tol tol)
        {
            if (points == null)
            {
                return;
            }
            for (int i = 0; i < points.Length; i++)
            {
                if (curve.IsOn(points[i], tol))
                {
                    closestPoints.Add(points[i]);
                }
            }
            if (closestPoints.Count == 0 && points.Length != 0)
            {
                closestPoints.AddRange(points);
            }
        }

        public static void GetClosestPointToCurve(List<Point3d> points, Curve3d curve, double dStart, double dEnd,
            ref Point3d closestPoint, int nPreferedBeamEnd, Tol tol)
        {
            List<GeomInfo> geomInfoList = new List<GeomInfo>();
            for (int i = 0; i < points.Count; i++)
            {
                // Scores use curve parameters, not lengths. For example, with dStart 0, dEnd 10
                // and points at parameters 2 and 9, kEndEnd scores 8 and 1. With no preferred end,
                // each scores the nearer end, min(2, 8) = 2 and min(9, 1) = 1, so parameter 9 wins
                // in both cases.
                var dIntersection = curve.GetParamOf(points[i]);
                double dDis = 0;
                if (nPreferedBeamEnd == (int)Beam.eEnd.kStartEnd)
                {
                    dDis = Math.Abs(dIntersection - dStart);
                }
                else if (nPreferedBeamEnd == (int)Beam.eEnd.kEndEnd)
                {
                    dDis = Math.Abs(dEnd - dIntersection);
                }
                else
                {
                    dDis = Math.Min(Math.Abs(dIntersection - dStart), Math.Abs(dEnd - dIntersection));
                }

                geomInfoList.Add(new GeomInfo(dDis, points[i]));
            }

            // Scores equal under ISEQUAL count as ties. List.Sort is not stable, so which tied
            // point comes first is not fixed.
            geomInfoList.Sort((x, y) => RevitLinkUtils.ISEQUAL(x.Distance, y.Distance) ? 0 : ((x.Distance > y.Distance) ? 1 : -1));
            closestPoint = geomInfoList.FirstOrDefault().Point;

        }

        #endregion
    }

}
