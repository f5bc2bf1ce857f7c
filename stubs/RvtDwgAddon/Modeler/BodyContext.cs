// Stand-in for the steel modeler's body kernel (Autodesk.AdvanceSteel.Modeler.BodyContext): which body of an
// object a question is about.
namespace Autodesk.AdvanceSteel.Modeler.BodyContext
{
    public enum eBodyContext
    {
        kNormal,
        eBodyGlobalContext
    }
}
