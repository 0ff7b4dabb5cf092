using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Core.Filters
{
    internal class FilterSettingOperatorRepository
    {
        internal FilterComparisonOperator TransformComparsionOperatorFromAlToBl(FilterSettingOperator alOperator)
        {
            if (alOperator == FilterSettingOperator.EqualsToOrder)
                return FilterComparisonOperator.Equal;
            if (alOperator == FilterSettingOperator.HigherOrEqual)
                return FilterComparisonOperator.HigherOrEqual;
            return FilterComparisonOperator.LowerOrEqual;
        }
    }
}
