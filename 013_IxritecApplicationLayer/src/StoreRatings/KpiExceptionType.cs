/*
 * KPI exception kinds: three built-in and six custom. Each built-in kind (product, product with
 * value, location) has a custom counterpart, and the custom side adds other and general info
 * forms.
 */
namespace Ixritec.ApplicationLayer.StoreRatings
{
    public enum KpiExceptionType
    {
        BuiltInProductException,
        BuiltInProductWithValueException,
        BuiltInLocationException,
        CustomProductException,
        CustomProductWithValueException,
        CustomLocationException,
        CustomOtherException,
        CustomGenInfoException,
        CustomGenInfoWithValueException
    }
}
