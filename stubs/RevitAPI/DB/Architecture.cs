// Stand-in for the host application's architecture API (Autodesk.Revit.DB.Architecture): the add-in imports the
// namespace but calls none of its members, so the stand-in keeps it empty of public types.
namespace Autodesk.Revit.DB.Architecture
{
    internal static class ArchitectureNamespace
    {
    }
}
