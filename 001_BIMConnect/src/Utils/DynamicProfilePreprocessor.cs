/*
 * Failure preprocessor for Revit transactions that deletes every warning while the accessor is
 * active and always lets processing continue.
 */
using RVT = Autodesk.Revit.DB;

namespace BIMConnect.Utils
{
    public class DynamicProfilePreprocessor : RVT.IFailuresPreprocessor
    {
        public RVT.FailureProcessingResult PreprocessFailures(RVT.FailuresAccessor failuresAccessor)
        {
            if (failuresAccessor.IsActive())
            {
                failuresAccessor.DeleteAllWarnings();
            }
            return RVT.FailureProcessingResult.Continue;
        }
    }
}
