/*
 * Formats store rating target values as absolute or percentage strings and supplies labels for all
 * categories, an unknown category and an unknown macro.
 */
namespace Ixritec.BusinessLayer.StoreRatings
{
    public interface IStoreRatingFormater
    {
        string GetValueForAbsoluteTargetValue(decimal value);
        string GetValueForPercentageTargetValue(decimal value);

        string GetLabelForAllCategories();
        string GetLabelForUnknownCategory();
        string GetLabelForUnknownMacro();
    }
}
