/*
 * Holds the data shared by point, line and area loads and moves it between a Revit load element
 * and an exchange GREXLoad. Reading goes through SetFromRevit or SetFromGTC, which fill the name,
 * load case, nature and orientation; SetFromGTC also fills the point and torsor lists. Writing
 * goes through GetGTCObject toward the exchange model, or through a subclass CreateToRevit toward
 * Revit, which then calls SetLoadCaseId and SetOrientation. Subclasses supply the torsor
 * conversion through Create and GetForcesFromTorsor and add their own geometry in SetFromRevit.
 * Paired lookup methods translate nature and orientation in both directions.
 */
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.FamilyMapping;
using Autodesk.FamilyMapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Linq;

namespace BIMConnect.Objects.Loads
{
    public abstract class RevitLoadBase : RevitObject
    {
        /// <summary>
        /// Starts with empty strings and empty lists so the set-up and export methods can append
        /// and read counts at once; orientation defaults to the globe value.
        /// </summary>
        public RevitLoadBase()
        {
            Name = string.Empty;
            LoadCaseName = string.Empty;
            LoadNatureName = string.Empty;
            Orientation = eLoadOrientation.eELoadOrientationGlobe;

            Points = new List<XYZ>();
            Forces = new List<XYZ>();
            Moments = new List<XYZ>();
        }

        /// <summary>
        /// Builds a new GREXLoad, adds it to the model and returns it. Points are written with no
        /// unit change, so the metre values left by a subclass SetFromRevit pass through unchanged.
        /// </summary>
        public override IGREXObject GetGTCObject(GREXModel model)
        {
            GREXLoad load = new GREXLoadClass();
            SetInfo(load);
            load.LoadOrientation = Orientation;
            load.Name = Name;
            load.LoadCase = LoadCaseName;
            load.LoadNature = GetLoadNature(LoadNatureName);

            for (int i = 0; i < Points.Count; i++)
            {
                load.AddPoint(Points[i].ToGeometryPoint());
            }

            for (int i = 0; i < Forces.Count; i++)
            {
                // Each force is paired with the moment at the same index. Where Moments is
                // shorter, as for an area load with three forces and no moments, null is passed to
                // Create.
                var torsor = Create(Forces[i], i < Moments.Count ? Moments[i] : null);
                load.AddTorsor(torsor);
            }

            model.AddObject(load);
            return load;
        }

        /// <summary>
        /// Appends to Points, Forces and Moments rather than replacing them. Points are converted
        /// from metres to feet for use in Revit, and null points or torsors are skipped.
        /// </summary>
        public override bool SetFromGTC(IGREXObject grexObject)
        {
            base.SetFromGTC(grexObject);

            var gtcLoad = grexObject as GREXLoad;

            Name = gtcLoad.Name;
            LoadCaseName = gtcLoad.LoadCase;
            LoadNatureName = GetLoadNature(gtcLoad.LoadNature);
            Orientation = gtcLoad.LoadOrientation;
            for (int i = 0; i < gtcLoad.NbOfPoints; i++)
            {
                var gtcPoint = gtcLoad.get_Point(i);
                if (gtcPoint != null)
                {
                    Points.Add(gtcPoint.ToXYZ().MeterToFeet());
                }
            }

            for (int i = 0; i < gtcLoad.NbOfTorsors; i++)
            {
                var gtcTorsor = gtcLoad.get_Torsor(i);
                if (gtcTorsor != null)
                {
                    XYZ force, moment;
                    GetForcesFromTorsor(gtcTorsor, out force, out moment);
                    // A force and a moment are added together for every torsor, so both lists keep
                    // equal counts. The line load's validity check and the point load's creation
                    // test depend on those counts.
                    Forces.Add(force);
                    Moments.Add(moment);
                }
            }

            return true;
        }

        /// <summary>
        /// Fills only the fields common to all loads and returns false for an element that is not a
        /// load. Subclasses call this first and then check their own element type.
        /// </summary>
        public override bool SetFromRevit(Document doc, Reference reference)
        {
            base.SetFromRevit(doc, reference);

            var element = doc.GetElement(reference);
            if(!(element is LoadBase))
            {
                return false;
            }

            var loadBase = element as LoadBase;
            Name = loadBase.Name;
            LoadCaseName = loadBase.LoadCaseName;
            LoadNatureName = loadBase.LoadNatureName;
            Orientation = GetOrientation(loadBase.OrientTo);

            return true;
        }

        public override SyncObjectType SyncType
        {
            get
            {
                return SyncObjectType.Load;
            }
        }

        public string Name { get; set; }

        public string LoadCaseName { get; set; }

        public string LoadNatureName { get; set; }

        public eLoadOrientation Orientation { get; set; }

        /// <summary>
        /// Corner or end points: in metres after a subclass SetFromRevit, in feet after SetFromGTC.
        /// </summary>
        public List<XYZ> Points { get; set; }

        public List<XYZ> Forces { get; set; }

        public List<XYZ> Moments { get; set; }

        /// <summary>
        /// Maps a nature name to the exchange enum, ignoring case. Null, empty and unknown names
        /// all give eLoadNatureOther, so "DEAD" gives eLoadNatureDead and "Gravity" gives
        /// eLoadNatureOther.
        /// </summary>
        public eLoadNature GetLoadNature(string name)
        {
            eLoadNature nature = eLoadNature.eLoadNatureOther;
            if (string.IsNullOrEmpty(name))
            {
                return nature;
            }

            switch (name.ToLower())
            {
                case "dead":
                    nature = eLoadNature.eLoadNatureDead;
                    break;
                case "live":
                    nature = eLoadNature.eLoadNatureLive;
                    break;
                case "wind":
                    nature = eLoadNature.eLoadNatureWind;
                    break;
                case "snow":
                    nature = eLoadNature.eLoadNatureSnow;
                    break;
                case "roof":
                    nature = eLoadNature.eLoadNatureRoof;
                    break;
                case "accidental":
                    nature = eLoadNature.eLoadNatureAccidental;
                    break;
                case "temperature":
                    nature = eLoadNature.eLoadNatureTemperature;
                    break;
                case "seismic":
                    nature = eLoadNature.eLoadNatureSeismic;
                    break;
                case "combination":
                    nature = eLoadNature.eLoadNatureCombination;
                    break;
                case "selfweight":
                    nature = eLoadNature.eLoadNatureSelfWeight;
                    break;
                case "dynamictemporal":
                    nature = eLoadNature.eLoadNatureDynamicTemporal;
                    break;
                default:
                    nature = eLoadNature.eLoadNatureOther;
                    break;
            }

            return nature;
        }

        /// <summary>
        /// Reverse of the string overload, returning capitalised names; a value not listed below
        /// falls back to "Dead". A round trip normalises case: "SNOW" becomes eLoadNatureSnow and
        /// then "Snow".
        /// </summary>
        public string GetLoadNature(eLoadNature loadNature)
        {
            string name = "Dead";
            switch (loadNature)
            {
                case eLoadNature.eLoadNatureDead:
                    name = "Dead";
                    break;
                case eLoadNature.eLoadNatureLive:
                    name = "Live";
                    break;
                case eLoadNature.eLoadNatureWind:
                    name = "Wind";
                    break;
                case eLoadNature.eLoadNatureSnow:
                    name = "Snow";
                    break;
                case eLoadNature.eLoadNatureRoof:
                    name = "Roof";
                    break;
                case eLoadNature.eLoadNatureAccidental:
                    name = "Accidental";
                    break;
                case eLoadNature.eLoadNatureTemperature:
                    name = "Temperature";
                    break;
                case eLoadNature.eLoadNatureSeismic:
                    name = "Seismic";
                    break;
                case eLoadNature.eLoadNatureCombination:
                    name = "Combination";
                    break;
                case eLoadNature.eLoadNatureSelfWeight:
                    name = "SelfWeight";
                    break;
                case eLoadNature.eLoadNatureDynamicTemporal:
                    name = "DynamicTemporal";
                    break;
                case eLoadNature.eLoadNatureOther:
                    name = "Other";
                    break;
            }

            return name;
        }

        /// <summary>
        /// Maps Revit's orientation to the exchange enum; both WorkPlane and any unlisted value
        /// give the globe orientation.
        /// </summary>
        public eLoadOrientation GetOrientation(LoadOrientTo orientation)
        {
            var lOrientation = eLoadOrientation.eELoadOrientationGlobe;
            switch (orientation)
            {
                case LoadOrientTo.HostLocalCoordinateSystem:
                    lOrientation = eLoadOrientation.eLoadOrientationLocal;
                    break;
                case LoadOrientTo.Project:
                    lOrientation = eLoadOrientation.eLoadOrientationProject;
                    break;
                case LoadOrientTo.WorkPlane:
                    lOrientation = eLoadOrientation.eELoadOrientationGlobe;
                    break;
            }

            return lOrientation;
        }

        /// <summary>
        /// Reverse mapping: the globe value maps back to WorkPlane, and an unlisted value gives
        /// Project.
        /// </summary>
        public LoadOrientTo GetOrientation(eLoadOrientation orientation)
        {
            LoadOrientTo lOrientation = LoadOrientTo.Project;
            switch (orientation)
            {
                case eLoadOrientation.eLoadOrientationLocal:
                    lOrientation = LoadOrientTo.HostLocalCoordinateSystem;
                    break;
                case eLoadOrientation.eLoadOrientationProject:
                    lOrientation = LoadOrientTo.Project;
                    break;
                case eLoadOrientation.eELoadOrientationGlobe:
                    lOrientation = LoadOrientTo.WorkPlane;
                    break;
            }

            return lOrientation;
        }

        /// <summary>
        /// Chooses the Revit category for a new load case from the nature name, ignoring case. Null
        /// or empty names, and names with no Revit category here such as "combination",
        /// "selfweight" or "other", all give Dead.
        /// </summary>
        public LoadCaseCategory GetNatureCategory(string loadNature)
        {
            LoadCaseCategory category = LoadCaseCategory.Dead;
            if (string.IsNullOrEmpty(loadNature))
            {
                return category;
            }

            switch (loadNature.ToLower())
            {
                case "dead":
                    category = LoadCaseCategory.Dead;
                    break;
                case "live":
                    category = LoadCaseCategory.Live;
                    break;
                case "wind":
                    category = LoadCaseCategory.Wind;
                    break;
                case "snow":
                    category = LoadCaseCategory.Snow;
                    break;
                case "roof":
                    category = LoadCaseCategory.Roof;
                    break;
                case "accidental":
                    category = LoadCaseCategory.Accidental;
                    break;
                case "temperature":
                    category = LoadCaseCategory.Temperature;
                    break;
                case "seismic":
                    category = LoadCaseCategory.Seismic;
                    break;
            }

            return category;
        }

        /// <summary>
        /// Points the element's LOAD_CASE_ID parameter at the load case named LoadCaseName. It does
        /// nothing when any argument is null or the element is not a load. Names are compared
        /// exactly, including case. When no such case exists, a load nature named LoadNatureName is
        /// found or created first. A new case is then created with that nature and the category
        /// from GetNatureCategory, so this call can add elements to the document beyond the load
        /// itself.
        /// </summary>
        public void SetLoadCaseId(UIApplication app, Document doc, Element element)
        {
            if(app == null || doc == null || element == null || !(element is LoadBase))
            {
                return;
            }

            var loadCase = Utilities.GetElementsFromModel<LoadCase>(app)
                .Where(x => x.Name.Equals(LoadCaseName)).FirstOrDefault();
            if(loadCase == null)
            {
                var loadNature = Utilities.GetElementsFromModel<LoadNature>(app)
                    .Where(x => x.Name.Equals(LoadNatureName)).FirstOrDefault();
                if(loadNature == null)
                {
                    loadNature = LoadNature.Create(doc, LoadNatureName);
                }

                loadCase = LoadCase.Create(doc, LoadCaseName, loadNature.Id, GetNatureCategory(LoadNatureName));
            }

            if(loadCase != null)
            {
                var parameter = element.get_Parameter(BuiltInParameter.LOAD_CASE_ID);
                ParameterUtils.SetParameterValue(ref parameter, loadCase.Id);
            }
        }

        /// <summary>
        /// Applies the stored orientation only when the element permits it; otherwise the element
        /// keeps its current orientation.
        /// </summary>
        public void SetOrientation(Element element)
        {
            if(element == null || !(element is LoadBase))
            {
                return;
            }

            var loadOrientation = GetOrientation(Orientation);
            if((element as LoadBase).IsOrientToPermitted(loadOrientation))
            {
                (element as LoadBase).OrientTo = loadOrientation;
            }

        }

        public abstract RevitLoadType LoadType { get; }

        /// <summary>
        /// Converts one force and moment pair into an exchange torsor; the moment may be null, as
        /// GetGTCObject passes it.
        /// </summary>
        public abstract GREXGeometryTorsor Create(XYZ forceVector, XYZ momentVector);

        /// <summary>
        /// Inverse of Create, used by SetFromGTC to turn each torsor back into the force and moment
        /// vectors used on the Revit side.
        /// </summary>
        public abstract void GetForcesFromTorsor(GREXGeometryTorsor torsor, out XYZ forceVector, out XYZ momentVector);
    }
}
