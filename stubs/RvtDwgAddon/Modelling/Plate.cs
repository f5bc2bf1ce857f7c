// Stand-in for the steel modeler's plates (Autodesk.AdvanceSteel.Modelling): plates, folded plates, their folds
// and the relations between folds. A plain stand-in: a plate keeps its outline, thickness and portioning.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.CADLink.Database;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modeler.BodyContext;

namespace Autodesk.AdvanceSteel.Modelling
{
    /// <summary>
    /// What all plates have: a thickness and the portioning of the thickness about the outline
    /// (where the outline lies within the thickness, from 0 to 1). Millimeters.
    /// </summary>
    public abstract class PlateBase : AtomicElement
    {
        public double Thickness { get; set; }

        public double Portioning { get; set; }
    }

    /// <summary>
    /// A flat plate with its outer contour (millimeters).
    /// </summary>
    public class Plate : PlateBase
    {
        private Polyline3d contour;

        internal Plate(Polyline3d contour)
        {
            SetContour(contour);
        }

        /// <summary>
        /// The rectangle of the given size in the plane, centered on the origin.
        /// </summary>
        internal Plate(Plane plane, Point3d origin, double width, double length, double thickness)
        {
            Vector3d z = plane.Normal;
            Vector3d x = z.GetPerpVector();
            Vector3d y = z.CrossProduct(x);
            Point3d center = plane.GetClosestPointTo(origin);
            var rectangle = new Polyline3d(true);
            rectangle.Append(center - x * (width / 2.0) - y * (length / 2.0));
            rectangle.Append(center + x * (width / 2.0) - y * (length / 2.0));
            rectangle.Append(center + x * (width / 2.0) + y * (length / 2.0));
            rectangle.Append(center - x * (width / 2.0) + y * (length / 2.0));
            SetContour(rectangle);
            Thickness = thickness;
        }

        /// <summary>
        /// A plate with the contour; null when the contour is not a valid planar outline.
        /// </summary>
        public static Plate Create(Polyline3d contour)
        {
            if (contour == null || !contour.IsValid || contour.Normal.IsZeroLength())
            {
                return null;
            }
            return new Plate(contour);
        }

        /// <summary>
        /// Unit normal of the contour.
        /// </summary>
        public Vector3d PlateNormal => Contour.Normal;

        internal virtual Polyline3d Contour => contour;

        internal virtual void SetContour(Polyline3d value)
        {
            contour = new Polyline3d(value) { IsClosed = true };
        }

        /// <summary>
        /// A closed copy of the outer contour, transformed by the matrix.
        /// </summary>
        public Polyline3d GetOuterContour(Matrix3d matrix)
        {
            return new Polyline3d(Contour).TransformBy(matrix);
        }

        public Polyline3d GetOuterContour(Matrix3d matrix, bool withFeatures, bool atPortioning, eBodyContext context)
        {
            return GetOuterContour(matrix);
        }

        /// <summary>
        /// Replaces the outline. The loop objects standing for the new outer and inner loops are
        /// written to the database and their ids given back (the contour has no inner loops here).
        /// </summary>
        public void SetOuterContour(Polyline3d outline, out IEnumerable<ObjectId> outerLoops, out IEnumerable<ObjectId> innerLoops)
        {
            SetContour(outline);
            var loop = new ContourLoop(outline);
            loop.WriteToDb();
            outerLoops = new[] { loop.ObjectIdValue };
            innerLoops = new ObjectId[0];
        }

        /// <summary>
        /// A loop of a fold outline in the database.
        /// </summary>
        private class ContourLoop : FilerObject
        {
            internal ContourLoop(Polyline3d outline)
            {
                Outline = new Polyline3d(outline);
            }

            internal Polyline3d Outline { get; }
        }

        /// <summary>
        /// Runs again the rules of the joints this plate drives.
        /// </summary>
        public void UpdateDrivenConstruction()
        {
            if (Database == null)
            {
                return;
            }
            foreach (UserAutoConstructionObject joint in Database.Objects.OfType<UserAutoConstructionObject>().ToList())
            {
                if (joint.Drivers.Contains(ObjectIdValue))
                {
                    joint.Update();
                }
            }
        }

        /// <summary>
        /// The gravity center and area of the contour.
        /// </summary>
        public void GetBalancepoint(ref Point3d center, ref double area)
        {
            center = Contour.GravityCenter;
            area = Contour.Area;
        }
    }

    /// <summary>
    /// One fold of a folded plate. Id numbers the folds of a folded plate from 0 (the main fold).
    /// </summary>
    public class PlateFold : Plate
    {
        public PlateFold(Plane plane, Point3d origin, double width, double length, double thickness)
            : base(plane, origin, width, length, thickness)
        {
        }

        public int Id { get; internal set; } = -1;

        public FoldedPlate Parent { get; internal set; }
    }

    /// <summary>
    /// A plate of several folds joined by fold relations; its outline is that of its main fold.
    /// </summary>
    public class FoldedPlate : Plate
    {
        private readonly List<PlateFold> folds = new List<PlateFold>();
        private readonly List<PlateFoldRelation> relations = new List<PlateFoldRelation>();

        public FoldedPlate(Plane plane, Point3d origin, double width, double length, double thickness)
            : base(plane, origin, width, length, thickness)
        {
            AddFold(new PlateFold(plane, origin, width, length, thickness));
        }

        public PlateFold MainFold => folds[0];

        public int MainFoldId => folds[0].Id;

        public PlateFold[] GetAllFolds() => folds.ToArray();

        public PlateFoldRelation[] GetAllFoldRelations() => relations.ToArray();

        /// <summary>
        /// Joins the fold to the fold with the index (in GetAllFolds order; the main fold when out
        /// of range) along the edge from start to end.
        /// </summary>
        public void ExtendBy(PlateFold fold, int foldIndex, Point3d start, Point3d end)
        {
            PlateFold driver = foldIndex >= 0 && foldIndex < folds.Count ? folds[foldIndex] : MainFold;
            if (!folds.Contains(fold))
            {
                AddFold(fold);
            }
            relations.Add(new PlateFoldRelation(driver, fold, start, end));
        }

        internal override void OnWrittenToDb()
        {
            foreach (PlateFold fold in folds)
            {
                fold.EnsureInDb();
            }
        }

        internal override void OnDeletingFromDb()
        {
            base.OnDeletingFromDb();
            foreach (PlateFold fold in folds)
            {
                fold.DelFromDb();
            }
        }

        private void AddFold(PlateFold fold)
        {
            fold.Id = folds.Count;
            fold.Parent = this;
            folds.Add(fold);
            if (IsInDatabase)
            {
                fold.EnsureInDb();
            }
        }

        /// <summary>
        /// The outline of the main fold.
        /// </summary>
        internal override Polyline3d Contour => MainFold.Contour;

        internal override void SetContour(Polyline3d value)
        {
            if (folds.Count == 0)
            {
                base.SetContour(value);
            }
            else
            {
                MainFold.SetContour(value);
            }
        }
    }

    /// <summary>
    /// The join of a driven fold to its driver fold along an edge.
    /// </summary>
    public class PlateFoldRelation
    {
        private readonly Point3d start;
        private readonly Point3d end;

        internal PlateFoldRelation(PlateFold driver, PlateFold driven, Point3d start, Point3d end)
        {
            DriverPlate = driver;
            DrivenPlate = driven;
            this.start = new Point3d(start);
            this.end = new Point3d(end);
        }

        public PlateFold DriverPlate { get; }

        public PlateFold DrivenPlate { get; }

        /// <summary>
        /// Bend radius; the joins made here are sharp.
        /// </summary>
        public double Radius => 0.0;

        /// <summary>
        /// The box around the join edge.
        /// </summary>
        public Extents GeomExtents => new Extents(
            new Point3d(Math.Min(start.x, end.x), Math.Min(start.y, end.y), Math.Min(start.z, end.z)),
            new Point3d(Math.Max(start.x, end.x), Math.Max(start.y, end.y), Math.Max(start.z, end.z)));
    }
}
