// Stand-in for the steel modeler's hole kinds (Autodesk.AdvanceSteel.DotNetRole): slotted holes. A plain
// stand-in: it keeps what it is given.
using Autodesk.AdvanceSteel.ConstructionTypes;

namespace Autodesk.AdvanceSteel.DotNetRole
{
    /// <summary>
    /// A slot: a round hole stretched by the slot length along or across the X axis of its
    /// coordinate system. Lengths in millimeters.
    /// </summary>
    public class SlottedHole : Hole
    {
        public enum eDirection
        {
            Along,
            Perpendicular
        }

        public SlottedHole(double diameter, double slotLength, eDirection direction)
            : base(eHoleType.kSlotted, diameter)
        {
            SlotLength = slotLength;
            SlotDirection = direction;
        }

        public double SlotLength { get; set; }

        public eDirection SlotDirection { get; set; }
    }
}
