// Stand-in for the steel modeler's connection features (Autodesk.AdvanceSteel.Connection): groups of holes in a
// plate or beam. A plain stand-in: a group keeps its coordinate system, hole and arranger; its hole positions are
// computed from them.
using System.Collections.Generic;
using System.Linq;
using Autodesk.AdvanceSteel.Arrangement;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modelling;

namespace Autodesk.AdvanceSteel.Connection
{
    /// <summary>
    /// Holes laid out by an arranger in the X-Y plane of the coordinate system (millimeters);
    /// they go through the thickness of the part when it is known.
    /// </summary>
    public abstract class ConnectionHoleFeature : FeatureObject
    {
        internal ConnectionHoleFeature(AtomicElement part, Matrix3d cs)
        {
            Owner = part;
            CS = new Matrix3d(cs);
        }

        public Matrix3d CS { get; set; }

        public Hole Hole { get; set; }

        public Arranger Arranger { get; set; }

        /// <summary>
        /// The thickness of the part (plates and unfolded beams); 0 when unknown.
        /// </summary>
        public double Depth
        {
            get
            {
                AtomicElement owner = GetOwner();
                if (owner is Plate)
                {
                    return ((Plate)owner).Thickness;
                }
                return owner is UnfoldedStraightBeam ? ((UnfoldedStraightBeam)owner).Thickness : 0.0;
            }
        }

        /// <summary>
        /// The hole centers in world coordinates.
        /// </summary>
        public void GetElementOrigins(out Point3d[] origins)
        {
            IEnumerable<Point3d> local = Arranger == null ? new[] { new Point3d() } : Arranger.LocalPositions;
            origins = local.Select(p => new Point3d(p).TransformBy(CS)).ToArray();
        }
    }

    public class ConnectionHolePlate : ConnectionHoleFeature
    {
        public ConnectionHolePlate(Plate plate, Matrix3d cs)
            : base(plate, cs)
        {
        }

        public override eObjectType Type() => eObjectType.kConnectionHolePlate;
    }

    /// <summary>
    /// Holes in a beam, referred to one of its ends.
    /// </summary>
    public class ConnectionHoleBeam : ConnectionHoleFeature
    {
        public ConnectionHoleBeam(Beam beam, Matrix3d cs, Beam.eEnd end)
            : base(beam, cs)
        {
            End = end;
        }

        internal Beam.eEnd End { get; }

        public override eObjectType Type() => eObjectType.kConnectionHoleBeam;
    }
}
