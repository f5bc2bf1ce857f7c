/*
 * Carries a structural column between Revit and the exchange model in both directions.
 * SetFromRevit or SetFromGTC fills the section naming, the end releases, the rigid link count, the
 * feature manager and a profile-data provider. GetGTCObject and CreateToRevit then take all
 * placement geometry from that provider, so one of the two Set methods must run first: _provider
 * starts null and both later methods call it. From Revit, a fabricated Advance Steel beam behind
 * the reference is tried first, and the plain family instance is read only when that fails.
 */
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.FamilyMapping;
using Autodesk.FamilyMapping.FamilyProfile;
using Autodesk.FamilyMapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BIMConnect.Objects.Features;
using BIMConnect.Utils;
using RvtDwgAddon;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GeometryVector = ADVANCEEXCHANGEMODELLib16.GREXGeometryVector;
using Plane = Autodesk.Revit.DB.Plane;

namespace BIMConnect.Objects
{
    internal class RevitColumn : RevitObject
    {
        /// <summary>
        /// Exports and imports the column's custom features. Its adapter is reset to wrap the
        /// current exchange column before each save or load.
        /// </summary>
        private FeaturesManager<GREXColumn> _featManager;
        /// <summary>
        /// Source of start and end points, normal, mirroring and extensions. It is a GTC, Revit or
        /// Advance Steel implementation, depending on which Set path ran.
        /// </summary>
        private IFamilyProfileDataProvider _provider;
        /// <summary>
        /// Analytical rigid-part count, copied unchanged between the Revit analytical model and the
        /// exchange column.
        /// </summary>
        private int _rigidLinks;
        public IGREXSection Section { get; private set; }
        public string Name { get; set; }
        public string Class { get; set; }
        public string Standard { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        /// <summary>
        /// When true, features are read from Revit with an identity matrix instead of the column's
        /// local frame.
        /// </summary>
        public bool IsConcrete { get; set; }
        /// <summary>
        /// From Revit this holds the top release, and ReleaseEnd holds the bottom release.
        /// </summary>
        public GREXGeometryTorsor ReleaseStart { get; set; }
        public GREXGeometryTorsor ReleaseEnd { get; set; }

        #region Constructor

        public RevitColumn()
            : base()
        {
            _featManager = new FeaturesManager<GREXColumn>();
            _provider = null;
            Section = null;
            _rigidLinks = 0;
            IsConcrete = false;

            ReleaseStart = new GREXGeometryTorsorClass();
            ReleaseEnd = new GREXGeometryTorsorClass();
        }

        #endregion

        #region Abstract methods

        public override IGREXObject GetGTCObject(GREXModel model)
        {
            var column = new GREXColumnClass();

            SetInfo(column);

            //Get the section
            var section = RevitSections.GetSectionFromGTCnames(Standard, Name, SyncType);

            if (section != null && section.Section != null)
            {
                column.SectionStart = section.Section;
                column.SectionEnd = section.Section;
            }
            //Set folder
            LevelStructure levelstruct;
            // TryGetValue leaves levelstruct null for an unknown LevelId, so the folder falls back
            // to the R210 resource text. The folder path is R137/level/project.
            RevitLevels.LevelsTable.TryGetValue(LevelId, out levelstruct);
            string folder = (levelstruct != null ? levelstruct.GTCLevel.Name : BIMConnectResManager.GetString("R210"));
            column.Folder = BIMConnectResManager.GetString("R137") + "/" + folder + "/" + model.ProjectName;
            // Without profile data the column is returned with only info, section and folder, and
            // model.AddObject below is not reached.
            var profileData = _provider.GetProfileData();
            if (profileData == null)
                return column;

            column.Normal = profileData.Normal.ToGeometryVector();
            column.IsMirrored = Convert.ToInt32(profileData.IsMirrored);
            // Revit extensions at the ends become exchange cutbacks, converted from feet to
            // metres.
            column.CutBackStart = profileData.StartExtension.FeetToMeter();
            column.CutBackEnd = profileData.EndExtension.FeetToMeter();
            column.CADStart = (profileData.StartPoint.FeetToMeter()).ToGeometryPoint();
            column.CADEnd = (profileData.EndPoint.FeetToMeter()).ToGeometryPoint();
            // An empty bulge vector describes a straight member.
            column.CADBulge = new GeometryVector();

            column.ReleaseStart = ReleaseStart;
            column.ReleaseEnd = ReleaseEnd;
            // The reference axis is mapped between the two enumerations by integer value.
            column.ReferenceAxis = (eReferenceAxis)profileData.ReferenceAxis;
            column.RigidLinks = _rigidLinks;

            //Export custom features
            _featManager.SetAdapter(new ColumnAdapter(column));
            _featManager.SaveToGTC(model);

            model.AddObject(column);
            return column;
        }

        public override bool SetFromGTC(IGREXObject grexObject)
        {
            // The base result is ignored; only a missing start section makes this method fail.
            // SectionEnd is not read.
            base.SetFromGTC(grexObject);

            var column = (GREXColumn)grexObject;
            if (column.SectionStart == null)
                return false;

            Section = column.SectionStart;

            //Get the item name and class
            Name = Section.Name;
            // An empty Standard falls back to the section class.
            Standard = string.IsNullOrEmpty(Section.Standard) ? Section.Class : Section.Standard;
            if (Section.Family == eSectionFamily.GREXSection_Custom)
            {
                //If name or standard for custom section cannot be retrieved, use column name
                if (string.IsNullOrEmpty(Name) || string.IsNullOrEmpty(Standard))
                {
                    Name = BIMConnectResManager.GetString("R213");
                    Standard = column.Name;

                    //Remove invalid file chars from standard type
                    var invalidChars = string.Concat(Path.GetInvalidFileNameChars()) + string.Concat(Path.GetInvalidPathChars());
                    // Characters invalid in file names or paths are stripped from the substitute
                    // standard, for example a column named "C/1" gives "C1".
                    var invalidRe = new Regex(string.Format(@"[{0}]", Regex.Escape(invalidChars)));
                    Standard = invalidRe.Replace(Standard, "");
                }
            }

            if (Section is IGREXSectionType)
            {
                // Enum.GetName returns null for an undefined value, which leaves Class null.
                // TrimStart removes every leading 'e', so a name "eX" gives "X".
                string type = Enum.GetName(typeof(eProfType), (Section as IGREXSectionType).Type);
                if (!string.IsNullOrEmpty(type))
                    type = type.TrimStart('e');
                Class = type;
            }
            else
                Class = Section.Class;

            // Releases and material are read through TryCatch, so a failing COM property does not
            // abort the import.
            ReleaseStart = RevitLinkUtils.TryCatch(() => column.ReleaseStart);
            ReleaseEnd = RevitLinkUtils.TryCatch(() => column.ReleaseEnd);
            _rigidLinks = column.RigidLinks;

            // Dimensions exist only for sections exposing these parameters and are converted from
            // metres to feet; otherwise Width and Height keep their previous values.
            if (Section.get_HasParameter("WebWidth") != 0)
                Width = Section.get_DoubleParameter("WebWidth").MeterToFeet();

            if (Section.get_HasParameter("WebHeight") != 0)
                Height = Section.get_DoubleParameter("WebHeight").MeterToFeet();

            var material = RevitLinkUtils.TryCatch(() => column.Material);
            IsConcrete = (material != null && material.MaterialType == eMaterialType.kMaterialTypeConcrete);

            // The last flag marks standard typed sections, as opposed to sections known only by
            // class.
            var info = new Utils.FamilyInfoImpl(SyncType, Standard, Name, Class, true, Section is IGREXSectionType);

            // Placement geometry for CreateToRevit now comes from the exchange column itself.
            _provider = new GTCColumnProfileData(column, info);
            _featManager.SetAdapter(new ColumnAdapter(column));
            _featManager.SetFromGTC();

            return true;
        }

        public override bool SetFromRevit(Document doc, Reference reference)
        {
            // The base result is overwritten by the fabrication attempt on the next step.
            bool res = base.SetFromRevit(doc, reference);

            var elem = doc.GetElement(reference);

            // If the fabricated Advance Steel beam was exported, the family instance branch below
            // is skipped.
            res = ExportBeamWithFabrication(doc, reference);

            if (!res && elem != null && elem is FamilyInstance)
            {
                var column = elem as FamilyInstance;
                IsConcrete = column.IsConcreteColumn();
                // The concrete flag is passed on so the section lookup can tell concrete from
                // steel profiles.
                var sectionData = RevitSections.ExportSection(column, SyncType, IsConcrete);

                if (sectionData == null || sectionData.Section == null)
                    return false;

                Section = sectionData.Section;
                Name = Section.Name;
                Class = Section.Class;
                Standard = Section.Standard;

                // The top release becomes the start torsor and the bottom release becomes the end
                // torsor.
                ReleaseStart = RevitReleases.GetTorsor(column.GetAnalyticalModel(), RevitReleases.ReleaseTop);
                ReleaseEnd = RevitReleases.GetTorsor(column.GetAnalyticalModel(), RevitReleases.ReleaseBottom);

                var analyticalModel = elem.GetAnalyticalModel();
                if (analyticalModel != null)
                {
                    var param = analyticalModel.get_Parameter(BuiltInParameter.STRUCTURAL_ANALYTICAL_MODEL_RIGID_PART_COUNT);
                    _rigidLinks = ParameterUtils.GetParameterValue<int>(param);
                }

                // The family mapping and cutback settings are captured now, when the provider is
                // built.
                _provider = new RevitColumnProfileData(column, doc, sectionData.ProfileInfo, BIMConnectSettings.AllowFamilyMapping, BIMConnectSettings.IgnoreBeamCutbacksOnExport);

                // The inverse of the physical frame at the start maps feature geometry into the
                // column's local coordinates. Concrete columns use identity instead.
                var matrix = RevitGeometryUtils.GetMatPhysCSStart(_provider).GetInverse();

                _featManager.SetFromRevit(doc, reference, (!IsConcrete ? matrix : Matrix3d.kIdentity));

                res = true;

            }

            return res;
        }

        private bool ExportBeamWithFabrication(Document doc, Reference reference)
        {
            bool exported = false;
            var elem = doc.GetElement(reference);
            // The Advance Steel object is sought only for subelement references or elements that
            // carry fabrication data.
            if (reference.IsSubelement() || (elem != null && elem.HasFabrication()))
            {
                using (var transaction = new FabricationTransaction(doc, true, BIMConnectResManager.GetString("R186")))
                {
                    var fObj = SteelUtils.GetFilerObject(doc, reference);

                    // Only a filer object that is a Beam is handled; anything else leaves exported
                    // false.
                    if (fObj != null && fObj is Beam)
                    {
                        var beam = fObj as Beam;

                        IsConcrete = false;

                        var sectionData = RevitSections.ExportSection(beam, SyncType);

                        if (sectionData == null || sectionData.Section == null)
                        {
                            exported = false;
                        }
                        else
                        {
                            Section = sectionData.Section;
                            Name = Section.Name;
                            Class = Section.Class;
                            Standard = Section.Standard;

                            // Geometry then comes from the steel beam rather than the Revit
                            // instance.
                            _provider = new ASBeamProfileData(beam);
                            _featManager.SetFromAS(doc, beam);

                            exported = true;
                        }
                    }
                }
            }

            return exported;
        }

        public override Element CreateToRevit(UIApplication app, Element element)
        {
            var doc = RevitLinkUtils.getActiveDocument(app);

            // Fails with null when no profile data is available, before anything is created.
            var profileData = _provider.GetProfileData();
            if (profileData == null)
                return null;


            Level level = null;
            // The named level is preferred; otherwise a level is chosen from the start point's
            // elevation.
            LevelStructure levelStruct = RevitLevels.GetLevelByName(LevelId);
            if (levelStruct != null)
                level = levelStruct.RevitLevel as Level;
            else
                level = RevitLevels.GetRevitLevel(app, profileData.StartPoint.Z, 0);

            var symbol = RevitSymbols.GetOrCreateSymbol<FamilySymbol>(app, this);
            if (symbol == null)
                return null;

            // Revit requires a family symbol to be active before an instance of it is placed.
            if (!symbol.IsActive)
                symbol.Activate();

            var column = doc.Create.NewFamilyInstance(profileData.StartPoint, symbol, level, StructuralType.Column);
            if (column == null)
                return null;

            if (profileData.IsMirrored)
            {
                // The plane passes through the start point with normal (start − end) × profile
                // normal, so it contains the axis and the profile normal. The column is mirrored
                // in place rather than copied.
                var plane = Plane.CreateByNormalAndOrigin(profileData.StartPoint.Subtract(profileData.EndPoint).CrossProduct(profileData.Normal), profileData.StartPoint);
                ElementTransformUtils.MirrorElements(doc, new List<ElementId> { column.Id }, plane, false);
            }

            var param = column.get_Parameter(BuiltInParameter.STRUCTURAL_ANALYTICAL_ALIGNMENT);
            // The analytical alignment is set to the projection plane's center.
            ParameterUtils.SetParameterValue<int>(ref param, (int)Autodesk.Revit.DB.Structure.StructuralAlignment.ProjectionPlane.Center);

            var location = column.Location as LocationCurve;
            var line = Line.CreateBound(profileData.StartPoint, profileData.EndPoint);
            // The location line is replaced so the column follows the exact start and end points
            // rather than its level-based height; a column placed at a point has no line, and
            // SetOptions gives it its height from the end points' levels.
            if (line != null && location != null)
                location.Curve = line;

            ColumnUtils.SetReleases(column, ReleaseStart, ReleaseEnd);

            ColumnUtils.SetOptions(column, app, profileData);

            var analyticalModel = column.GetAnalyticalModel();
            if (analyticalModel != null)
            {
                param = analyticalModel.get_Parameter(BuiltInParameter.STRUCTURAL_ANALYTICAL_MODEL_RIGID_PART_COUNT);
                ParameterUtils.SetParameterValue<int>(ref param, _rigidLinks);
            }

            SetMaterial(column);

            // Regenerating first lets the fabrication steps see the updated geometry and
            // parameters.
            doc.Regenerate();

            SteelUtils.AddFabricationInformationForUnfoldedProfile(column, doc, Section, profileData);

            var featuresAdded = false;
            // An Advance Steel beam is needed only for a coating other than "-" or for custom
            // features.
            if ((!string.IsNullOrEmpty(Coating) && !Coating.Equals("-")) || _featManager.HasFeatures)
            {
                using (var ts = new FabricationTransaction(doc, false, BIMConnectResManager.GetString("R208"), true))
                {
                    // The transaction is committed only when a Beam was created and received
                    // coating, phase, note and joint ID; otherwise nothing in it is kept.
                    var obj = SteelUtils.AddFabricationInformationForRevitElements(doc, new List<Reference> { new Reference(column) }).FirstOrDefault();
                    if (obj != null && obj is Beam)
                    {
                        featuresAdded = true;
                        (obj as Beam).Coating = Coating;
                        (obj as Beam).Assembly = Phase;
                        (obj as Beam).Note = PostIt;
                        (obj as Beam).Role = JointTransferID;

                        ts.Commit();
                    }
                }
            }

            // Features are created on the column reference whether or not a fabrication beam was
            // added.
            _featManager.CreateToRevit(doc, new Reference(column));


            // Extensions are applied through Revit only when no fabrication beam was set up.
            if (!featuresAdded)
                ColumnUtils.SetExtensions(column, profileData);

            return column;
        }

        public override SyncObjectType SyncType
        {
            get { return SyncObjectType.Column; }
        }

        #endregion
    }
}
