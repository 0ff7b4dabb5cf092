using System.Collections.Generic;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Monitorings.Questions
{
    /// <summary>
    /// Presents business monitoring question validaion result
    /// </summary>
    public class MonitoringQuestionValidationCollectionPresenter : CollectionPresenter<MonitoringQuestionValidationResult>
    {
        /// <summary>
        /// The error and warning counts are passed in by the caller and are not computed from the
        /// list. They can therefore differ from how many results the list holds.
        /// </summary>
        internal MonitoringQuestionValidationCollectionPresenter(List<MonitoringQuestionValidationResult> sourceCollection, int errorCount, int warningCount)
            : base(sourceCollection)
        {
            ErrorCount = errorCount;
            WarningCount = warningCount;
        }
        
        /// <summary>
        /// Gets number of validation errors
        /// </summary>
        public int ErrorCount { get; private set; }

        /// <summary>
        /// Gets number of validation warnings
        /// </summary>
        public int WarningCount { get; private set; }
    }
}
