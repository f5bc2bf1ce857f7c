/*
 * Converts a folded steel plate between Advance Steel, the Revit model and the GREX exchange
 * model, together with its folds (Folds) and the relations that join one fold to another
 * (Relations). Relations name their driver and driven folds by Id. Every conversion first builds a
 * dictionary from that Id to its own side's fold object, then wires the relations through it.
 * CreateToRevit builds standalone folds and then a folded plate from the main fold, and extends
 * that plate fold by fold inside one transaction. GetGTCObject and SetFromGTC write and read the
 * same structure through GREX objects.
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
using System.Collections.Generic;
using System.Linq;
using Plane = Autodesk.AdvanceSteel.Geometry.Plane;

namespace BIMConnect.Objects
{
	public class RevitFoldedPlate : RevitSteelPlate
	{
		/// <summary>
		/// Both lists start empty. SetFromRevit and SetFromGTC append to them without clearing them
		/// first.
		/// </summary>
		public RevitFoldedPlate()
		{
			Folds = new List<RevitPlateFold>();
			Relations = new List<RevitPlateFoldRelation>();
		}

		public override SyncObjectType SyncType
		{
			get
			{
				return SyncObjectType.Plate;
			}
		}

		public override Element CreateToRevit(UIApplication app, Element element)
		{
			Autodesk.Revit.DB.Document doc = RevitLinkUtils.getActiveDocument(app);
			Element revitElement = null;
			Guid uniqueId = Guid.Empty;

			// One transaction covers the folds, the plate and every join. The Revit element is
			// looked up only after the transaction has closed.
			using (FabricationTransaction transaction = new FabricationTransaction(doc, false, BIMConnectResManager.GetString("R185"), true))
			{
				Dictionary<int, PlateFold> nativeFolds = new Dictionary<int, PlateFold>();
				// Each fold becomes a standalone PlateFold whose plane passes through the fold's
				// first contour vertex. The 100 by 100 size is replaced when SetOuterContour
				// applies the real contour. Loop objects reported as outer loops are opened and
				// deleted. Fold ids must be distinct, because Dictionary.Add throws on a repeated
				// key.
				for (int i = 0; i < Folds.Count; i++)
				{
					Plane plane = new Plane(Folds[i].Contour.Vertices[0], Folds[i].Normal);
					var fold = new PlateFold(plane, plane.Origin, 100, 100, Folds[i].Thickness);
					fold.SetOuterContour(Folds[i].Contour, out IEnumerable<ObjectId> outerLoops, out IEnumerable<ObjectId> innerLoops);
					foreach (ObjectId outer in outerLoops)
					{
						FilerObject pLoopObject = DatabaseManager.Open(outer);
						if (pLoopObject != null)
						{
							pLoopObject.DelFromDb();
						}
					}
					nativeFolds.Add(Folds[i].Id, fold);
				}

				// The folded plate takes the main fold's plane and thickness. It is written to the
				// database before its properties and main-fold contour are set.
				RevitPlateFold main = Folds.FirstOrDefault(x => x.IsMainFold);
				var plane2 = new Plane(main.Contour.Vertices[0], main.Normal);
				var foldedPlate = new FoldedPlate(plane2, plane2.Origin, 100, 100, main.Thickness);
				foldedPlate.WriteToDb();

				foldedPlate.Coating = this.Coating;
				foldedPlate.Assembly = this.Phase;
				foldedPlate.Note = this.PostIt;
				foldedPlate.Role = this.JointTransferID;

				foldedPlate.MainFold.SetOuterContour(main.Contour, out IEnumerable<ObjectId> outers, out IEnumerable<ObjectId> inners);
				foreach (ObjectId outer in outers)
				{
					FilerObject pLoopObject = DatabaseManager.Open(outer);
					if (pLoopObject != null)
					{
						pLoopObject.DelFromDb();
					}
				}
				// The main fold's relations are driven by the plate's own main fold.
				nativeFolds[main.Id] = foldedPlate.MainFold;

				// Relations are grouped by driver, and the driver's fold index in the plate is
				// passed to ExtendBy, so a driver must be joined to the plate before the folds it
				// drives.
				List<IGrouping<int, RevitPlateFoldRelation>> groupedRevitPlateFolds = Relations.GroupBy(x => x.DriverId).ToList();

				// GroupBy yields groups in the order in which each DriverId first appears in
				// Relations, so that order sets the join order. A relation is skipped when its
				// driver or driven id has no fold, or when that id maps to null.
				for (int nPlateFold = 0; nPlateFold < groupedRevitPlateFolds.Count(); nPlateFold++)
				{
					foreach (var relationsInFold in groupedRevitPlateFolds[nPlateFold])
					{
						PlateFold driver = null;
						if (nativeFolds.TryGetValue(relationsInFold.DriverId, out driver))
						{
							if (driver != null)
							{
								PlateFold drivenFold = null;
								if (nativeFolds.TryGetValue(relationsInFold.DrivenId, out drivenFold))
								{
									if (drivenFold != null)
									{
										Vector3d direction = null;
										double length = 0;
										// The nearest edge of the driver's global outer contour to
										// the relation's start point is chosen. An edge counts
										// only if that nearest point lies strictly inside it, not
										// on its start or end vertex, so a point that projects
										// onto a corner selects neither edge there. The chosen
										// edge supplies the direction, from its start to its end
										// normalised, and its full length.
										driver.GetOuterContour(new Matrix3d(), false, true, eBodyContext.eBodyGlobalContext).GetCurves(out Curve3d[] curves);
										if (curves != null)
										{
											double distanceToCurve = double.MaxValue;
											foreach (Curve3d curve in curves)
											{
												if (curve.HasStartPoint(out Point3d startPoint) && curve.HasEndPoint(out Point3d endPoint))
												{
													Point3d closestPoint = curve.GetClosestPointTo(relationsInFold.StartPoint);
													var distance = closestPoint.DistanceTo(relationsInFold.StartPoint);
													if (distance < distanceToCurve && closestPoint != startPoint && closestPoint != endPoint)
													{
														distanceToCurve = distance;
														length = curve.GetLength();
														direction = (endPoint - startPoint).Normalize();
													}
												}
											}
										}
										// The join is centred on the start point and spans the
										// full edge length, e.g. a 400 mm edge gives start and end
										// 200 mm either side; a relation for which no edge
										// qualified cannot be placed and is left out.
										if (direction == null)
											continue;
										Point3d start = relationsInFold.StartPoint - (direction * length / 2);
										Point3d end = relationsInFold.StartPoint + (direction * length / 2);
										foldedPlate.ExtendBy(drivenFold, driver.Id, start, end);
									}
								}
							}
						}
					}
				}

				// The unique id is read while the transaction is still open. When no Revit element
				// matches it, null is returned and no features or material are applied.
				uniqueId = foldedPlate.GetUniqueId();
				transaction.Commit();
			}

			revitElement = SteelUtils.GetElement(doc, uniqueId);
			if (revitElement != null)
			{
				_featManager.CreateToRevit(doc, new Reference(revitElement));
				SetMaterial(revitElement);
			}

			return revitElement;
		}

		/// <summary>
		/// Plate-level data and features are written first. Each fold's GREX object is then added
		/// to the plate, and the fold flagged IsMainFold supplies MainFoldID. grexFolds maps Revit
		/// fold Id to GREX fold, and fold Ids must be distinct for Add to succeed.
		/// </summary>
		public override IGREXObject GetGTCObject(GREXModel model)
		{
			GREXFoldedPlate aldenorObject = new GREXFoldedPlateClass();
			SetInfo(aldenorObject);
			aldenorObject.Thickness = Thickness.MMToMeter();
			aldenorObject.Offset = Offset.MMToMeter();

			aldenorObject.Normal = Normal.ToGeometryVector();
			aldenorObject.AddPolyline(Contour.MMToMeter());
			_featManager.SetAdapter(new PlateAdapter(aldenorObject));
			_featManager.SaveToGTC(model);

			Dictionary<int, GREXPlateFold> grexFolds = new Dictionary<int, GREXPlateFold>();
			foreach (RevitPlateFold fold in Folds)
			{
				GREXPlateFold grexFold = fold.GetGTCObject(model) as GREXPlateFold;
				if (grexFold != null)
				{
					aldenorObject.AddFold(grexFold);
					if (fold.IsMainFold)
					{
						aldenorObject.MainFoldID = grexFold.ID;
					}
					grexFolds.Add(fold.Id, grexFold);
				}
			}
			// Radius and start point go from millimetres to metres, e.g. 5 mm becomes 0.005. The
			// relation points to its driven fold through Fold1 and is attached to its driver with
			// AddFoldRelation. The relation does not store its driver itself, which is why
			// SetFromGTC takes DriverId from the fold that holds it. A relation whose ids match no
			// fold stays in the model unlinked.
			foreach (var relation in Relations)
			{
				GREXPlateFoldRelation grexRelation = new GREXPlateFoldRelationClass();
				grexRelation.Radius = relation.Radius.MMToMeter();
				grexRelation.StartPoint = relation.StartPoint.MMToMeter().ToGeometryPoint();
				model.AddObject(grexRelation);

				GREXPlateFold driven = null;
				if (grexFolds.TryGetValue(relation.DrivenId, out driven))
				{
					if (driven != null)
					{
						grexRelation.Fold1 = driven;
					}
				}
				GREXPlateFold driver = null;
				if (grexFolds.TryGetValue(relation.DriverId, out driver))
				{
					if (driver != null)
					{
						driver.AddFoldRelation(grexRelation);
					}
				}
			}
			model.AddObject(aldenorObject);
			return aldenorObject;
		}

		/// <summary>
		/// Folds take their Id from the GREX fold ID, the same value the relations refer to. After
		/// loading, DrivenId and DriverId therefore match the Folds entries.
		/// </summary>
		public override bool SetFromGTC(IGREXObject grexObject)
		{
			var res = base.SetFromGTC(grexObject);
			var grexFoldedPlate = grexObject as GREXFoldedPlate;

			Thickness = grexFoldedPlate.Thickness.MeterToMM();
			Offset = grexFoldedPlate.Offset.MeterToMM();
			Contour = grexFoldedPlate.ToPolyline().MeterToMM();
			Normal = grexFoldedPlate.Normal.ToVector3d();
			Contour.TransformBy(Matrix3d.GetTranslation(Offset * Normal));
			CS = RevitGeometryUtils.GetCS(Contour);

			_featManager.SetAdapter(new PlateAdapter(grexFoldedPlate));
			_featManager.SetFromGTC();
			int nbOfFolds = grexFoldedPlate.NbOfFolds;
			for (int i = 0; i < nbOfFolds; i++)
			{
				GREXPlateFold grexFold = grexFoldedPlate.get_Fold(i);
				RevitPlateFold fold = new RevitPlateFold();
				fold.SetFromGTC(grexFold);
				if (grexFold.ID == grexFoldedPlate.MainFoldID)
				{
					fold.IsMainFold = true;
				}
				Folds.Add(fold);

				// The GREX relation constructor fills only DrivenId, so DriverId is set to the ID
				// of the fold that holds the relation.
				int nbOfRel = grexFold.NbOfFoldRelations;
				for (int j = 0; j < nbOfRel; j++)
				{
					var relation = new RevitPlateFoldRelation(grexFold.get_FoldRelation(j));
					relation.DriverId = grexFold.ID;
					Relations.Add(relation);
				}
			}

			return res;
		}

		/// <summary>
		/// The base call reads the plate-level fields through the folded plate's main fold. It
		/// fails when no Advance Steel object matches the reference, and in that case no folds are
		/// read. Each fold takes the plate's MaterialId.
		/// </summary>
		public override bool SetFromRevit(Autodesk.Revit.DB.Document doc, Reference reference)
		{
			var res = base.SetFromRevit(doc, reference);
			if (!res)
			{
				return res;
			}
			using (FabricationTransaction transaction = new FabricationTransaction(doc, bUIUpdate: true, strTransactionName: BIMConnectResManager.GetString("R187")))
			{
				FilerObject filerObject = SteelUtils.GetFilerObject(doc, reference);
				if (filerObject != null)
				{
                    FoldedPlate foldedPlate = filerObject as FoldedPlate;
                    PlateFold[] plateFolds = foldedPlate.GetAllFolds();
					PlateFoldRelation[] plateFoldRelations = foldedPlate.GetAllFoldRelations();

					foreach (var plateFold in plateFolds)
					{
						var revitPlateFold = new RevitPlateFold();
						revitPlateFold.SetFromAS(doc, plateFold);
						revitPlateFold.MaterialId = MaterialId;
						Folds.Add(revitPlateFold);
						// A relation is added under each fold whose id equals the relation's
						// driver id. With distinct fold ids, each relation is therefore added
						// once.
						foreach (var relation in plateFoldRelations.Where(x => x.DriverPlate.Id == plateFold.Id))
						{
							Relations.Add(new RevitPlateFoldRelation(relation));
						}
					}
				}
				else
				{
					res = false;
				}
			}


			return res;
		}

		/// <summary>
		/// The fold flagged IsMainFold becomes the base plate in CreateToRevit, and its GREX ID
		/// becomes MainFoldID.
		/// </summary>
		public List<RevitPlateFold> Folds { get; set; }

		public List<RevitPlateFoldRelation> Relations { get; set; }
	}
}
