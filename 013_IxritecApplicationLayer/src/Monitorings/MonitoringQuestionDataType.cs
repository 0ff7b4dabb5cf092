/*
 * Question data types with fixed codes; numbering skips 11, 13 and 14, so Price is 16.
 */
namespace Ixritec.ApplicationLayer.Monitorings
{
	public enum MonitoringQuestionDataType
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
		Price = 16,
	}
}
