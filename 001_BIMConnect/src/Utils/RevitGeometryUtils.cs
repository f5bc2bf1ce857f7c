/*
 * Converts Revit geometry and analytical data into Advance Steel geometry and exchange torsors.
 * GetCS and the two GetMatPhysCSStart overloads build orthogonal coordinate systems from a contour
 * or from a start point, an end point and a normal. GetContourFromHostObject takes a wall or floor
 * face contour, replaces it with the analytical contour from GetAnalyticalContour when there is
 * one, and returns a signed offset through its ref parameter. GetCuttingPlanesFromFamilyInstance
 * passes end points, the first solid and the end-face area from GetFaceAreaAtBeamEndNoCuts to
 * GetCuttingPlanesFromBody. RevitReleases copies release and boundary values between analytical
 * parameters and torsor properties, using its shared static maps to pair each parameter with an Fx
 * to Mz property name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.FamilyMapping;
using Asgx = Autodesk.AdvanceSteel.Geometry;
using Revit = Autodesk.Revit.DB;
using BIMConnect.Objects.Features;
using Autodesk.FamilyMapping.Utils;
using Autodesk.Revit.DB;
using RevitSteel = Autodesk.Revit.DB.Structure;
using Asdo = Autodesk.AdvanceSteel.DocumentManagement;
namespace BIMConnect.Utils
{
    /// <summary>
    /// Stateless extension and helper methods; the only shared state is the geomTol field.
    /// </summary>
    public static class RevitGeometryUtils
    {

        /// <summary>
        /// Shared tolerance for the plane-on-line and plane-line intersection tests in
        /// GetCuttingPlanesFromBody. It is public and writable, so changing it affects every later
        /// call.
        /// </summary>
        public static Asgx.Tol geomTol = new Asgx.Tol(0.002, 0.002);

        /// <summary>
        /// Determines the CS for the projected polyline
        /// </summary>
        /// <param name="contour"></param>
        /// <returns></returns>
        public static Asgx.Matrix3d GetCS(this Asgx.Polyline3d contour)
        {
            // An invalid contour yields the identity matrix, so callers always get a usable
            // transform.
            if (!contour.IsValid)
                return Asgx.Matrix3d.kIdentity;
            Asgx.Point3d startPointCS = contour.Vertices[0];
            Asgx.Point3d nextPoint = new Asgx.Point3d();

            Asgx.Point3d origin = new Asgx.Point3d(startPointCS);
            // For a circle the x axis points from the first vertex toward the arc center stored on
            // that vertex, not toward a second vertex.
            if (contour.IsCircle)
                nextPoint = contour.VertexInformation[0].Center;
            else
                nextPoint = contour.Vertices[1];
            Asgx.Vector3d zAxis = contour.Normal.Normalize();
            Asgx.Vector3d xAxis = (nextPoint - startPointCS).Normalize();
            // y = z × x, then x = y × z, so x is made perpendicular to the contour normal even
            // when the first edge leaves the contour plane.
            Asgx.Vector3d yAxis = zAxis.CrossProduct(xAxis);
            xAxis = yAxis.CrossProduct(zAxis);
            return new Asgx.Matrix3d().SetCoordSystem(origin, xAxis, yAxis, zAxis);
        }

        /// <summary>
        /// Retrieves the Face from the HostObject as Advance Steel PolyLine
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static Asgx.Polyline3d GetContourFromHostObject(Revit.HostObject element, ref double offset)
        {
            // Both early null returns leave the caller's offset unchanged.
            if (element == null)
                return null;
            var face = element.GetHostFace();

            if (face == null)
                return null;

            // Hosts other than walls and floors keep thickness 0, so the plane is not moved and
            // the returned offset is 0 unless the analytical branch sets it.
            double elementThickness = 0;
            if (element is Revit.Wall)
            {
                elementThickness = (element as Revit.Wall).WallType.get_Parameter(Revit.BuiltInParameter.WALL_ATTR_WIDTH_PARAM).GetParameterValue<double>();
            }
            else if (element is Revit.Floor)
            {
                elementThickness = (element as Revit.Floor).FloorType.get_Parameter(Revit.BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM).GetParameterValue<double>();
            }

            Asgx.Plane facePlane = face.AsPlane();
            // Moves the face plane half the thickness against its normal; a thickness of 0.3
            // shifts it by 0.15. This moved plane is used only by the analytical branch below.
            Asgx.Matrix3d movedFaceTranslation = Asgx.Matrix3d.GetTranslation(facePlane.Normal * (-elementThickness / 2));
            facePlane.TransformBy(movedFaceTranslation);

            List<Asgx.Polyline3d> objContour = face.GetFaceContours();

            // Sorting by descending area makes the largest loop the returned contour, so a smaller
            // inner loop is never picked ahead of it.
            objContour = objContour.OrderByDescending(x => x.Area).ToList();
            Asgx.Polyline3d offsetFaceContour = null;
            if (objContour.Count > 0)
                offsetFaceContour = new Asgx.Polyline3d(objContour[0]);

            // Without an analytical model the offset is the full element thickness.
            offset = elementThickness;
            //Handle analytical model 
            Asgx.Polyline3d admContour = GetAnalyticalContour(element);
            // With an analytical model its contour replaces the face contour, and the offset
            // becomes a signed distance from the start of the analytical contour.
            if (admContour != null)
            {
                Asgx.Point3d startPoint = new Asgx.Point3d(admContour.Vertices[0]);
                offsetFaceContour = new Asgx.Polyline3d(admContour);
                Asgx.Point3d boxOrigin = new Asgx.Point3d(facePlane.Origin);
                Asgx.Vector3d vector = new Asgx.Vector3d(facePlane.Normal).Normalize();
                // The shift direction flips depending on whether the analytical contour normal
                // matches the face normal, so the reference plane lands on a fixed side of the
                // element.
                if (!offsetFaceContour.Normal.IsCodirectionalTo(facePlane.Normal))
                    vector *= elementThickness / 2;
                else
                    vector *= -elementThickness / 2;
                boxOrigin.Add(vector);
                Asgx.Plane boxPlane = new Asgx.Plane(boxOrigin, vector);
                // Distance from the shifted reference plane to the first analytical vertex.
                offset = boxPlane.DistanceTo(startPoint);
                // When that distance exceeds the thickness, the sign comes from the side of the
                // moved face plane the start point lies on, relative to the contour normal;
                // otherwise it is simply negated.
                if (Math.Abs(offset) > elementThickness)
                {
                    Asgx.Point3d closestPoint = facePlane.GetClosestPointTo(startPoint);
                    Asgx.Vector3d vectorAnalytical = startPoint.Subtract(closestPoint);
                    if (offsetFaceContour.Normal.IsCodirectionalTo(vectorAnalytical))
                        offset = offset * -1;
                }
                else
                    offset = offset * -1;
            }

            return offsetFaceContour;
        }

        /// <summary>
        /// Returns the analytical model's active curves as one polyline; with no such curves it
        /// falls back to the first external loop of an analytical surface. Returns null when there
        /// is no model or the result is not a valid polyline.
        /// </summary>
        public static Asgx.Polyline3d GetAnalyticalContour(Revit.Element element)
        {

            var admPhysicalMember = element.GetAnalyticalModel();
            if (admPhysicalMember == null)
                return null;

            Revit.CurveArray crvArray = new Revit.CurveArray();
            foreach (var item in admPhysicalMember.GetCurves(Autodesk.Revit.DB.Structure.AnalyticalCurveType.ActiveCurves))          
                crvArray.Append(item);

            // Frame-type models fill the array from GetCurves; surfaces may return none, so the
            // loop path is tried only when the array is empty.
            if (crvArray.Size==0)
            {
                var surface = admPhysicalMember as Autodesk.Revit.DB.Structure.AnalyticalModelSurface;
                if (surface!=null)
                {
                    // Only the first external loop is read; further external loops are ignored.
                    var cLoop =surface.GetLoops(Revit.Structure.AnalyticalLoopType.External).FirstOrDefault();
                    if (cLoop!=null)
                    {
                        Revit.CurveLoopIterator clI = cLoop.GetCurveLoopIterator();
                        while (clI.MoveNext())
                        {
                            var crv = clI.Current;
                            crvArray.Append(crv);
                        }
                    }
                }
            }

            var polyline= crvArray.ToPolyline();
            if (polyline.IsValid)
                return polyline;          
            return null;
        }

        /// <summary>
        /// Returns null when the element has no analytical model or its model is not a single
        /// curve.
        /// </summary>
        public static Revit.Curve GetAnalyticalCurve(Revit.Element element)
        {
            Revit.Curve curve = null;
            var admPhysicalMember = element.GetAnalyticalModel();
            if (admPhysicalMember != null)
                if (admPhysicalMember.IsSingleCurve())
                    curve = admPhysicalMember.GetCurve();

            return curve;
        }

        public static List<RevitCuttingPlane> GetCuttingPlanesFromFamilyInstance(this Revit.FamilyInstance family, Document doc)
        {
            // Fine detail level so the solids include full member geometry.
            Options opt = new Options() { DetailLevel = ViewDetailLevel.Fine };
            var solids = family.GetSolids(opt, true);

            // With no solid there is nothing to intersect, so an empty list is returned before the
            // end points are read.
            if (solids.Count == 0)
                return new List<RevitCuttingPlane>();
            XYZ pntStart;
            XYZ pntEnd;
            Autodesk.FamilyMapping.Utils.Utilities.GetEndPoints(family, doc, out pntStart, out pntEnd);
            var faceArea = GetFaceAreaAtBeamEndNoCuts(family);

            // The -1 marker (no end face found) becomes double.MaxValue as the minimum area passed
            // on to the face filter.
            if (faceArea == -1)
                faceArea = double.MaxValue;

            // Only the first solid is searched for cut faces.
            return GetCuttingPlanesFromBody(pntStart, pntEnd, solids.FirstOrDefault(), false, faceArea);
        }

        /// <summary>
        /// Returns the area of the uncut end face, or -1 when no geometry, no solid with faces and
        /// positive volume, or no matching face is found.
        /// </summary>
        public static double GetFaceAreaAtBeamEndNoCuts(Revit.FamilyInstance familyInstance)
        {
            var faceArea = -1.0;
            var opt = new Revit.Options();
            opt.DetailLevel = Revit.ViewDetailLevel.Medium;
            // GetOriginalGeometry returns the family geometry before cuts and joins, so this is
            // the plain section area.
            var baseGeometry = familyInstance.GetOriginalGeometry(opt);
            if (baseGeometry != null)
            {
                var solid = baseGeometry.OfType<Revit.Solid>().Where(x => !x.Faces.IsEmpty && x.Volume > 0).FirstOrDefault();
                if (solid != null)
                {
                    // The face is looked up by its normal along the local x axis for beams, or z
                    // for columns; 0.01 is the matching tolerance passed on.
                    var typeXaxis = new Asgx.Vector3d(1, 0, 0);
                    if (familyInstance.IsColumn())
                    {
                        typeXaxis = new Asgx.Vector3d(0, 0, 1);
                    }
                    var planarFace = solid.GetPlanarFace(typeXaxis.ToXYZ(), 0.01);
                    if (planarFace != null)
                        faceArea = planarFace.Area;
                }
            }
            return faceArea;
        }

        /// <summary>
        /// Finds at most one cut plane at the start and one at the end. The result is ordered start
        /// then end. An exception goes to the caller, so that the export reports the element as failed.
        /// </summary>
        public static List<RevitCuttingPlane> GetCuttingPlanesFromBody(Revit.XYZ pntStart, Revit.XYZ pntEnd, Revit.Solid body, bool skipCheckMinDist, double minFaceArea)
        {
            List<RevitCuttingPlane> cuttingPlanes = new List<RevitCuttingPlane>();
            Asgx.Point3d start = pntStart.ToPoint3d();
            Asgx.Point3d end = pntEnd.ToPoint3d();
            // beamVector points from end toward start, so a face normal with a positive dot
            // product faces the start end.
            Asgx.Vector3d beamVector = start.Subtract(end).Normalize();

            try
            {

                RevitCuttingPlane firstCuttingPlane = null;
                RevitCuttingPlane secondCuttingPlane = null;

                foreach (Revit.PlanarFace face in body.Faces.OfType<Revit.PlanarFace>())
                {
                    // Faces smaller than minFaceArea (tolerance 0.009) are skipped, so only faces
                    // at least as large as the plain end face count as cuts.
                    if (RevitLinkUtils.ISSMALLER(face.Area, minFaceArea, 0.009))
                        continue;

                    Revit.BoundingBoxUV uvBbox = face.GetBoundingBox();
                    Revit.UV min = uvBbox.Min;
                    Revit.UV max = uvBbox.Max;

                    // The normal is sampled at the middle of the face's UV box.
                    Revit.UV center = min + 0.5 * (max - min);

                    Asgx.Vector3d normal = face.ComputeNormal(center).ToVector3d();
                    Asgx.Plane facePlane = new Asgx.Plane(face.Origin.ToPoint3d(), normal);
                    Asgx.Line3d line = new Asgx.Line3d(start, end);
                    // Skips faces whose normal is nearly perpendicular to the member axis (|cos| ≤
                    // 0.1, about 84° or more), that is, faces running along the member.
                    if (Math.Abs(line.Direction.DotProduct(normal)) <= 0.1)
                        continue;
                    Asgx.Point3d intersectionPoint;
                    // Faces whose plane contains the axis line are excluded; only a real crossing
                    // point is used.
                    if (!facePlane.IsOn(line, geomTol) && facePlane.IntersectWith(line, out intersectionPoint, geomTol))
                    {
                        // Distance tolerance for treating the crossing point as lying on the end
                        // point itself.
                        double streeckInM = 0.00032;
                        double distStart = intersectionPoint.DistanceTo(start);
                        double distEnd = intersectionPoint.DistanceTo(end);

                        if (normal.DotProduct(beamVector) > 0)
                        {
                            // A face is kept unless it is square to the axis and crosses exactly
                            // at the start point, which is just the plain end; skipCheckMinDist
                            // keeps it anyway.
                            if (skipCheckMinDist || !RevitLinkUtils.ISEQUAL(distStart, 0, streeckInM) || !normal.IsParallelTo(beamVector, new Asgx.Tol(0.00001, 0.00001)))
                            {
                                // Each later matching face overwrites the previous one, so the
                                // last qualifying face per end wins.
                                firstCuttingPlane = new RevitCuttingPlane(new Asgx.Point3d(intersectionPoint), new Asgx.Vector3d(normal), 0, true);
                                if (firstCuttingPlane.Normal.IsParallelTo(beamVector, new Asgx.Tol(0.00001, 0.00001)))
                                {
                                    // For a square cut the distance is measured along the axis.
                                    // Example: start at x=0, end at x=10, so beamVector is
                                    // (-1,0,0); a crossing at x=1 gives +1, a crossing at x=-1
                                    // gives -1.
                                    firstCuttingPlane.Distance = distStart;
                                    if (!start.Subtract(intersectionPoint).Normalize().IsCodirectionalTo(beamVector, new Asgx.Tol(0.01, 0.01)))
                                        firstCuttingPlane.Distance *= -1;
                                }
                                else
                                {
                                    Asgx.Point3d extremityPoint = new Asgx.Point3d(intersectionPoint);
                                    double customDist = 0;
                                    // For a skewed cut the distance and sign come from an
                                    // extremity point computed from the face, with end and start
                                    // passed in this order.
                                    RevitLinkUtils.CalculateExtremityPoint(face, end, start, ref customDist, ref extremityPoint);
                                    firstCuttingPlane.Distance = customDist;
                                    if (start.Subtract(extremityPoint).Normalize().DotProduct(beamVector) < 0)
                                        firstCuttingPlane.Distance *= -1;
                                }

                            }
                        }
                        else if (skipCheckMinDist || !RevitLinkUtils.ISEQUAL(distEnd, 0, streeckInM) || !normal.IsParallelTo(beamVector, new Asgx.Tol(0.00001, 0.00001)))
                        {
                            // Mirror of the start case; a face whose normal does not face the
                            // start end is taken as the end cut.
                            secondCuttingPlane = new RevitCuttingPlane(new Asgx.Point3d(intersectionPoint), new Asgx.Vector3d(normal), 0, false);

                            if (secondCuttingPlane.Normal.IsParallelTo(beamVector, new Asgx.Tol(0.00001, 0.00001)))
                            {
                                secondCuttingPlane.Distance = distEnd;
                                // Positive when the crossing lies from the end toward the start,
                                // inside the member; with end at x=10, a crossing at x=9 gives +1.
                                if (!intersectionPoint.Subtract(end).Normalize().IsCodirectionalTo(beamVector, new Asgx.Tol(0.01, 0.01)))
                                    secondCuttingPlane.Distance *= -1;
                            }
                            else
                            {
                                Asgx.Point3d extremityPoint = new Asgx.Point3d(intersectionPoint);
                                double customDist = 0;
                                // Start and end are swapped compared with the start-cut call, so
                                // the extremity is measured from the end.
                                RevitLinkUtils.CalculateExtremityPoint(face, start, end, ref customDist, ref extremityPoint);
                                secondCuttingPlane.Distance = customDist;
                                if (extremityPoint.Subtract(end).Normalize().DotProduct(beamVector) < 0)
                                    secondCuttingPlane.Distance *= -1;
                            }
                        }
                    }
                }
                if (firstCuttingPlane != null)
                    cuttingPlanes.Add(firstCuttingPlane);
                if (secondCuttingPlane != null)
                    cuttingPlanes.Add(secondCuttingPlane);
            }
            catch (Exception)
            {
                throw;
            }
            return cuttingPlanes;
        }

        /// <summary>
        /// Returns one contour per solid that has a face with an X-axis normal. Only the first edge
        /// loop of that face is used. An exception goes to the caller, so that the export reports the
        /// element as failed.
        /// </summary>
        public static List<Asgx.Polyline3d> GetSectionContours(FamilySymbol symbol)
        {
            List<Asgx.Polyline3d> contours = new List<Asgx.Polyline3d>();
            if (symbol == null)
                return contours;
            try
            {
                // Hidden objects are included so that profile solids that are not visible still
                // contribute.
                Options opt = new Options { DetailLevel = ViewDetailLevel.Fine, IncludeNonVisibleObjects = true };
                var solids = symbol.GetSolids(opt, false);

                foreach (var item in solids)
                {
                    // A solid with no face whose normal lies along x within 0.01 contributes no
                    // contour, so the list may be shorter than the solid count.
                    var face = item.GetPlanarFace(XYZ.BasisX, 0.01);
                    if (face != null)
                    {
                        var arrEdges = face.EdgeLoops[0];
                        CurveArray crvArr = new CurveArray();
                        foreach (Edge edge in arrEdges)
                            crvArr.Append(edge.AsCurveFollowingFace(face));
                        contours.Add(crvArr.ToPolyline());
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return contours;
        }

        /// <summary>
        /// Builds a frame at the line's CAD start with x toward the CAD end and z along the line
        /// normal.
        /// </summary>
        public static Asgx.Matrix3d GetMatPhysCSStart(this ADVANCEEXCHANGEMODELLib16.IGREXLine line)
        {
            // A null line gives a default-constructed matrix, whereas the provider overload
            // returns kIdentity.
            if (line == null)
                return new Asgx.Matrix3d();
            // The normal is used as given here; the provider overload normalizes it first.
            Asgx.Vector3d normal = line.Normal.ToVector3d();
            Asgx.Point3d origin = line.CADStart.ToPoint3d();
            Asgx.Vector3d xAxis = line.CADEnd.ToPoint3d().Subtract(origin).Normalize();
            Asgx.Vector3d yAxis = normal.CrossProduct(xAxis);
            // Recomputing x from y and the normal makes x perpendicular to the normal even when
            // the end lies off the normal's plane.
            xAxis = yAxis.CrossProduct(normal);
            return new Asgx.Matrix3d().SetCoordSystem(origin, xAxis, yAxis, normal);
        }

        public static Asgx.Matrix3d GetMatPhysCSStart(Autodesk.FamilyMapping.FamilyProfile.IFamilyProfileDataProvider provider)
        {
            // A missing provider or missing profile data yields identity.
            if (provider == null)
                return Asgx.Matrix3d.kIdentity;

            Autodesk.FamilyMapping.FamilyProfile.FamilyProfileData profileData = provider.GetProfileData();
            if (profileData == null)
                return Asgx.Matrix3d.kIdentity;


            Asgx.Vector3d normal = profileData.Normal.ToVector3d().Normalize();
            Asgx.Point3d origin = profileData.StartPoint.ToPoint3d();
            Asgx.Vector3d xAxis = profileData.EndPoint.ToPoint3d().Subtract(origin).Normalize();
            Asgx.Vector3d yAxis = normal.CrossProduct(xAxis);
            xAxis = yAxis.CrossProduct(normal);

            return new Asgx.Matrix3d().SetCoordSystem(origin, xAxis, yAxis, normal);
        }

    }

    public static class RevitReleases
    {

        /// <summary>
        /// Writes each mapped analytical parameter as a 0 or 1 flag from the torsor value of the
        /// same name; returns true when at least one parameter was written.
        /// </summary>
        public static bool SetReleasesToRevit(RevitSteel.AnalyticalModel analiticalModel, ADVANCEEXCHANGEMODELLib16.GREXGeometryTorsor torsor, Dictionary<BuiltInParameter, string> parametersMap)
        {
            bool setted = false;
            if (analiticalModel != null && torsor != null && parametersMap != null)
            {
                foreach (var item in parametersMap)
                {
                    var parameter = analiticalModel.get_Parameter(item.Key);
                    // Missing or read-only parameters are skipped without error.
                    if (parameter != null && !parameter.IsReadOnly)
                    {
                        double value = torsor.GetPropertyValue<double>(item.Value);
                        // Values within 1e-9 of zero become 0 and all others become 1; 5e-10 gives
                        // 0, 2.5 gives 1.
                        parameter.Set(RevitLinkUtils.ISEQUAL(value, 0, 0.000000001) ? 0 : 1);
                        setted = true;
                    }
                }
            }
            return setted;
        }


        /// <summary>
        /// Reverse of SetReleasesToRevit: any nonzero integer parameter becomes 1.0 in the torsor;
        /// missing parameters leave that property at the torsor's default.
        /// </summary>
        public static ADVANCEEXCHANGEMODELLib16.GREXGeometryTorsor GetTorsor(RevitSteel.AnalyticalModel analiticalModel, Dictionary<BuiltInParameter, string> parametersMap)
        {
            ADVANCEEXCHANGEMODELLib16.GREXGeometryTorsor torsor = new ADVANCEEXCHANGEMODELLib16.GREXGeometryTorsor();
            if (analiticalModel != null && parametersMap != null)
            {
                foreach (var item in parametersMap)
                {

                    var parameter = analiticalModel.get_Parameter(item.Key);
                    if (parameter != null)
                        torsor.SetPropertyValue<double>(item.Value, (parameter.AsInteger() == 0) ? 0 : 1);
                }
            }
            return torsor;
        }

        public static ADVANCEEXCHANGEMODELLib16.GREXGeometryTorsor GetTorsor(RevitSteel.BoundaryConditions boundary)
        {
            ADVANCEEXCHANGEMODELLib16.GREXGeometryTorsor torsor = new ADVANCEEXCHANGEMODELLib16.GREXGeometryTorsor();
            // A null boundary gives a fresh torsor with no property set here.
            if (boundary == null)
                return torsor;
            foreach (var itemInformationType in BoundaryDirectionMap)
            {
                // Reads one option per direction in BoundaryDirectionMap and converts it to the
                // torsor value.
                int boundaryOption = boundary.get_Parameter(itemInformationType.Key).GetParameterValue<int>();
                double val = 0.0;

                switch (boundaryOption)
                {
                    // Option 0 maps to double.MaxValue, option 1 to 0, option 2 to the matching
                    // restraint parameter value; any other option leaves 0.
                    case 0:
                        val = double.MaxValue;
                        break;
                    case 1:
                        val = 0.0;
                        break;
                    case 2:
                        var correspondenceParameter = BuiltInParameter.INVALID;
                        // The restraint parameter is found by torsor property name through
                        // BoundaryRestraintMap, so both maps must share the same Fx to Mz keys.
                        if (BoundaryRestraintMap.TryGetValue(itemInformationType.Value, out correspondenceParameter))
                            val = boundary.get_Parameter(correspondenceParameter).GetParameterValue<double>();
                        break;
                }
                torsor.SetPropertyValue<double>(itemInformationType.Value, val);
            }
            return torsor;
        }
        /// <summary>
        /// Pairs start-end spring parameters with torsor property names; passed as parametersMap to
        /// SetReleasesToRevit and GetTorsor. The End, Top and Bottom maps use the same six names.
        /// </summary>
        public static Dictionary<BuiltInParameter, string> ReleaseStart = new Dictionary<BuiltInParameter, string>
        {
            [BuiltInParameter.ANALYTICAL_SPRING_START_X] = "Fx",
            [BuiltInParameter.ANALYTICAL_SPRING_START_Y] = "Fy",
            [BuiltInParameter.ANALYTICAL_SPRING_START_Z] = "Fz",
            [BuiltInParameter.ANALYTICAL_SPRING_START_ROT_X] = "Mx",
            [BuiltInParameter.ANALYTICAL_SPRING_START_ROT_Y] = "My",
            [BuiltInParameter.ANALYTICAL_SPRING_START_ROT_Z] = "Mz",
        };

        public static Dictionary<BuiltInParameter, string> ReleaseEnd = new Dictionary<BuiltInParameter, string>
        {
            [BuiltInParameter.ANALYTICAL_SPRING_END_X] = "Fx",
            [BuiltInParameter.ANALYTICAL_SPRING_END_Y] = "Fy",
            [BuiltInParameter.ANALYTICAL_SPRING_END_Z] = "Fz",
            [BuiltInParameter.ANALYTICAL_SPRING_END_ROT_X] = "Mx",
            [BuiltInParameter.ANALYTICAL_SPRING_END_ROT_Y] = "My",
            [BuiltInParameter.ANALYTICAL_SPRING_END_ROT_Z] = "Mz",
        };

        public static Dictionary<BuiltInParameter, string> ReleaseTop = new Dictionary<BuiltInParameter, string>
        {
            [BuiltInParameter.ANALYTICAL_SPRING_TOP_X] = "Fx",
            [BuiltInParameter.ANALYTICAL_SPRING_TOP_Y] = "Fy",
            [BuiltInParameter.ANALYTICAL_SPRING_TOP_Z] = "Fz",
            [BuiltInParameter.ANALYTICAL_SPRING_TOP_ROT_X] = "Mx",
            [BuiltInParameter.ANALYTICAL_SPRING_TOP_ROT_Y] = "My",
            [BuiltInParameter.ANALYTICAL_SPRING_TOP_ROT_Z] = "Mz",
        };

        public static Dictionary<BuiltInParameter, string> ReleaseBottom = new Dictionary<BuiltInParameter, string>
        {
            [BuiltInParameter.ANALYTICAL_SPRING_BOTTOM_X] = "Fx",
            [BuiltInParameter.ANALYTICAL_SPRING_BOTTOM_Y] = "Fy",
            [BuiltInParameter.ANALYTICAL_SPRING_BOTTOM_Z] = "Fz",
            [BuiltInParameter.ANALYTICAL_SPRING_BOTTOM_ROT_X] = "Mx",
            [BuiltInParameter.ANALYTICAL_SPRING_BOTTOM_ROT_Y] = "My",
            [BuiltInParameter.ANALYTICAL_SPRING_BOTTOM_ROT_Z] = "Mz",
        };

        /// <summary>
        /// Boundary direction parameters, iterated by GetTorsor(boundary) to read each option.
        /// </summary>
        public static Dictionary<BuiltInParameter, string> BoundaryDirectionMap = new Dictionary<BuiltInParameter, string>
        {
            [BuiltInParameter.ANALYTICAL_BOUNDARY_X_DIRECTION] = "Fx",
            [BuiltInParameter.ANALYTICAL_BOUNDARY_Y_DIRECTION] = "Fy",
            [BuiltInParameter.ANALYTICAL_BOUNDARY_Z_DIRECTION] = "Fz",
            [BuiltInParameter.ANALYTICAL_BOUNDARY_ROT_DIRECTION_X] = "Mx",
            [BuiltInParameter.ANALYTICAL_BOUNDARY_ROT_DIRECTION_Y] = "My",
            [BuiltInParameter.ANALYTICAL_BOUNDARY_ROT_DIRECTION_Z] = "Mz"
        };

        /// <summary>
        /// Inverse lookup from torsor property name to the restraint value parameter, used only for
        /// option 2.
        /// </summary>
        public static Dictionary<string, BuiltInParameter> BoundaryRestraintMap = new Dictionary<string, BuiltInParameter>
        {
            ["Fx"] = BuiltInParameter.ANALYTICAL_BOUNDARY_X_RESTRAINT,
            ["Fy"] = BuiltInParameter.ANALYTICAL_BOUNDARY_Y_RESTRAINT,
            ["Fz"] = BuiltInParameter.ANALYTICAL_BOUNDARY_Z_RESTRAINT,
            ["Mx"] = BuiltInParameter.ANALYTICAL_BOUNDARY_ROT_RESTRAINT_X,
            ["My"] = BuiltInParameter.ANALYTICAL_BOUNDARY_ROT_RESTRAINT_Y,
            ["Mz"] = BuiltInParameter.ANALYTICAL_BOUNDARY_ROT_RESTRAINT_Z
        };
    }
}
