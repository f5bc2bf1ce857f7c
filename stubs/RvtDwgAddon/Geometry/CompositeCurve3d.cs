// Stand-in for the steel modeler's geometry library (Autodesk.AdvanceSteel.Geometry): chain of curves with real math.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.AdvanceSteel.Geometry
{
    /// <summary>
    /// Bounded curves joined end to end. The parameter runs through the pieces one after the
    /// other: piece i covers [offset_i, offset_i + its own parameter span].
    /// </summary>
    public class CompositeCurve3d : Curve3d
    {
        private readonly Curve3d[] pieces;
        private readonly double[] offsets;

        public CompositeCurve3d(CompositeCurve3d source)
            : this(source.pieces)
        {
        }

        internal CompositeCurve3d(IEnumerable<Curve3d> curves)
        {
            pieces = curves.ToArray();
            offsets = new double[pieces.Length];
            double offset = 0.0;
            for (int i = 0; i < pieces.Length; i++)
            {
                offsets[i] = offset;
                offset += pieces[i].EndParam - pieces[i].StartParam;
            }
            EndParamValue = offset;
        }

        internal IEnumerable<Curve3d> Pieces => pieces;

        private double EndParamValue { get; }

        public void GetCurveList(out Curve3d[] curves)
        {
            curves = (Curve3d[])pieces.Clone();
        }

        public override EntityType GetType() => EntityType.kCompositeCurve3d;

        internal override double StartParam => 0.0;

        internal override double EndParam => EndParamValue;

        private int PieceAt(double param)
        {
            for (int i = pieces.Length - 1; i > 0; i--)
            {
                if (param >= offsets[i])
                {
                    return i;
                }
            }
            return 0;
        }

        private double LocalParam(int index, double param) => pieces[index].StartParam + (param - offsets[index]);

        internal override Point3d PointAt(double param)
        {
            int i = PieceAt(param);
            return pieces[i].PointAt(LocalParam(i, param));
        }

        internal override Vector3d DerivativeAt(double param)
        {
            int i = PieceAt(param);
            return pieces[i].DerivativeAt(LocalParam(i, param));
        }

        internal override Vector3d PrincipalNormalAt(double param, Vector3d unitTangent)
        {
            int i = PieceAt(param);
            return pieces[i].PrincipalNormalAt(LocalParam(i, param), unitTangent);
        }

        internal override double ClosestParam(Point3d point)
        {
            double best = 0.0;
            double bestDistance = double.MaxValue;
            for (int i = 0; i < pieces.Length; i++)
            {
                double local = pieces[i].ClosestParam(point);
                double distance = pieces[i].PointAt(local).DistanceTo(point);
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = offsets[i] + (local - pieces[i].StartParam);
                }
            }
            return best;
        }

        public override double GetLength() => pieces.Sum(p => p.GetLength());

        internal override List<Point3d> IntersectInfiniteLine(Point3d origin, Vector3d direction, Tol tol)
        {
            return Distinct(pieces.SelectMany(p => p.IntersectInfiniteLine(origin, direction, tol).Where(x => p.IsOn(x, tol))), tol).ToList();
        }

        internal override Curve3d ProjectOnto(Plane plane, Vector3d direction)
        {
            return new CompositeCurve3d(pieces.Select(p => p.ProjectOnto(plane, direction)));
        }

        internal override Curve3d Translated(Vector3d offset)
        {
            return new CompositeCurve3d(pieces.Select(p => p.Translated(offset)));
        }

        internal override void AppendToPolyline(Polyline3d polyline)
        {
            foreach (Curve3d piece in pieces)
            {
                piece.AppendToPolyline(polyline);
            }
        }
    }
}
