/*
 * Carries a Revit point load across the exchange model as one point, one force and one moment.
 * SetFromRevit reads them after the base class fills the shared fields. CreateToRevit creates the
 * load at the stored point and then assigns its load case and orientation. Create and
 * GetForcesFromTorsor convert the vectors with this class's own conversion.
 */
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using System;

namespace BIMConnect.Objects.Loads
{
    public class RevitPointLoad : RevitLoadBase
    {
        public RevitPointLoad()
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
            if (!(element is PointLoad))
            {
                return false;
            }

            // The direct cast cannot fail here because the type test above has already passed.
            PointLoad pointLoad = (PointLoad)element;
            Forces.Add(pointLoad.ForceVector);
            Moments.Add(pointLoad.MomentVector);
            // Only the point is converted to metres; force and moment are converted later in
            // Create.
            Points.Add(pointLoad.Point.FeetToMeter());

            return true;
        }

        public override Element CreateToRevit(UIApplication app, Element element)
        {
            var doc = BIMConnect.Utils.RevitLinkUtils.getActiveDocument(app);
            PointLoad loadElement = null;
            // Each of the three lists needs at least one entry. Only the first of each is used, so
            // extra entries from an exchange load are ignored.
            if (Points.Count > 0 && Forces.Count > 0 && Moments.Count > 0)
            {
                try
                {
                    loadElement = PointLoad.Create(doc, Points[0], Forces[0], Moments[0], null, null);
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

            // Null when input is empty or any step throws.
            return loadElement;
        }

        public override GREXGeometryTorsor Create(XYZ forceVector, XYZ momentVector)
        {
            GREXGeometryTorsor torsor = new GREXGeometryTorsorClass();
            torsor.FeetToMeterP(forceVector, momentVector);
            return torsor;
        }

        public override void GetForcesFromTorsor(GREXGeometryTorsor torsor, out XYZ forceVector, out XYZ momentVector)
        {
            torsor.MeterToFeetP(out forceVector, out momentVector);
        }

        public override RevitLoadType LoadType
        {
            get
            {
                return RevitLoadType.PointLoad;
            }
        }
    }
}
