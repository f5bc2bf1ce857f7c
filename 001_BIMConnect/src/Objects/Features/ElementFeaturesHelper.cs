/*
 * Collects the cut-out outlines of a Revit element and wraps each one as a RevitCutOut. The
 * outlines come from three sources: openings hosted by the element, openings inside door and
 * window families (for walls only), and sketch loops that lie within the host's largest sketch
 * loop. ProcessOpening turns one Opening into closed polylines. It uses the opening's rectangle
 * boundary, its dependent sketches, or its boundary curves once SortCurves has chained them. Door
 * and window openings are read from each family document and moved into project coordinates with
 * every instance's total transform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.Revit.DB;
using BIMConnect.Utils;
using Plane = Autodesk.AdvanceSteel.Geometry.Plane;

namespace BIMConnect.Objects.Features
{
    public static partial class ElementFeaturesHelper
    {
        public static void ClearCache()
        {
        }
        /// <summary>
        /// Returns an empty list when the element or document is null. The comparer used to remove
        /// duplicates returns a constant hash of 0. Every pair is therefore compared with IsEqualTo
        /// at a 1e-4 tolerance, so polylines that are only nearly equal still count as duplicates.
        /// A non-host element reaches GetInnerContours as null and adds nothing.
        /// </summary>
        public static List<RevitCutOut> GetCutOuts(Element element, Document doc)
        {
            var cutOuts = new List<RevitCutOut>();
            if (element == null || doc == null)
                return cutOuts;
            List<Polyline3d> contours = new List<Polyline3d>();
            var openings = RevitModelOpenings.GetOpenings(doc, element.Id);

            foreach (Opening item in openings)
            {
                contours.AddRange(ProcessOpening(item));
            }
            // Doors and Windows
            if (element is Wall)
            {
                // Only walls look for dependent door and window instances, because only walls host
                // them here.
                var doorsAndWindows = GetDependentElements<FamilyInstance>(element, doc, BuiltInCategory.OST_Doors,
                    BuiltInCategory.OST_Windows);
                contours.AddRange(ProcessDoorsAndWindows(doorsAndWindows, doc));

            }

            // Interior Contours
            contours.AddRange(GetInnerContours(element as HostObject));

            // Remove Duplicate 
            contours = contours.Distinct(new InlineComparer<Polyline3d>((x, y) => x.IsEqualTo(y, new Tol(1e-4, 1e-4)), x => 0))
                .ToList();
            // Each contour left after duplicates are removed becomes exactly one cut-out.
            foreach(var contour in contours)
            {
                cutOuts.Add(new RevitCutOut(contour));
            }
            return cutOuts;
        }
        /// <summary>
        /// A null opening gives an empty list. A rectangle opening gives at most one polyline,
        /// while a sketch-based opening can give one polyline per sketch loop.
        /// </summary>
        public static List<Polyline3d> ProcessOpening(Opening opening)
        {
            List<Polyline3d> contours = new List<Polyline3d>();
            if (opening == null)
                return contours;

            // Opening created by profile slice tool.
            if (opening.IsRectBoundary)
            {
                Polyline3d profile = new Polyline3d();
                // With four or more boundary points, the points are appended as given.
                if (opening.BoundaryRect.Count >= 4)
                {
                    foreach (var point in opening.BoundaryRect)
                    {
                        profile.Append(point.ToPoint3d());
                    }

                }
                else
                {
                    // With fewer than four points, only the first two are used, as opposite
                    // corners. The host face supplies the plane in which the two missing corners
                    // are rebuilt, so a host with no usable face gives no contour.
                    bool isHostValid = opening.Host != null && opening.Host is HostObject;
                    if (!isHostValid)
                        return contours;
                    var face = GetHostFace(opening.Host as HostObject);

                    if (face == null)
                        return contours;
                    var hostPlane = face.AsPlane();
                    var p1 = opening.BoundaryRect[0].ToPoint3d();
                    var p3 = opening.BoundaryRect[1].ToPoint3d();
                    // dir is perpendicular to the face normal, so it lies in the face. Projecting
                    // each corner onto the plane through the other corner swaps their coordinate
                    // along dir. For instance, if dir is the X axis, p1=(0,0) and p3=(2,1) give
                    // p2=(2,0) and p4=(0,1), which is a closed rectangle order.
                    Vector3d dir = hostPlane.Normal.GetPerpVector();
                    var pl3 = new Plane(p3, dir);
                    var pl1 = new Plane(p1, dir);
                    Point3d p2 = p1.OrthoProject(pl3);
                    Point3d p4 = p3.OrthoProject(pl1);
                    profile.Append(p1);
                    profile.Append(p2);
                    profile.Append(p3);
                    profile.Append(p4);
                    profile.Reinitialize();
                }
                // Only a valid profile is closed and kept, so a degenerate rectangle is dropped
                // silently.
                if (profile.IsValid)
                {
                    profile.IsClosed = true;
                    contours.Add(profile);
                }
            }
            else
            {
                // Sketches that depend on the opening take priority. Without any, BoundaryCurves
                // are chained by SortCurves so that consecutive curves share endpoints before they
                // are converted to a polyline.
                var sketches = GetDependentElements<Sketch>(opening, opening.Document);
                if (sketches.Count != 0)
                {
                    contours.AddRange(ProcessSketchList(sketches));
                }
                else
                {
                    var openingPoints = SortCurves(opening.BoundaryCurves.ToList()).ToCurveArray().ToPolyline();
                    if (openingPoints.IsValid)
                    {
                        openingPoints.IsClosed = true;
                        contours.Add(openingPoints);
                    }
                }
            }
            return contours;
        }

        /// <summary>
        /// Sorts all sketch loops of the host by area, largest first. The largest loop is treated
        /// as the outer boundary and is not returned itself. Each smaller loop is returned only if
        /// it lies inside that boundary, and a host with no sketches gives an empty list.
        /// </summary>
        public static List<Polyline3d> GetInnerContours(HostObject host)
        {
            List<Polyline3d> innerContours = new List<Polyline3d>();
            if (host == null)
                return innerContours;
            List<Polyline3d> contours = ProcessSketchList(GetDependentElements<Sketch>(host, host.Document));
            contours = contours.OrderByDescending(x => x.Area).ToList();
            if (contours.Count != 0)
            {
                Polyline3d parentContour = new Polyline3d(contours.FirstOrDefault());

                for (int i = 1; i < contours.Count; i++)
                {
                    if (parentContour.IsInside(contours[i]))
                    {
                        innerContours.Add(contours[i]);
                    }
                }
            }
            return innerContours;
        }

        /// <summary>
        /// For a wall this is the first exterior side face, and for a floor the first bottom face.
        /// Any other host type, a missing reference, or a geometry object that is not a Face gives
        /// null.
        /// </summary>
        public static Face GetHostFace(HostObject host)
        {
            Face face = null;
            Reference r = null;
            // Fix for identifying openings in "Sketch In Place" instances.
            // Get the Orthogonal opening from the optimal host Face. 
            // General Case: Contour of the opening doesn't match exactly with the contour of Host Face.
            // Sketch in Place Families
            if (host is Wall)
            {
                r = HostObjectUtils.GetSideFaces(host, ShellLayerType.Exterior).FirstOrDefault();
            }
            else if (host is Floor)
            {
                r = HostObjectUtils.GetBottomFaces(host).FirstOrDefault();
            }
            if (r != null)
            {
                var hostFace = host.GetGeometryObjectFromReference(r);
                if (hostFace != null && hostFace is Face)
                {
                    face = hostFace as Face;
                }
            }
            return face;
        }
        /// <summary>
        /// Builds one closed polyline per edge loop. The edges are taken as curves that follow the
        /// face, and each polyline is projected onto the face plane along its normal, which
        /// flattens it.
        /// </summary>
        public static List<Polyline3d> GetFaceContours(this Face face)
        {
            List<Polyline3d> contours = new List<Polyline3d>();
            if (face == null)
                return contours;
            var facePlane = face.AsPlane();
            foreach (EdgeArray edgeArray in face.EdgeLoops)
            {
                var curveArray = new CurveArray();
                foreach (Edge e in edgeArray)
                {
                    curveArray.Append(e.AsCurveFollowingFace(face));
                }
                var pl = curveArray.ToPolyline();
                if (pl != null)
                {
                    pl.IsClosed = true;
                    pl.Project(facePlane, facePlane.Normal);
                    contours.Add(pl);
                }
            }
            return contours;
        }
        /// <summary>
        /// Greedily chains the curves end to start. The input list is consumed: each matched curve
        /// is removed, and curves that never match stay in it. A curve that touches at its end is
        /// added reversed. Example: A(0→1), B(2→1) and C(2→0) give A, then B reversed as 1→2, then
        /// C as 2→0.
        /// </summary>
        public static List<Curve> SortCurves(List<Curve> curves)
        {
            List<Curve> sortedCurves = new List<Curve>();
            if (curves.Count == 0)
            {
                return sortedCurves;
            }
            // The first curve is already placed, so at most Count-1 further curves can be chained.
            // A step that finds no match adds nothing.
            int size = curves.Count - 1;
            sortedCurves.Add(curves.First());
            curves.RemoveAt(0);
            for (int i = 0; i < size; i++)
            {
                var last = sortedCurves.Last();
                for (int j = 0; j < curves.Count; j++)
                {
                    var curve = curves[j];
                    var lastEnd = last.GetEndPoint(1);
                    var curveStart = curve.GetEndPoint(0);
                    var curveEnd = curve.GetEndPoint(1);
                    if (lastEnd.IsAlmostEqualTo(curveStart))
                    {
                        sortedCurves.Add(curve);
                        curves.RemoveAt(j);
                        break;
                    }
                    if (lastEnd.IsAlmostEqualTo(curveEnd))
                    {
                        sortedCurves.Add(curve.CreateReversed());
                        curves.RemoveAt(j);
                        break;
                    }
                }
            }

            return sortedCurves;
        }

        /// <summary>
        /// A sketch's Profile holds one CurveArray per loop. Each loop is sorted and converted on
        /// its own, and invalid polylines are discarded.
        /// </summary>
        static List<Polyline3d> ProcessSketchList(List<Sketch> sketchList)
        {
            List<Polyline3d> contours = new List<Polyline3d>();
            foreach (var s in sketchList)
            {
                // Profile will be a array of profiles.
                foreach (CurveArray curveArray in s.Profile)
                {
                    Polyline3d sketchPts = SortCurves(curveArray.ToList()).ToCurveArray().ToPolyline();
                    if (sketchPts.IsValid)
                    {
                        sketchPts.IsClosed = true;
                        contours.Add(sketchPts);
                    }
                }
            }
            return contours;
        }

        /// <summary>
        /// Opens each family document once per group, gathers its openings in family coordinates,
        /// and closes it. It then copies those contours into project space for every instance in
        /// the group.
        /// </summary>
        static List<Polyline3d> ProcessDoorsAndWindows(List<FamilyInstance> doorsAndWindows, Document doc)
        {
            List<Polyline3d> contours = new List<Polyline3d>();
            // The key joins the family name and the type name. Two types of the same family
            // therefore form separate groups, and the family is opened once for each.
            var doorsAndWindowsGroup = doorsAndWindows.GroupBy(x => x.Symbol.Family.Name + x.Symbol.Name).ToList();
            for (int i = 0; i < doorsAndWindowsGroup.Count(); i++)
            {
                List<Polyline3d> temp = new List<Polyline3d>();
                Document famDoc = null;

                try
                {
                    famDoc = doc.EditFamily(doorsAndWindowsGroup[i].FirstOrDefault().Symbol.Family);
                    FilteredElementCollector collector = new FilteredElementCollector(famDoc);
                    foreach (var dependentItem in collector.OfClass(typeof(Opening)))
                    {
                        temp.AddRange(ProcessOpening(dependentItem as Opening));
                    }
                    // Closing with false discards the family document instead of saving it.
                    famDoc.Close(false);
                }
                catch (Exception)
                {
                    // A family that cannot be opened or read is closed and skipped, leaving its
                    // instances without cut-outs.
                    famDoc?.Close(false);
                    continue;
                }
                // Transform Contours to Host
                if (temp.Count != 0)
                {
                    foreach (var item in doorsAndWindowsGroup[i])
                    {
                        var totalTransform = item.GetTotalTransform();
                        if (totalTransform != null)
                        {
                            // The matrix uses the transform's origin and basis vectors. Each
                            // contour is copied before it is transformed, so temp stays in family
                            // coordinates for the next instance.
                            var mat = new Matrix3d();
                            mat.SetCoordSystem(totalTransform.Origin.ToPoint3d(), totalTransform.BasisX.ToVector3d(), totalTransform.BasisY.ToVector3d(), totalTransform.BasisZ.ToVector3d());
                            foreach (var contour in temp)
                            {
                                var transformed = new Polyline3d(contour);
                                transformed.TransformBy(mat);
                                contours.Add(transformed);
                            }
                        }
                    }
                }
            }
            return contours;
        }
    }
}
