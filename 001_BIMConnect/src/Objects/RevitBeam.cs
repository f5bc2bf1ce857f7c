/*
 * Converts a beam between a Revit family instance or Advance Steel beam and a GREX beam object, in
 * both directions. SetFromRevit (trying the fabrication path first) or SetFromGTC fills the
 * section, names, releases and concrete flag, and sets the profile data provider. GetGTCObject and
 * CreateToRevit then read all geometry from that provider, so one of the SetFrom methods has to
 * run before either of them. The features manager is pointed at the current GREX beam each time
 * data moves.
 */
namespace BIMConnect.Objects
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Text.RegularExpressions;
  using ADVANCEEXCHANGEMODELLib16;
  using Autodesk.AdvanceSteel.Geometry;
  using Autodesk.AdvanceSteel.CADAccess;
  using Autodesk.AdvanceSteel.ConstructionTypes;
  using Autodesk.AdvanceSteel.Modelling;
  using Autodesk.FamilyMapping;
  using Autodesk.FamilyMapping.FamilyProfile;
  using Autodesk.FamilyMapping.Utils;
  using Autodesk.Revit.DB;
  using Autodesk.Revit.DB.Structure;
  using Autodesk.Revit.UI;
  using BIMConnect.Utils;
  using Features;
  using RvtDwgAddon;

  public class RevitBeam : RevitObject
  {
    #region private members

    /// <summary>
    /// Moves beam features. Its adapter is bound to whichever GREX beam is being read or written
    /// before each transfer.
    /// </summary>
    FeaturesManager<GREXBeam> _featManager;
    /// <summary>
    /// Supplies the profile geometry. It is a Revit, Advance Steel or GTC provider depending on
    /// which SetFrom path ran last, and it stays null until one of them does.
    /// </summary>
    IFamilyProfileDataProvider _provider;
    /// <summary>
    /// Holds the analytical rigid-link option read on Revit export and written back in
    /// CreateToRevit. It stays 0 when the beam came from GTC.
    /// </summary>
    int _rigidLinks;

    #endregion

    #region Constructors

    /// <summary>
    /// Releases start as fresh torsors so that GetGTCObject and CreateToRevit have values to pass
    /// on even if no release was read.
    /// </summary>
    public RevitBeam()
    {
      _featManager = new FeaturesManager<GREXBeam>();
      _provider = null;
      Section = null;
      _rigidLinks = 0;
      ReleaseStart = new GREXGeometryTorsorClass();
      ReleaseEnd = new GREXGeometryTorsorClass();
    }
    #endregion

    #region Override functions

    /// <summary>
    /// Builds a GREX beam from the stored names and the provider's geometry, adds it to the model
    /// and returns it.
    /// </summary>
    public override IGREXObject GetGTCObject(GREXModel model)
    {
      GREXBeam beam = new GREXBeamClass();
      SetInfo(beam);
      // The section is looked up again by Standard and Name rather than taken from Section, so
      // both names must be resolvable.
      var sectStructure = RevitSections.GetSectionFromGTCnames(Standard, Name, SyncType);
      if (sectStructure != null && sectStructure.Section != null)
      {
        beam.SectionStart = sectStructure.Section;
        beam.SectionEnd = sectStructure.Section;
      }

      RevitLevels.LevelsTable.TryGetValue(LevelId, out LevelStructure levelStructure);
      // An unknown LevelId falls back to a resource string, giving a folder of the form
      // resource/level/project.
      string levelString = levelStructure != null ? ((IGREXLevel)levelStructure.GTCLevel).Name : BIMConnectResManager.GetString("R210");
      beam.Folder = $"{BIMConnectResManager.GetString("R136")}/{levelString}/{model.ProjectName}";

      FamilyProfileData profileData = _provider.GetProfileData();
      // Without profile data the beam is returned with only its info, section and folder set, and
      // it is never added to the model.
      if (profileData == null)
        return beam;

      beam.Normal = profileData.Normal.ToGeometryVector();
      beam.IsMirrored = Convert.ToInt32(profileData.IsMirrored);
      beam.CADStart = profileData.StartPoint.FeetToMeter().ToGeometryPoint();
      beam.CADEnd = profileData.EndPoint.FeetToMeter().ToGeometryPoint();
      // The bulge is the mid point minus the chord mid point. For example, start (0,0,0), end
      // (10,0,0) and mid (5,2,0) in feet give a chord mid of (5,0,0) and a bulge of (0,2,0), which
      // is about (0,0.61,0) in meters.
      if (profileData.MidPoint != null)
      {
        XYZ startEnd = RevitLinkUtils.GetMidPoint(profileData.StartPoint, profileData.EndPoint);
        XYZ bulge = profileData.MidPoint.Subtract(startEnd);
        beam.CADBulge = bulge.FeetToMeter().ToGeometryVector();
      }
      else
        beam.CADBulge = new GREXGeometryVectorClass();

      beam.ReleaseStart = ReleaseStart;
      beam.ReleaseEnd = ReleaseEnd;
      // The reference axis is cast by its numeric value, so both enums must keep matching values.
      beam.ReferenceAxis = (eReferenceAxis)profileData.ReferenceAxis;
      beam.CutBackStart = profileData.StartExtension.FeetToMeter();
      beam.CutBackEnd = profileData.EndExtension.FeetToMeter();

      (beam as IGREXObject4).OffsetOnX = profileData.OffsetOnY.FeetToMeter();
      (beam as IGREXObject4).OffsetOnY = profileData.OffsetOnZ.FeetToMeter();

      // The adapter is bound to the new beam before saving, so the features are written onto this
      // object.
      _featManager.SetAdapter(new BeamAdapter(beam));
      _featManager.SaveToGTC(model);

      model.AddObject(beam);
      return beam;
    }

    /// <summary>
    /// Reads the section, names, releases, dimensions and material from a GREX beam. It returns
    /// false when there is no start section, and the end section is never read.
    /// </summary>
    public override bool SetFromGTC(IGREXObject grexObject)
    {
      base.SetFromGTC(grexObject);

      var beam = (GREXBeam)grexObject;

      if (beam.SectionStart == null)
        return false;

      Section = beam.SectionStart;

      Name = Section.Name;
      // An empty Standard falls back to the section's Class.
      Standard = string.IsNullOrEmpty(Section.Standard) ? Section.Class : Section.Standard;
      if (Section.Family == eSectionFamily.GREXSection_Custom)
      {
        // A custom section with no name or standard gets a placeholder name, and the GREX beam
        // name becomes the standard once characters that are invalid in file names and paths are
        // stripped. For example, "HEA/200:x" becomes "HEA200x".
        if (string.IsNullOrEmpty(Name) || string.IsNullOrEmpty(Standard))
        {
          Name = BIMConnectResManager.GetString("R213");
          Standard = beam.Name;
          string invalid = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
          var r = new Regex($"[{Regex.Escape(invalid)}]");
          Standard = r.Replace(Standard, "");
        }
      }

      if (Section is IGREXSectionType)
      {
        // Class becomes the enum name of the profile type with every leading 'e' trimmed. A value
        // that is not defined in the enum gives a null Class.
        string name = Enum.GetName(typeof(eProfType), ((IGREXSectionType)Section).Type);
        if (!string.IsNullOrEmpty(name))
          name = name.TrimStart('e');
        Class = name;
      }
      else 
        Class = Section.Class;

      ReleaseStart = RevitLinkUtils.TryCatch(() => beam.ReleaseStart);
      ReleaseEnd = RevitLinkUtils.TryCatch(() => beam.ReleaseEnd);

      // Section parameters are in meters and converted to feet. A missing parameter leaves Width
      // or Height at its previous value.
      if (Section.get_HasParameter("WebWidth") != 0)
        Width = Section.get_DoubleParameter("WebWidth").MeterToFeet();

      if (Section.get_HasParameter("WebHeight") != 0)
        Height = Section.get_DoubleParameter("WebHeight").MeterToFeet();

      GREXMaterial material = RevitLinkUtils.TryCatch(() => beam.Material);
      // Only a material that exists and has the concrete type marks the beam as concrete.
      IsConcrete = material != null && material.MaterialType == eMaterialType.kMaterialTypeConcrete;

      // The family info is built from the names resolved above, so it reflects the placeholder and
      // stripped standard for custom sections.
      FamilyInfoImpl fi = new FamilyInfoImpl(SyncType, Standard, Name, Class, true, Section is IGREXSectionType);
      _provider = new GTCBeamProfileData(beam, fi);
      _featManager.SetAdapter(new BeamAdapter(beam));
      _featManager.SetFromGTC();
      return true;
    }

    /// <summary>
    /// Exports a Revit beam. The Advance Steel fabrication path is tried first, and a plain family
    /// instance is read only if that path fails.
    /// </summary>
    public override bool SetFromRevit(Autodesk.Revit.DB.Document doc, Reference reference)
    {
      bool rc = base.SetFromRevit(doc, reference);
      Element element = doc.GetElement(reference);

      rc = ExportBeamWithFabrication(doc, reference);

      if (!rc && element != null && element is FamilyInstance)
      {
        // revit part
        FamilyInstance beam = element as FamilyInstance;
        IsConcrete = beam.IsConcreteBeam();
        // A missing section makes the export fail with false.
        var structureSetions = RevitSections.ExportSection(beam, SyncType, IsConcrete);
        if (structureSetions == null || structureSetions.Section == null)
          return false;
        Section = structureSetions.Section;
        Name = Section.Name;
        Class = Section.Class;
        Standard = Section.Standard;
        // Both releases are read from the element's analytical model.
        ReleaseStart = RevitReleases.GetTorsor(element.GetAnalyticalModel(), RevitReleases.ReleaseStart);
        ReleaseEnd = RevitReleases.GetTorsor(element.GetAnalyticalModel(), RevitReleases.ReleaseEnd);

        AnalyticalModel analModel = element.GetAnalyticalModel();
        if (analModel != null)
        {
          Parameter para = analModel.get_Parameter(BuiltInParameter.STRUCTURAL_ADD_RIGID_LINKS_DURING_ANALYTICAL);
          // The rigid-link option is kept only when an analytical model exists, otherwise
          // _rigidLinks keeps its earlier value.
          _rigidLinks = para.GetParameterValue<int>();
        }
        // Two user settings decide whether family mapping is allowed and whether beam cutbacks are
        // ignored on export.
        _provider = new RevitBeamProfileData(element, doc, structureSetions.ProfileInfo, BIMConnectSettings.AllowFamilyMapping, BIMConnectSettings.IgnoreBeamCutbacksOnExport);

        // if it is not concrete, we just want to get the position of the extrusion and move it to identity
        Matrix3d physCSStartInverse = BIMConnect.Utils.RevitGeometryUtils.GetMatPhysCSStart(_provider).GetInverse();
        Matrix3d moveExtrusionToIdentity = IsConcrete ? Matrix3d.kIdentity : physCSStartInverse;
        _featManager.SetFromRevit(doc, reference, moveExtrusionToIdentity);

        return true;
      }
      return rc;
    }

    /// <summary>
    /// Places a new structural beam instance along the provider's curve and then applies releases,
    /// options, rigid links, material, joins, fabrication data and features. It returns null when
    /// the profile data, the symbol or the instance is missing, or when the beam has zero length.
    /// </summary>
    public override Element CreateToRevit(UIApplication app, Element element)
    {
      Document doc = app.getActiveDocument();
      FamilyProfileData profileData = _provider.GetProfileData();
      if (profileData == null)
        return null;

      Autodesk.Revit.DB.Level level = null;
      // A known level is used directly. Otherwise a level is looked up from the start point's
      // height.
      LevelStructure LevelStructure = RevitLevels.GetLevelByName(LevelId);
      if (LevelStructure != null)
        level = (LevelStructure.RevitLevel as Autodesk.Revit.DB.Level);
      else
        level = RevitLevels.GetRevitLevel(app, profileData.StartPoint.Z, 0);

      FamilySymbol symbol = RevitSymbols.GetOrCreateSymbol<FamilySymbol>(app, this);

      if (symbol == null)
        return null;
      // The symbol is activated before it is used to place the instance.
      if (!symbol.IsActive)
        symbol.Activate();

      // Revit does not support zero length elements to be inserted into Revit
      if (profileData.StartPoint.IsAlmostEqualTo(profileData.EndPoint, 0.0001))
        return null;
            
      Autodesk.Revit.DB.Curve curve = RevitLinkUtils.CreateCurve(profileData.StartPoint, profileData.EndPoint, profileData.MidPoint);
      FamilyInstance familyInstance = doc.Create.NewFamilyInstance(curve, symbol, level, Autodesk.Revit.DB.Structure.StructuralType.Beam);

      if (familyInstance == null)
        return null;

      familyInstance.SetReleases(ReleaseStart, ReleaseEnd);
      familyInstance.SetOptions(app, profileData);

      Parameter para = null;
      // retrieve the analyticalModel to get the access to the rigid link option
      AnalyticalModel analModel = familyInstance.GetAnalyticalModel();
      if (analModel != null)
      {
        para = analModel.get_Parameter(BuiltInParameter.STRUCTURAL_ADD_RIGID_LINKS_DURING_ANALYTICAL);
        // Writes back the rigid-link value captured on export, which is 0 for beams that came from
        // GTC.
        ParameterUtils.SetParameterValue(ref para, _rigidLinks);
      }

      SetMaterial(familyInstance);
      if (BIMConnectSettings.DisableJoin)
      {
        // Joins are disallowed at end index 0 (start) and then at index 1 (end). A failure at
        // either end is swallowed, so the beam is still returned.
        try
        {
          /*start*/
          StructuralFramingUtils.DisallowJoinAtEnd(familyInstance, 0);
          /*end*/
          StructuralFramingUtils.DisallowJoinAtEnd(familyInstance, 1);
        }
        catch (Exception e)
        {
          // do not know how to disable the join, for now we just ignore it
        }
      }

      // Regenerates the document so the new instance is current before fabrication data is
      // attached to it.
      doc.Regenerate();
      SteelUtils.AddFabricationInformationForUnfoldedProfile(familyInstance, doc, Section, profileData);

      bool featuresAdded = false;
      // Coating counts only when it is non-empty and not "-". Either such a coating or the
      // presence of any features is enough to add an Advance Steel element.
      if (!string.IsNullOrEmpty(Coating) && !(Coating.Equals("-")) || _featManager.HasFeatures)
      {
        using (var ft = new FabricationTransaction(doc, false, BIMConnectResManager.GetString("R214"), true))
        {
          /* if we need to add features and/or coating, 
           * we must add an ADS element to do so
           */
          FilerObject filerObj = SteelUtils.AddFabricationInformationForRevitElements(doc, new List<Reference>() { new Reference(familyInstance) }).FirstOrDefault();

          // Commit runs only when the added element is an Advance Steel beam, and only then are
          // its coating, assembly, note and role copied from this object.
          if (filerObj != null && filerObj is Autodesk.AdvanceSteel.Modelling.Beam)
          {
            featuresAdded = true;
            var ds = filerObj as Autodesk.AdvanceSteel.Modelling.Beam;
            ds.Coating = this.Coating;
            ds.Assembly = this.Phase;
            ds.Note = this.PostIt;
            ds.Role = this.JointTransferID;
            ft.Commit();
          }
        }
      }
      _featManager.CreateToRevit(doc, new Reference(familyInstance));
      // Extensions from the profile data are applied only when no Advance Steel element was added
      // in the step above.
      if (!featuresAdded)
        familyInstance.SetExtensions(profileData);
      return familyInstance;
    }
    #endregion
    #region public properties

    /// <summary>
    /// Fixed as Beam and passed to the section lookups and to the family info.
    /// </summary>
    public override SyncObjectType SyncType { get { return SyncObjectType.Beam; } }

    public string Name { get; set; } = string.Empty;

    public string Class { get; set; } = string.Empty;

    public string Standard { get; set; } = string.Empty;

    public double Width { get; set; }

    public double Height { get; set; }

    public bool IsConcrete { get; set; }

    /// <summary>
    /// Assigned only by the SetFrom paths, and reused in CreateToRevit for the unfolded-profile
    /// fabrication data.
    /// </summary>
    public IGREXSection Section { get; private set; }

    public GREXGeometryTorsor ReleaseStart { get; set; }

    public GREXGeometryTorsor ReleaseEnd { get; set; }

    #endregion

    #region private functions

    /// <summary>
    /// Handles a sub-element reference or an element that has fabrication data. It returns true
    /// only when the reference resolves to an Advance Steel beam whose section can be exported.
    /// </summary>
    bool ExportBeamWithFabrication(Autodesk.Revit.DB.Document doc, Reference reference)
    {
      bool rc = false;

      Element element = doc.GetElement(reference);
      if (reference.IsSubelement() || (element != null && element.HasFabrication()))
      {
        using (var fabricationTrans = new FabricationTransaction(doc, true, BIMConnectResManager.GetString("R186")))
        {
          FilerObject filerObj = SteelUtils.GetFilerObject(doc, reference);

          if (filerObj != null && filerObj is Autodesk.AdvanceSteel.Modelling.Beam)
          {
            // An Advance Steel beam is always treated as steel.
            IsConcrete = false;
            var beam = filerObj as Autodesk.AdvanceSteel.Modelling.Beam;
            var sections = RevitSections.ExportSection(beam, SyncType);
            // This return leaves the using block, so the transaction is disposed without anything
            // else happening.
            if (sections == null || sections.Section == null)
              return false;
            Section = sections.Section;
            Name = Section.Name;
            Class = Section.Class;
            Standard = Section.Standard;
            _provider = new ASBeamProfileData(beam);
            _featManager.SetFromAS(doc, beam);
            rc = true;
          }
        }
      }
      return rc;
    }
    #endregion
  }
}
