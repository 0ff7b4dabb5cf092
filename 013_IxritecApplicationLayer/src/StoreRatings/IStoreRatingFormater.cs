/*
 * Contract that turns store rating data into display strings: decimal target values in absolute or
 * percentage form, dates, integers, fallback labels, and KPI names, task subjects and exception
 * labels for each built-in KPI type.
 */
using System;

namespace Ixritec.ApplicationLayer.StoreRatings
{
    public interface IStoreRatingFormater
    {
        string GetValueForAbsoluteTargetValue(decimal value);
        string GetValueForPercentageTargetValue(decimal value);
        string GetLabelForAllCategories();
        string GetLabelForUnknowCategory();
        string GetLabelForUnknownMacro();
        string GetKeyPerformanceIndicatorName(KeyPerformanceIndicatorBuiltInType builtInType);

        string GetValueForDateValue(DateTime date);
        string GetValueForIntegerValue(int value);
        string GetSubjectForTask(KeyPerformanceIndicatorBuiltInType builtInType);
        string GetLabelForBuiltInException(KeyPerformanceIndicatorBuiltInType builtInType);
    }
}
