/*
 * Reads a Revit structural boundary condition into a list of points, a matching list of bulges and
 * a release torsor, and writes them to the exchange model as a support. SetFromRevit fills all
 * three, and GetGTCObject walks the points by index, converting each from feet to metres. A
 * support is built from the element only if SetFromRevit has run first; otherwise the export holds
 * no points and the default empty torsor.
 */
using Autodesk.FamilyMapping;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BIMConnect.Utils;
using System.Collections;
using System.Collections.Generic;
using XYZ = Autodesk.Revit.DB.XYZ;


namespace BIMConnect.Objects
{
    public class RevitBoundaryConditions : RevitObject
    {
        /// <summary>
        /// Support vertices in Revit internal units (feet); they are converted to metres only on
        /// export.
        /// </summary>
        public List<XYZ> Points { get; private set; }
        /// <summary>
        /// Read at the same index as Points. GetGTCObject loops to Points.Count, so this list must
        /// be at least as long. Every branch of SetFromRevit adds one bulge per point.
        /// </summary>
        public List<double> Bulges { get; private set; }
        public ADVANCEEXCHANGEMODELLib16.GREXGeometryTorsor Torsor { get; private set; }

        #region Constructor

        public RevitBoundaryConditions()
            : base()
        {
            Points = new List<XYZ>();
            Bulges = new List<double>();
            // Starts as an empty torsor and is replaced by SetFromRevit.
            Torsor = new ADVANCEEXCHANGEMODELLib16.GREXGeometryTorsorClass();
        }

        #endregion


        #region Abstract methods

        public override ADVANCEEXCHANGEMODELLib16.IGREXObject GetGTCObject(ADVANCEEXCHANGEMODELLib16.GREXModel model)
        {
            var grex = new ADVANCEEXCHANGEMODELLib16.GREXSupportClass();

            SetInfo(grex);

            for (int i = 0; i < Points.Count; i++)
            {
                //Add point
                grex.AddPoint(Points[i].FeetToMeter().ToGeometryPoint());
                // A bulge is a ratio and a full circle's slot already holds its radius in metres: neither converts.
                grex.AddBulge(Bulges[i]);
            }
            grex.Release = Torsor;
            model.AddObject(grex);
            return grex;
        }

        public override bool SetFromGTC(ADVANCEEXCHANGEMODELLib16.IGREXObject grexObject)
        {
            return base.SetFromGTC(grexObject);
        }

        public override bool SetFromRevit(Document doc, Reference reference)
        {
            base.SetFromRevit(doc, reference);

            var elem = doc.GetElement(reference);

            // Returns false for any element that is not a boundary condition, after the base has
            // already read the shared info.
            if (!(elem is BoundaryConditions))
                return false;

            var boundaryConditions = elem as BoundaryConditions;
            var curveArray = new CurveArray();

            var bcType = boundaryConditions.GetBoundaryConditionsType();

            switch (bcType)
            {
                // A point support gives a single point with a zero bulge. The curve array stays
                // empty, so the profile step below is skipped.
                case BoundaryConditionsType.Point:
                    Points.Add(boundaryConditions.Point);
                    Bulges.Add(0.0);
                    break;
                // Line supports take the raw analytical curves of the host, or else its location
                // curve. A support with no host yields no points.
                case BoundaryConditionsType.Line:
                    var hostElem = boundaryConditions.HostElement;
                    if (hostElem != null)
                    {
                        if (hostElem is AnalyticalModel)
                        {
                            var curves = (hostElem as AnalyticalModel).GetCurves(AnalyticalCurveType.RawCurves);
                            foreach (var curve in curves)
                                curveArray.Append(curve);
                        }
                        else if (hostElem.Location != null && hostElem.Location is LocationCurve)
                        {
                            var crv = (hostElem.Location as LocationCurve).Curve;
                            if (crv != null)
                                curveArray.Append(crv);
                        }
                    }

                    break;
                // Only the first loop of an area support is exported.
                case BoundaryConditionsType.Area:
                    var loops = boundaryConditions.GetLoops();
                    if (loops.Count > 0)
                    {
                        var curveLoop = loops[0];
                        var curveLoopIterator = curveLoop.GetCurveLoopIterator();
                        while (curveLoopIterator.MoveNext())
                        {
                            var loopCurve = curveLoopIterator.Current;
                            curveArray.Append(loopCurve);
                        }
                    }
                    break;
                default:
                    break;
            }

            // The array is empty for point supports, hostless line supports, loopless area
            // supports and any other type.
            if (curveArray.Size != 0)
            {
                //Get profile points
                XYZ insertionPoint;

                var pts = new ArrayList();
                var bulges = new ArrayList();

                RevitLinkUtils.GetPointsAndBulgesFromCurveArray(curveArray, ref pts, ref bulges, out insertionPoint);

                // ArrayList.ToArray(Type) throws InvalidCastException if the helper stored an
                // element of another type.
                Points.AddRange((XYZ[])pts.ToArray(typeof(XYZ)));
                Bulges.AddRange((double[])bulges.ToArray(typeof(double)));
                // The helper gives a contour one point per curve; an open line support also keeps its last end.
                if (bcType == BoundaryConditionsType.Line)
                {
                    // Worked example: a host of two curves A→B and B→C gives points A and B from
                    // the helper, and C is added here, so there are three points and three
                    // zero-or-helper bulges.
                    Points.Add(RevitLinkUtils.GetCurveEndPoint(curveArray.get_Item(curveArray.Size - 1), 1));
                    Bulges.Add(0.0);
                }
            }

            // The torsor is read for every support type, even when no points were found.
            Torsor = RevitReleases.GetTorsor(boundaryConditions);

            return true;
        }

        public override Element CreateToRevit(UIApplication app, Element element)
        {
            return null;
        }

        public override SyncObjectType SyncType
        {
            get { return SyncObjectType.Support; }
        }

        #endregion
    }
}
