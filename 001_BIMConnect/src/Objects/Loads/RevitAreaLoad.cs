/*
 * Carries a Revit area load across the exchange model. SetFromRevit lets the base class fill the
 * shared name, load case, nature and orientation, then reads the three force vectors and the
 * outline points. CreateToRevit rebuilds a closed polygon from those points, creates the load,
 * then assigns its load case and orientation. Points are held in metres after reading from Revit
 * and in feet after SetFromGTC, because the base class converts them on each side. Force vectors
 * become exchange torsors through Create and come back through GetForcesFromTorsor, each using
 * this class's own conversion.
 */
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BIMConnect.Objects.Loads
{
    public class RevitAreaLoad : RevitLoadBase
    {
        public RevitAreaLoad()
        {
        }

        public override IGREXObject GetGTCObject(GREXModel model)
        {
            return base.GetGTCObject(model);
        }

        public override bool SetFromGTC(IGREXObject grexObject)
        {
            return base.SetFromGTC(grexObject);
        }

        public override bool SetFromRevit(Document doc, Reference reference)
        {
            base.SetFromRevit(doc, reference);

            var element = doc.GetElement(reference);
            if (!(element is AreaLoad))
            {
                return false;
            }

            var areaLoad = element as AreaLoad;
            // No moments are recorded for an area load, so GetGTCObject in the base class pairs
            // each of these three forces with a null moment.
            Forces.Add(areaLoad.ForceVector1);
            Forces.Add(areaLoad.ForceVector2);
            Forces.Add(areaLoad.ForceVector3);

            Points = GetPoints(areaLoad);

            return true;
        }

        public override Element CreateToRevit(UIApplication app, Element element)
        {
            var doc = BIMConnect.Utils.RevitLinkUtils.getActiveDocument(app);
            Element loadElement = null;

            // Only a polygon of at least three points with exactly three force vectors is built;
            // otherwise nothing is created and null is returned.
            if (Points.Count > 2 && Forces.Count == 3) // Surface
            {
                List<Curve> polyLines = new List<Curve>();
                for (int i = 0; i < Points.Count; i++)
                {
                    XYZ pt1 = Points[i];
                    // The modulo wraps the last point back to the first and closes the polygon:
                    // with 4 points the edges run 0-1, 1-2, 2-3 and 3-0.
                    XYZ pt2 = Points[(i + 1) % Points.Count];
                    Curve edge = BIMConnect.Utils.RevitLinkUtils.CreateCurve(pt1, pt2, null);
                    // An edge that CreateCurve returns as null is left out of the loop rather than
                    // stopping the build.
                    if (edge != null)
                    {
                        polyLines.Add(edge);
                    }
                }

                try
                {
                    CurveLoop loop1 = CurveLoop.Create(polyLines);
                    List<CurveLoop> loops = new List<CurveLoop>();
                    loops.Add(loop1);
                    // Each of these two lists has three entries, one per force vector passed
                    // alongside them.
                    List<int> sheetNumbers = new List<int>() { -1, -1, -1 };
                    List<int> orientations = new List<int>() { 0, 0, 0 };

                    loadElement = AreaLoad.Create(doc, loops, Forces, sheetNumbers, orientations, null);
                    SetLoadCaseId(app, doc, loadElement);
                    SetOrientation(loadElement);
                }
                catch (Exception)
                {
                    // Any failure in loop building, creation or set-up yields null, which the
                    // import reports as failed; a load already created is removed.
                    if (loadElement != null)
                        doc.Delete(loadElement.Id);
                    return null;
                }

            }

            return loadElement;
        }

        public override GREXGeometryTorsor Create(XYZ forceVector, XYZ momentVector)
        {
            GREXGeometryTorsor torsor = new GREXGeometryTorsorClass();
            torsor.FeetToMeterA(forceVector, momentVector);
            return torsor;
        }

        public override void GetForcesFromTorsor(GREXGeometryTorsor torsor, out XYZ forceVector, out XYZ momentVector)
        {
            torsor.MeterToFeetA(out forceVector, out momentVector);
        }

        public override RevitLoadType LoadType
        {
            get
            {
                return RevitLoadType.AreaLoad;
            }
        }

        /// <summary>
        /// Collects the distinct outline points of the load in metres, in the order they are first
        /// seen. Only the first loop is read. When the load reports no loops, its geometry curves
        /// at fine detail are used instead. Each curve contributes both end points, and
        /// AddPointInTabNoDuplicates drops repeats, so a closed square of four lines gives 8 end
        /// points but stores 4 points.
        /// </summary>
        private List<XYZ> GetPoints(AreaLoad areaLoad)
        {
            List<Curve> curves = new List<Curve>();

            IList<CurveLoop> loops = areaLoad.GetLoops();
            if (loops.Count > 0)
            {
                CurveLoopIterator iter = loops[0].GetCurveLoopIterator();
                while (iter.MoveNext())
                {
                    var curve = iter.Current;
                    curves.Add(curve);
                }
            }
            else
            {
                Options opt = new Options();
                opt.DetailLevel = ViewDetailLevel.Fine;

                curves = areaLoad.GetCurves(opt, true);
            }

            ArrayList pointArray = new ArrayList();
            int pointNum = curves.Count;
            for (int i = 0; i < pointNum; i++)
            {
                Curve curve = curves[i];
                BIMConnect.Utils.RevitLinkUtils.AddPointInTabNoDuplicates(BIMConnect.Utils.RevitLinkUtils.GetCurveEndPoint(curve, 0).FeetToMeter(), ref pointArray);
                BIMConnect.Utils.RevitLinkUtils.AddPointInTabNoDuplicates(BIMConnect.Utils.RevitLinkUtils.GetCurveEndPoint(curve, 1).FeetToMeter(), ref pointArray);
            }

            return new List<XYZ>((XYZ[])pointArray.ToArray(typeof(XYZ)));
        }
    }
}
