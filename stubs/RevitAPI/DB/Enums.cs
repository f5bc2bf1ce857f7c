// Stand-in for the host application's database enumerations (Autodesk.Revit.DB): only the members the add-in names.
namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Columns = -2000100,
        OST_EdgeSlab = -2000996,
        OST_Floors = -2000032,
        OST_Frame = -2001336,
        OST_GenericModel = -2000151,
        OST_Grids = -2000220,
        OST_Joist = -2000310,
        OST_KickerBracing = -2009660,
        OST_Purlin = -2000330,
        OST_Ramps = -2000180,
        OST_Roofs = -2000035,
        OST_Stairs = -2000120,
        OST_StairsRailing = -2000126,
        OST_StructConnectionPlates = -2009040,
        OST_StructConnections = -2009030,
        OST_StructuralColumns = -2001330,
        OST_StructuralFoundation = -2001300,
        OST_StructuralFraming = -2001320,
        OST_StructuralFramingSystem = -2001312,
        OST_VerticalBracing = -2000340,
        OST_Walls = -2000011,
        OST_ProjectInformation = -2003101
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        PROJECT_ADDRESS = -1002100,
        PROJECT_ISSUE_DATE = -1002101,
        PROJECT_NAME = -1002102,
        PROJECT_NUMBER = -1002103,
        PROJECT_STATUS = -1002104
    }

    public enum BuiltInParameterGroup
    {
        INVALID = -1,
        PG_IDENTITY_DATA = -5000100
    }

    public enum ParameterType
    {
        Invalid = 0,
        Text = 1,
        Integer = 2,
        Number = 3,
        Length = 4
    }

    public enum StorageType
    {
        None,
        Integer,
        Double,
        String,
        ElementId
    }

    public enum UnitType
    {
        UT_Undefined = -2,
        UT_Length = 0
    }

    public enum DisplayUnitType
    {
        DUT_UNDEFINED = -2,
        DUT_METERS = 0,
        DUT_CENTIMETERS = 1,
        DUT_MILLIMETERS = 2,
        DUT_DECIMAL_FEET = 3,
        DUT_FEET_FRACTIONAL_INCHES = 4,
        DUT_FRACTIONAL_INCHES = 5,
        DUT_DECIMAL_INCHES = 6,
        DUT_METERS_CENTIMETERS = 10
    }

    public enum DisplayUnit
    {
        IMPERIAL = 0,
        METRIC = 1
    }

    public enum ViewDetailLevel
    {
        Undefined = 0,
        Coarse = 1,
        Medium = 2,
        Fine = 3
    }

    public enum FailureSeverity
    {
        None = 0,
        Warning = 1,
        Error = 2
    }

    public enum TransactionStatus
    {
        Uninitialized,
        Started,
        RolledBack,
        Committed
    }
}
