/*
 * Carries a Revit line load across the exchange model as two end points, two force vectors and two
 * moment vectors, one of each per end. SetFromRevit reads them after the base class fills the
 * name, load case, nature and orientation. CreateToRevit creates the load from the start values,
 * sets the end force and moment, and then assigns the load case and orientation.
 */
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using System;

namespace BIMConnect.Objects.Loads
{
    public class RevitLineLoad : RevitLoadBase
    {
        public RevitLineLoad()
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

            // The as-cast yields null for any element that is not a line load, and false is
            // returned after the base fields have already been filled.
            var element = doc.GetElement(reference) as LineLoad;
            if(element == null)
            {
                return false;
            }

            Forces.Add(element.ForceVector1);
            Forces.Add(element.ForceVector2);
            Moments.Add(element.MomentVector1);
            Moments.Add(element.MomentVector2);
            // Only the points are converted to metres here; the force and moment vectors stay as
            // Revit gives them and are converted only in Create.
            Points.Add(element.StartPoint.FeetToMeter());
            Points.Add(element.EndPoint.FeetToMeter());

            return true;
        }

        public override Element CreateToRevit(UIApplication app, Element element)
        {
            var doc = BIMConnect.Utils.RevitLinkUtils.getActiveDocument(app);
            LineLoad loadElement = null;
            if (IsValid)
            {
                try
                {
                    // LineLoad.Create takes only the start force and moment, so the end values are
                    // applied afterwards.
                    loadElement = LineLoad.Create(doc, Points[0], Points[1], Forces[0], Moments[0], null, null);
                    loadElement.ForceVector2 = Forces[1];
                    loadElement.MomentVector2 = Moments[1];
                    SetLoadCaseId(app, doc, loadElement);
                    SetOrientation(loadElement);
                }
                catch (Exception)
                {
                    // A load that could not be set up fully is removed and reported as failed.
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
            torsor.FeetToMeterL(forceVector, momentVector);
            return torsor;
        }

        public override void GetForcesFromTorsor(GREXGeometryTorsor torsor, out XYZ forceVector, out XYZ momentVector)
        {
            torsor.MeterToFeetL(out forceVector, out momentVector);
        }

        public override RevitLoadType LoadType
        {
            get
            {
                return RevitLoadType.LineLoad;
            }
        }

        /// <summary>
        /// Requires exactly two points, two forces and two moments, so Points[1], Forces[1] and
        /// Moments[1] in CreateToRevit always exist.
        /// </summary>
        private bool IsValid { get { 
                return Points.Count == 2 && Forces.Count == Moments.Count && Forces.Count == 2 ;
            } }
    }
}
