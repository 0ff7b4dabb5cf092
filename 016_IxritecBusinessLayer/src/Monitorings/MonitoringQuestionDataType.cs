/*
 * Question data types with explicit values; 11, 13 and 14 are skipped here, and 11 is ShareOfShelf
 * in MonitoringCategoryQuestionDataType.
 */
namespace Ixritec.BusinessLayer.Monitorings
{
    public enum MonitoringQuestionDataType // Ensure matches QuestionCore.MonitoringQuestionCoreType
    {
        None = 0,
        Text = 1,
        Decimal = 2,
        Integer = 3,
        Logical = 4,
        Date = 5,
        OneFromMany = 6,
        Image = 7,
        Facings = 8,
        OutOfStock = 9,
        Distribution = 10,
        LinearSpace = 12,
        ShelfLevelCompliance = 15,
        Price = 16
    }
}
