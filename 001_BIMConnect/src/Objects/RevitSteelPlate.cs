/*
 * Stores a steel plate's thickness, offset, outer contour, normal and coordinate system in
 * millimetres, and converts them to and from Advance Steel, Revit and the GREX exchange model,
 * which uses metres. Plate features go through _featManager, whose adapter is set to the GREX
 * plate just before features are saved or read. Folds and folded plates reuse these members, and a
 * FoldedPlate is read through its main fold.
 */
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.CADLink.Database;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modeler.BodyContext;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.FamilyMapping;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BIMConnect.Objects.Features;
using BIMConnect.Utils;
using RvtDwgAddon;
using System;
using Plate = Autodesk.AdvanceSteel.Modelling.Plate;

namespace BIMConnect.Objects
{
	public class RevitSteelPlate : RevitObject
	{
		/// <summary>
		/// Derived classes share this manager and set its adapter in the same way before each save
		/// or load.
		/// </summary>
		protected FeaturesManager<GREXPlate> _featManager;

		public RevitSteelPlate()
		{
			Thickness = 0;
			Offset = 0;
			Contour = new Polyline3d();
			Normal = new Vector3d();
			CS = new Matrix3d();
			_featManager = new FeaturesManager<GREXPlate>();
		}

		public override SyncObjectType SyncType
		{
			get
			{
				return SyncObjectType.Plate;
			}
		}

		/// <summary>
		/// The plate is created from Contour alone, and thickness and properties are set
		/// afterwards. If Plate.Create returns null, nothing is written or committed. Features and
		/// material are applied only when a Revit element is found by the unique id.
		/// </summary>
		public override Element CreateToRevit(UIApplication app, Element element)
		{
			Autodesk.Revit.DB.Document doc = RevitLinkUtils.getActiveDocument(app);
			Element revitElement = null;
			Guid uniqueId = Guid.Empty;

			using (FabricationTransaction transaction = new FabricationTransaction(doc, false, BIMConnectResManager.GetString("R185"), true))
			{
				var plate = Plate.Create(Contour);
				if (plate != null)
				{
					plate.Thickness = this.Thickness;

					plate.Coating = this.Coating;
					plate.Assembly = this.Phase;
					plate.Note = this.PostIt;
					plate.Role = this.JointTransferID;

					plate.WriteToDb();
					uniqueId = plate.GetUniqueId();
					transaction.Commit();
				}
			}

			revitElement = SteelUtils.GetElement(doc, uniqueId);
			if (revitElement != null)
			{
				_featManager.CreateToRevit(doc, new Reference(revitElement));
				SetMaterial(revitElement);
			}

			return revitElement;
		}

		public override IGREXObject GetGTCObject(GREXModel model)
		{
			GREXPlate aldenorObject = new GREXPlateClass();

			SetInfo(aldenorObject);
			aldenorObject.Thickness = Thickness.MMToMeter();
			aldenorObject.Offset = Offset.MMToMeter();

			aldenorObject.Normal = Normal.ToGeometryVector();
			aldenorObject.AddPolyline(Contour.MMToMeter());
			_featManager.SetAdapter(new PlateAdapter(aldenorObject));
			_featManager.SaveToGTC(model);

			model.AddObject(aldenorObject);
			return aldenorObject;
		}

		/// <summary>
		/// After reading, the contour is moved along Normal by Offset, e.g. an offset of -10 mm
		/// with normal (0,0,1) lowers every vertex by 10 mm. CS is then derived from the moved
		/// contour. The method returns true whatever the base call returns.
		/// </summary>
		public override bool SetFromGTC(IGREXObject grexObject)
		{
			var res = base.SetFromGTC(grexObject);
			var grexPlate = grexObject as GREXPlate;

			Thickness = grexPlate.Thickness.MeterToMM();
			Offset = grexPlate.Offset.MeterToMM();
			Contour = grexPlate.ToPolyline().MeterToMM();
			Normal = grexPlate.Normal.ToVector3d();
			Contour.TransformBy(Matrix3d.GetTranslation(Offset * Normal));
			CS = RevitGeometryUtils.GetCS(Contour);

			_featManager.SetAdapter(new PlateAdapter(grexPlate));
			_featManager.SetFromGTC();

			return true;
		}

		/// <summary>
		/// Returns true only when an Advance Steel object matches the reference; that object is
		/// then read as a Plate.
		/// </summary>
		public override bool SetFromRevit(Autodesk.Revit.DB.Document doc, Reference reference)
		{
			base.SetFromRevit(doc, reference);
			bool res = false;
			using (FabricationTransaction transaction = new FabricationTransaction(doc, bUIUpdate: true, strTransactionName: BIMConnectResManager.GetString("R187")))
			{
				FilerObject filerObject = SteelUtils.GetFilerObject(doc, reference);
				if (filerObject != null)
				{
					res = true;
					SetFromAS(doc, filerObject as Plate);
				}
			}

			return res;
		}

		/// <summary>
		/// A null plate leaves every field unchanged. Offset follows Portioning: thickness 20 with
		/// portioning 0.5 gives -10, and portioning 1 gives 0. The contour is taken in the global
		/// body context, and CS is derived from it.
		/// </summary>
		public virtual void SetFromAS(Autodesk.Revit.DB.Document doc, Plate plate)
		{
			if (plate == null)
			{
				return;
			}
			Plate plateToUse = plate;
			if (plate is FoldedPlate)
			{
				plateToUse = (plate as FoldedPlate).MainFold;
			}

			Thickness = plateToUse.Thickness;
			Offset = -(1 - plateToUse.Portioning) * plateToUse.Thickness;
			Normal = plateToUse.PlateNormal;
			Contour = plateToUse.GetOuterContour(new Matrix3d(), false, true, eBodyContext.eBodyGlobalContext);
			CS = RevitGeometryUtils.GetCS(Contour);
			_featManager.SetFromAS(doc, plateToUse);
		}

		public double Thickness { get; set; }

		public double Offset { get; set; }

		public Polyline3d Contour { get; set; }

		public Vector3d Normal { get; set; }

		public Matrix3d CS { get; set; }
	}
}
