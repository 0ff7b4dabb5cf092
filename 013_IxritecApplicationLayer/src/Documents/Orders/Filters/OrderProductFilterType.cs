/*
 * Names each product filter offered while taking an order. They cover validation and item type,
 * category and brand hierarchies, codelists, customer and wholesaler listings, campaign and
 * product flags, related monitoring, order history, combo products, returnables and items
 * orderable from a campaign.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
	public enum OrderProductFilterType
	{
		OrderItemValidation,
		OrderItemType,
		CategoryHierarchy,
		BrandHierarchy,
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
		/// <summary>
		/// The sales team codelists match the product codelists one to one, with twelve of each.
		/// </summary>
		SalesTeamCodelist1,
		SalesTeamCodelist2,
		SalesTeamCodelist3,
		SalesTeamCodelist4,
		SalesTeamCodelist5,
		SalesTeamCodelist6,
		SalesTeamCodelist7,
		SalesTeamCodelist8,
		SalesTeamCodelist9,
		SalesTeamCodelist10,
		SalesTeamCodelist11,
		SalesTeamCodelist12,
		CustomerListing,
		WholesalerListing,
		Campaign,
		PowerProducts,
		POSMaterialsOnly,
		NewProduct,
		Highlighted,
		RelatedMonitoring,
		OrderHistory,
		NewInListing,
		ComboProduct,
		Returnables,
		OrderableFromCampaign
	}
}
