/*
 * A collection presenter over validation results that also carries error and warning totals, fixed
 * at construction. The counts are supplied by the caller, not computed from the list.
 */
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Forms.Data;

namespace Ixritec.ApplicationLayer.Forms.Questions
{
    public class FormQuestionValidationCollectionPresenter : CollectionPresenter<FormQuestionValidationResult>
    {
        internal FormQuestionValidationCollectionPresenter(List<FormQuestionValidationResult> sourceCollection, int errorCount, int warningCount) : base(sourceCollection)
        {
            ErrorCount = errorCount;
            WarningCount = warningCount;
        }

        public int ErrorCount { get; private set; }

        public int WarningCount { get; private set; }
    }
}
