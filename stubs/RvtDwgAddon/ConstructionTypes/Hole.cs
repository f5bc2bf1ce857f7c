// Stand-in for the steel modeler's construction types (Autodesk.AdvanceSteel.ConstructionTypes): hole
// descriptions. A plain stand-in: they keep what they are given.
namespace Autodesk.AdvanceSteel.ConstructionTypes
{
    /// <summary>
    /// A plain round hole; the base of the other hole kinds. Lengths in millimeters.
    /// </summary>
    public class Hole
    {
        public enum eHoleType
        {
            kRound,
            kSlotted,
            kInvertedCountersinkAlongLengthNoShaft,
            kInvertedCountersinkAcrossLengthNoShaft,
            kCountersinkAcrossLengthWithShaft,
            kCountersinkAlongLengthWithShaft,
            kInvertedBolt,
            kBlindextHole,
            kExtTaperedHole,
            kExtSquareHole,
            kExtRoundHole,
            kExtTaperedSunkHole,
            kExtRoundSunkHole,
            kExtSquareSunkHole
        }

        public Hole(double diameter)
            : this(eHoleType.kRound, diameter)
        {
        }

        internal Hole(eHoleType type, double diameter)
        {
            Type = type;
            Diameter = diameter;
        }

        public eHoleType Type { get; }

        public double Diameter { get; set; }
    }
}
