/*
 * Kpi exception data shapes: location, product, and product with value, each also in a custom
 * form, plus custom other, GenInfo and GenInfo with value, valued 0 to 8.
 */
namespace Ixritec.BusinessLayer.StoreRatings
{
    public enum KpiExceptionDataType
    {
        LocationExceptionData,
        ProductExceptionData,
        ProductWithValueExceptionData,
        CustomLocationExceptionData,
        CustomProductExceptionData,
        CustomProductWithValueExceptionData,
        CustomOtherExceptionData,
        CustomGenInfoExceptionData,
        CustomGenInfoWithValueExceptionData
    }
}
