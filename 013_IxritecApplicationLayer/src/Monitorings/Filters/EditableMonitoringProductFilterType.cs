/*
 * Lists every filter type for editable monitoring products: validation and question status,
 * hierarchies, the twelve codelists, listing, campaign, stock, shopping list, checked products and
 * answers to logical or one-from-many questions.
 */
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Filters
{
	public enum EditableMonitoringProductFilterType
	{
		ValidationStatus,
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
		QuestionStatus,
		ProductStatus,
		CustomerListing,
		PowerProducts,
		Campaign,
		OutOfStockIs,
		ShoppingList,
		CheckedProduct,
		AnswerToLogicalQuestion,
		AnswerToOneFromManyQuestion,
	}
}
