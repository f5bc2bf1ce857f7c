/*
 * Collects a steel element's cut-outs, cutting planes, copes and holes as RevitFeatureBase objects
 * and moves them between the GTC exchange model, Advance Steel and Revit. The Set* methods fill
 * the feature list from the exchange object through the adapter, from Advance Steel features or
 * from Revit geometry; SaveToGTC and CreateToRevit then write that list out. SetAdapter must be
 * called before SaveToGTC or SetFromGTC, which throw otherwise. No method clears the list, so
 * repeated Set* calls append. CreateToRevit records Advance Steel notch ids against Revit feature
 * ids and writes them in a second transaction.
 */
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.CADLink.Database;
using Autodesk.AdvanceSteel.Connection;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Steel;
using Autodesk.Revit.UI;
using BIMConnect.ExtensibleStorage;
using BIMConnect.Utils;
using RvtDwgAddon;
using System;
using System.Collections.Generic;

namespace BIMConnect.Objects.Features
{
    public class FeaturesManager<T> where T : class
    {
        /// <summary>
        /// Features in the order they were appended or read; SaveToGTC and CreateToRevit walk them
        /// in this order.
        /// </summary>
        private List<RevitFeatureBase> _features;
        private FeatureAdapter<T> _adapter;
        /// <summary>
        /// Maps the unique id of each notch or shortening created in Advance Steel to its Revit
        /// feature id. AddPair fills it and CreateToRevit's second transaction consumes it; holes
        /// are never added here.
        /// </summary>
        private Dictionary<Guid, int> _guidMap;

        public FeaturesManager()
        {
            _features = new List<RevitFeatureBase>();
            _guidMap = new Dictionary<Guid, int>();
        }

        public void SetAdapter(FeatureAdapter<T> adapter)
        {
            _adapter = adapter;
        }

        /// <summary>
        /// Converts each feature to a GTC object, stores that object's id against the feature's
        /// reference, attaches it to the wrapped item by type and adds it to the model. A feature
        /// whose conversion returns null is skipped entirely.
        /// </summary>
        public void SaveToGTC(GREXModel model)
        {
            if (_adapter == null)
            {
                throw new ArgumentNullException(nameof(_adapter),
                    "The adapter is null, please call SetAdapter() method before call this!");
            }

            foreach (var f in _features)
            {
                var obj = f.GetGTCObject(model);
                if (obj != null)
                {
                    StorageTableUtils.SetGTCId(f.Reference, obj, model);

                    // A FeatType with no case here is still added to the model, just not attached
                    // to the item.
                    switch (f.FeatType)
                    {
                        case RevitFeatureBase.FeatureType.CutOut:
                        case RevitFeatureBase.FeatureType.Cope:
                            // The as-cast yields null for a mismatched object, and the adapter
                            // then ignores it.
                            _adapter.AddCutOut(obj as IGREXCutOut);
                            break;
                        case RevitFeatureBase.FeatureType.CuttingPlane:
                            _adapter.AddCutOut(obj as IGREXCutOut);

                            var cuttingPlane = f as RevitCuttingPlane;
                            // The distance goes to the matching cut-back. PlateAdapter and
                            // WallAdapter discard it, so only beams and columns keep it.
                            if (cuttingPlane.IsOnStart)
                                _adapter.CutBackStart = cuttingPlane.Distance.FeetToMeter();
                            else
                                _adapter.CutBackEnd = cuttingPlane.Distance.FeetToMeter();
                            break;
                        case RevitFeatureBase.FeatureType.Hole:
                            _adapter.AddHole(obj as GREXHole);
                            break;
                    }

                    model.AddObject(obj);
                }
            }
        }

        /// <summary>
        /// Null features are ignored.
        /// </summary>
        public void Append(RevitFeatureBase feature)
        {
            if (feature != null)
            {
                _features.Add(feature);
            }
        }

        /// <summary>
        /// Reads the wrapped item's cut-outs first, then its holes, into features, converting each
        /// frame with MeterToFeet before assigning it. Existing features are kept and the new ones
        /// are appended.
        /// </summary>
        public void SetFromGTC()
        {
            if (_adapter == null)
            {
                throw new ArgumentNullException(nameof(_adapter),
                    "The adapter is null, please call SetAdapter() method before call this!");
            }

            // One frame shared by every cut-out feature read in this pass.
            var itemCS = _adapter.GetCS().MeterToFeet();

            //First pass: Process Cut Out Features
            for (var index = 0; index < _adapter.FeaturesCount; index++)
            {
                var cutFeature = _adapter.GetCutOut(index);

                if (cutFeature != null)
                {
                    RevitFeatureBase f = null;
                    // Any cut-out kind other than these three leaves f null and is skipped.
                    if (cutFeature is GREXContour)
                    {
                        f = new RevitCutOut();
                    }
                    else if (cutFeature is GREXCuttingPlane)
                    {
                        f = new RevitCuttingPlane();
                    }
                    else if (cutFeature is GREXCope)
                    {
                        f = new RevitCope();
                    }

                    if (f != null)
                    {
                        // OwnerCS is assigned before SetFromGTC reads the data, and
                        // CalculateAdditionalParameters runs last with the adapter.
                        f.OwnerCS = itemCS;
                        f.SetFromGTC(cutFeature);
                        f.CalculateAdditionalParameters(_adapter);

                        _features.Add(f);
                    }
                }
            }

            //Second pass to Process Holes Features
            var itemHoleCS = _adapter.GetOwnerCSHole().MeterToFeet();
            // Holes use GetOwnerCSHole, which for walls is the offset outline frame rather than
            // the identity frame used for wall cut-outs.
            for (int index = 0; index < _adapter.HolesCount; index++)
            {
                var hole = _adapter.GetHole(index);
                if (hole != null)
                {
                    RevitFeatureBase f = null;
                    // Round and slotted holes get their own types, and every other hole type falls
                    // back to RevitExtendedHole, so f is never null after this switch.
                    switch (hole.Type)
                    {
                        case eHoleType.kRoundHole:
                            {
                                f = new RevitRoundHole();
                                break;
                            }
                        case eHoleType.HT_SLOTTED:
                            {
                                f = new RevitSlottedHole();
                                break;
                            }
                        default:
                            {
                                f = new RevitExtendedHole();
                                break;
                            }
                    }

                    if (f != null)
                    {
                        f.OwnerCS = itemHoleCS;
                        // Unlike cut-outs, holes get no CalculateAdditionalParameters call.
                        f.SetFromGTC(hole);

                        _features.Add(f);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the features onto the referenced steel element. If an Advance Steel object can be
        /// opened for the reference, features are added to it and their ids are written afterwards.
        /// Otherwise cut-outs and holes are created as Revit elements.
        /// </summary>
        public void CreateToRevit(Document doc, Reference reference)
        {
            // Null inputs or an empty list do nothing, and no transaction is opened.
            if (doc == null || reference == null || _features.Count == 0) return;

            bool elementCreated = false;
            //Try to add the features to the steel element
            using (FabricationTransaction tran = new FabricationTransaction(doc, false, BIMConnectResManager.GetString("R208"), true))
            {
                var filerO = SteelUtils.GetFilerObject(doc, reference);
                // The first transaction is committed only when an object was found. An object that
                // is neither Beam nor Plate still counts as created, but no features are added to
                // it.
                if (filerO != null)
                {
                    elementCreated = true;
                    if (filerO is Beam)
                    {
                        Beam beam = filerO as Beam;
                        foreach (var f in _features)
                        {
                            AddBeamFeature(beam, f);
                        }
                    }
                    else if (filerO is Plate)
                    {
                        Plate plate = filerO as Plate;
                        foreach (var f in _features)
                        {
                            AddPlateFeature(plate, f);
                        }
                    }
                    tran.Commit();
                }
            }

            if (elementCreated)
            {
                //The ids are added in a separate transaction, after the features have been committed.
                using (FabricationTransaction tran = new FabricationTransaction(doc, true, BIMConnectResManager.GetString("R215"), true))
                {
                    // Each recorded Advance Steel unique id is resolved to a reference, which
                    // receives the Revit feature id through Insert.
                    foreach (var pair in _guidMap)
                    {
                        var reff = SteelElementProperties.GetReference(doc, pair.Key);
                        if (reff != null)
                        {
                            reff.Insert(pair.Value);
                        }
                    }
                }
            }
            else
            {
                // Used when no Advance Steel object was found: cut-outs and holes become Revit
                // elements built against the base element.
                UIApplication uiApplication = new UIApplication(doc.Application);

                Element baseE = doc.GetElement(reference);
                foreach (var f in _features)
                {
                    // Cuttings planes and copes have no fallback here and are dropped, and so is a
                    // cut-out or hole that could not be created.
                    Element featureElement = null;
                    switch (f.FeatType)
                    {
                        case RevitFeatureBase.FeatureType.CutOut:
                            var cutFeat = f as RevitCutOut;
                            featureElement = cutFeat.CreateToRevit(uiApplication, baseE);
                            break;
                        case RevitFeatureBase.FeatureType.Hole:
                            var holeFeat = f as RevitHole;
                            featureElement = holeFeat.CreateToRevit(uiApplication, baseE);
                            break;
                    }
                    // The new element's reference stores the feature id, just as the second
                    // transaction does for Advance Steel features.
                    if (featureElement != null)
                        new Reference(featureElement).Insert(f.Id);
                }
            }
        }

        /// <summary>
        /// Reads the element's Advance Steel features, mapping each object type to a feature class;
        /// any unlisted type is skipped.
        /// </summary>
        public void SetFromAS(Document doc, AtomicElement atomicElement)
        {
            if (atomicElement == null) return;

            var featureIds = atomicElement.GetFeatures(true);
            foreach (var fid in featureIds)
            {
                var filerO = Autodesk.AdvanceSteel.CADAccess.DatabaseManager.Open(fid);
                if (filerO != null)
                {
                    RevitFeatureBase f = null;
                    switch (filerO.Type())
                    {
                        case Autodesk.AdvanceSteel.CADAccess.FilerObject.eObjectType.kBeamShortening:
                            f = new RevitCuttingPlane();
                            break;
                        case Autodesk.AdvanceSteel.CADAccess.FilerObject.eObjectType.kBeamNotch2Ortho:
                        case Autodesk.AdvanceSteel.CADAccess.FilerObject.eObjectType.kBeamNotchEx:
                        case Autodesk.AdvanceSteel.CADAccess.FilerObject.eObjectType.kBeamNotch2Rotated:
                            f = new RevitCope();
                            break;
                        case Autodesk.AdvanceSteel.CADAccess.FilerObject.eObjectType.kBeamMultiContourNotch:
                        case Autodesk.AdvanceSteel.CADAccess.FilerObject.eObjectType.kPlateContourNotch:
                            f = new RevitCutOut();
                            break;
                        case Autodesk.AdvanceSteel.CADAccess.FilerObject.eObjectType.kConnectionHoleBeam:
                        case Autodesk.AdvanceSteel.CADAccess.FilerObject.eObjectType.kConnectionHolePlate:
                            {
                                // Only holes with no independent driver are read, and driven holes
                                // are skipped. The hole's own type picks the concrete class
                                // through CreateEmpty.
                                if (filerO.GetIndependentDriver() == null)
                                {
                                    f = RevitHole.CreateEmpty((filerO as ConnectionHoleFeature).Hole.Type);
                                }
                            }
                            break;
                    }

                    if (f != null)
                    {
                        f.SetFromAS(doc, filerO as FeatureObject);

                        _features.Add(f);
                    }
                }
            }
        }

        /// <summary>
        /// Collects features from a Revit element. Subelements and elements with fabrication are
        /// read from their Advance Steel beam, and ownerCS is not used on that path. Other elements
        /// give cut-outs and, for family instances, cutting planes, and each of these is given
        /// ownerCS.
        /// </summary>
        public void SetFromRevit(Document doc, Reference reference, Autodesk.AdvanceSteel.Geometry.Matrix3d ownerCS)
        {
            if (doc == null || reference == null) return;

            var element = doc.GetElement(reference);
            if (reference.IsSubelement() || (element != null && element.HasFabrication()))
            {
                using (FabricationTransaction tran = new FabricationTransaction(doc, true, BIMConnectResManager.GetString("R186")))
                {
                    var filerO = SteelUtils.GetFilerObject(doc, reference);
                    // Only beams are read here; a plate behind the reference adds nothing.
                    if (filerO != null && filerO is Beam)
                    {
                        SetFromAS(doc, filerO as Beam);
                    }
                }
            }
            else
            {
                var cutoutFeatures = ElementFeaturesHelper.GetCutOuts(element, doc);
                foreach (var c in cutoutFeatures)
                {
                    c.OwnerCS = ownerCS;

                    _features.Add(c);
                }

                // Cutting planes are skipped when the IgnoreBeamCutbacksOnExport setting is on.
                if (!BIMConnectSettings.IgnoreBeamCutbacksOnExport && element is FamilyInstance)
                {
                    var cuttingPlanesFeatures = (element as FamilyInstance).GetCuttingPlanesFromFamilyInstance(doc);
                    foreach (var c in cuttingPlanesFeatures)
                    {
                        c.OwnerCS = ownerCS;

                        _features.Add(c);
                    }
                }
            }
        }

        public bool HasFeatures => _features.Count > 0;

        #region Private Methods
        /// <summary>
        /// Adds one feature to an Advance Steel beam, converting lengths with FeetToMM. Notches and
        /// shortenings are attached to the beam before their properties are set, and their unique
        /// ids are recorded with AddPair. Holes are created by the feature itself.
        /// </summary>
        private void AddBeamFeature(Beam beam, RevitFeatureBase feat)
        {
            switch (feat.FeatType)
            {
                case RevitFeatureBase.FeatureType.CutOut:
                    {
                        var cut = feat as RevitCutOut;
                        var polyline = cut.Contour.FeetToMM();
                        // The contour's gravity center picks the beam end. With 200 to the start
                        // and 800 to the end the notch goes on the start; a tie goes to the end.
                        var distToStart = polyline.GravityCenter.DistanceTo(beam.GetPointAtStart());
                        var distToEnd = polyline.GravityCenter.DistanceTo(beam.GetPointAtEnd());

                        var beamEnd = distToStart < distToEnd ? Beam.eEnd._eStart : Beam.eEnd._eEnd;

                        // The polyline normal and a vector perpendicular to it orient the notch.
                        var notch = new Autodesk.AdvanceSteel.Modelling.BeamMultiContourNotch(beam, beamEnd, polyline, polyline.Normal,
                            polyline.Normal.GetPerpVector());

                        beam.AddFeature(notch);

                        // ZClip1 sets the upper clip and ZClip2 the lower one; either may be
                        // absent.
                        if (cut.HasZClip1)
                        {
                            notch.AddUpperClip(cut.ZClip1Distance.FeetToMM());
                        }
                        if (cut.HasZClip2)
                        {
                            notch.AddLowerClip(cut.ZClip2Distance.FeetToMM());
                        }
                        notch.Gap = 0.0;
                        notch.Role = cut.JointTransferID;

                        AddPair(notch.GetUniqueId(), feat.Id);
                    }
                    break;
                case RevitFeatureBase.FeatureType.CuttingPlane:
                    {
                        var cut = feat as RevitCuttingPlane;
                        var cuttingPlane = new BeamShortening();

                        beam.AddFeature(cuttingPlane);

                        cuttingPlane.Role = cut.JointTransferID;
                        // Only the origin is converted; the normal is a direction and is passed as
                        // is.
                        cuttingPlane.Set(cut.Origin.FeetToMM(), cut.Normal);

                        AddPair(cuttingPlane.GetUniqueId(), feat.Id);
                    }
                    break;
                case RevitFeatureBase.FeatureType.Cope:
                    {
                        var cut = feat as RevitCope;
                        var notch =
                            new BeamNotchEx();

                        beam.AddFeature(notch);

                        notch.CS = cut.CS.FeetToMM();
                        notch.Role = cut.JointTransferID;
                        var rad = cut.Radius.FeetToMM();
                        // The sign of the radius picks the corner: 15 gives _eStartOut with 15,
                        // -15 gives _eEndOut with 15, and 0 gives no corner.
                        if (rad > 0)
                        {
                            notch.SetCorner(BeamNotch.eBeamNotchCornerType._eStartOut, rad);
                        }
                        else if (rad < 0)
                        {
                            notch.SetCorner(BeamNotch.eBeamNotchCornerType._eEndOut, -rad);
                        }
                        else
                        {
                            notch.SetCorner(BeamNotch.eBeamNotchCornerType._eNone, 0);
                        }

                        AddPair(notch.GetUniqueId(), feat.Id);
                    }
                    break;
                case RevitFeatureBase.FeatureType.Hole:
                    var hole = feat as RevitHole;
                    // There is no AddPair call here, so no id is written for beam holes in the
                    // second transaction.
                    hole.CreateToAS(beam);
                    break;
            }
        }

        /// <summary>
        /// Plates take only cut-outs and holes; cutting planes and copes fall through the switch
        /// and are dropped.
        /// </summary>
        private void AddPlateFeature(Plate plate, RevitFeatureBase feat)
        {
            switch (feat.FeatType)
            {
                case RevitFeatureBase.FeatureType.CutOut:
                    var cut = feat as RevitCutOut;
                    var polyline = cut.Contour.FeetToMM();
                    var notch = new Autodesk.AdvanceSteel.Modelling.PlateContourNotch(plate, 0, polyline, polyline.Normal,
                        polyline.Normal.GetPerpVector());
                    plate.AddFeature(notch);
                    if (cut.HasZClip1)
                    {
                        notch.AddUpperClip(cut.ZClip1Distance.FeetToMM());
                    }
                    if (cut.HasZClip2)
                    {
                        notch.AddLowerClip(cut.ZClip2Distance.FeetToMM());
                    }
                    notch.Gap = 0.0;
                    notch.Role = cut.JointTransferID;
                    AddPair(notch.GetUniqueId(), feat.Id);
                    break;
                case RevitFeatureBase.FeatureType.Hole:
                    var hole = feat as RevitHole;
                    hole.CreateToAS(plate);
                    break;
            }
        }

        /// <summary>
        /// A duplicate guid keeps the first id it was given.
        /// </summary>
        private void AddPair(Guid guid, int id)
        {
            if (!_guidMap.ContainsKey(guid))
            {
                _guidMap.Add(guid, id);
            }
        }
        #endregion
    }
}
