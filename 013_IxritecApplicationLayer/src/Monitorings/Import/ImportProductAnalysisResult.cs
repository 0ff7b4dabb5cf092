/*
 * Holds one product row parsed from an analyzed table: the product id text from the row's second
 * cell and its question values, keyed by position starting at 1.
 */
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Monitorings.Import
{
    internal class ImportProductAnalysisResult
    {
        internal ImportProductAnalysisResult(string productRealId, Dictionary<int, ImportQuestionAnalysisResult> questions)
        {
            ProductRealId = productRealId;
            Questions = questions;
        }

        internal string ProductRealId { get; private set; }

        internal Dictionary<int, ImportQuestionAnalysisResult> Questions { get; private set; }
    }
}
