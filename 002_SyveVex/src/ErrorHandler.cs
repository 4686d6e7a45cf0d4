/*
 * Failure preprocessor that deletes each lost-ACIS-objects import warning, leaves all other
 * failures untouched, and always returns Continue.
 */
using Autodesk.Revit.DB;

namespace SyveVex {
    class ErrorHandler : IFailuresPreprocessor {
        public FailureProcessingResult PreprocessFailures(FailuresAccessor accessor) {
            foreach (FailureMessageAccessor failure in accessor.GetFailureMessages()) {
                if (failure.GetFailureDefinitionId() == BuiltInFailures.ImportFailures.LostAcisObjectsOnImport) {
                    accessor.DeleteWarning(failure);
                }
            }
            return FailureProcessingResult.Continue;
        }
    }
}
