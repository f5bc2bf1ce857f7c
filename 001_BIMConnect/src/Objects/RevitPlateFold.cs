/*
 * Represents one fold of a folded plate as a plate with an Id and a main-fold flag, plus a
 * relation joining two folds by their Ids. Id is filled from the Advance Steel fold id or the GREX
 * fold ID, and RevitFoldedPlate matches relation ids against it.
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
using BIMConnect.Objects.Features;
using BIMConnect.Utils;
using Plate = Autodesk.AdvanceSteel.Modelling.Plate;


namespace BIMConnect.Objects
{
	public class RevitPlateFold : RevitSteelPlate
	{
		/// <summary>
		/// Id -1 means no fold has been read. It stays -1 if SetFromAS receives a plate that is not
		/// a PlateFold.
		/// </summary>
		public RevitPlateFold()
		{
			IsMainFold = false;
			Id = -1;
		}

		public bool IsMainFold { get; set; }

		public int Id { get; set; }

		public override IGREXObject GetGTCObject(GREXModel model)
		{
			GREXPlateFold aldenorObject = new GREXPlateFoldClass();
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

		public override void SetFromAS(Autodesk.Revit.DB.Document doc, Plate plate)
		{
			base.SetFromAS(doc, plate);
			// A fold is the main one when its parent folded plate's MainFoldId equals its own id.
			if (plate is PlateFold plateFold)
			{
				IsMainFold = plateFold.Parent.MainFoldId == plateFold.Id;
				Id = plateFold.Id;
			}
		}

		/// <summary>
		/// Base fields are read first; the method returns false when the object is not a GREX fold.
		/// </summary>
		public override bool SetFromGTC(IGREXObject grexObject)
		{
			base.SetFromGTC(grexObject);
			if (grexObject is GREXPlateFold plateFold)
			{
				Id = plateFold.ID;
				return true;
			}
			else
			{
				return false;
			}
		}
	}

	public class RevitPlateFoldRelation
	{
		public RevitPlateFoldRelation()
		{
			Radius = 0;
			StartPoint = new Point3d();
			DrivenId = -1;
			DriverId = -1;
		}

		/// <summary>
		/// The start point is the centre of the relation's geometric extents. A missing driver or
		/// driven plate leaves that id at -1.
		/// </summary>
		public RevitPlateFoldRelation(PlateFoldRelation rel) : this()
		{
			if (rel != null) 

			{
				Radius = rel.Radius;
				StartPoint = rel.GeomExtents.Center;

				if (rel.DrivenPlate != null)
				{
					DrivenId = rel.DrivenPlate.Id;
				}
				if (rel.DriverPlate != null)
				{
					DriverId = rel.DriverPlate.Id;
				}
			}
		}

		/// <summary>
		/// The GREX relation supplies only the driven fold, through Fold1, so DriverId stays -1
		/// until the folded plate sets it. Radius goes from metres to millimetres, e.g. 0.005
		/// becomes 5.
		/// </summary>
		public RevitPlateFoldRelation(GREXPlateFoldRelation rel) : this()
		{
			if (rel != null)
			{
				Radius = rel.Radius.MeterToMM();
				StartPoint = rel.StartPoint.ToPoint3d().MeterToMM();
				DrivenId = rel.Fold1.ID;
			}
		}

		public double Radius { get; set; }

		public Point3d StartPoint { get; set; }

		public int DrivenId { get; set; }

		public int DriverId { get; set; }
	}
}
