// Stand-in for the steel modeler's base definitions (Autodesk.AdvanceSteel.DotNetRoots.Units): attributes a joint
// can give the objects it creates.
namespace Autodesk.AdvanceSteel.DotNetRoots.Units
{
    /// <summary>
    /// Attributes of an object created by a joint; the project gives none.
    /// </summary>
    public enum eObjectsAttribute
    {
    }
}
