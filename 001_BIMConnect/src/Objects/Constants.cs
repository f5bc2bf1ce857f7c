/*
 * Enumerations of import and export formats with explicit numeric codes, and of three load kinds.
 */
namespace BIMConnect.Objects
{
    public enum ImportExportFormat
    {
        kUnknown = 0,
        kSDNF2 = 3,
        kSDNF3 = 5,
        kSDNF = 6,
        kSMLX = 7,
        kCIS2 = 9,
        kPSS = 11
    }

    public enum RevitLoadType
    {
        PointLoad,
        LineLoad,
        AreaLoad
    }
}
