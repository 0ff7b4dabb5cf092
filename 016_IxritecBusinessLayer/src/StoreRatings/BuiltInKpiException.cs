/*
 * Marks built-in KPI exception data and adds nothing to KpiExceptionData.
 */
namespace Ixritec.BusinessLayer.StoreRatings
{
    public class BuiltInKpiException : KpiExceptionData
    {
    }
}
