
/*
 * Filter types for historical monitoring products: the editable set without validation status,
 * question status, shopping list and checked product, so shared names have other numbers, e.g.
 * CategoryHierarchy is 0 here but 1 in EditableMonitoringProductFilterType.
 */
namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
	public enum HistoricalMonitoringProductFilterType
	{
		CategoryHierarchy,
		BrandHierarchy,
		Highlighted,
		NewProduct,
		Codelist1,
		Codelist2,
		Codelist3,
		Codelist4,
		Codelist5,
		Codelist6,
		Codelist7,
		Codelist8,
		Codelist9,
		Codelist10,
		Codelist11,
		Codelist12,
		ProductStatus,
		CustomerListing,
		PowerProducts,
		Campaign,
		OutOfStockIs,
		AnswerToLogicalQuestion,
		AnswerToOneFromManyQuestion,
	}
}
