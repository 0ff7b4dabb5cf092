/*
 * Translates the application-layer filter operator into the business-layer comparison operator.
 */
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Core.Filters
{
    internal class FilterSettingOperatorRepository
    {
        internal FilterComparisonOperator TransformComparsionOperatorFromAlToBl(FilterSettingOperator alOperator)
        {
            if (alOperator == FilterSettingOperator.Equal)
                return FilterComparisonOperator.Equal;
            if (alOperator == FilterSettingOperator.HigherOrEqual)
                return FilterComparisonOperator.GreaterOrEqual;
            // Any operator other than Equal and HigherOrEqual falls through to LowerOrEqual,
            // including any other value of the enum.
            return FilterComparisonOperator.LowerOrEqual;
        }
    }
}
