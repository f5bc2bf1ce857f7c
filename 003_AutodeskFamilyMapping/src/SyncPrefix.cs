namespace Autodesk.FamilyMapping
{
    /// <summary>
    /// The application that wrote a section, kept in the section's "ApplicationPrefix" parameter. Sections written
    /// from the host carry 4.
    /// </summary>
    public enum SyncPrefix
    {
        Revit = 4
    }
}
