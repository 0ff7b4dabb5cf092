namespace Ixritec.ApplicationLayer.Monitorings
{
	// The arrangement of the items is meaningful for building a list of MonitoringProductSortingSpinnerData items

	public enum MonitoringProductSorting
	{
		/// <summary>
		/// This order indexes MonitoringProductSortingSpinnerData, so reordering mismatches the
		/// spinner entries. CustomSorting is last.
		/// </summary>
		ProductNameAscending,
		ProductNameDescending,
        ProductIdAscending,
		ProductIdDescending,
		ProductSequenceNumberAscending,
		ProductSequenceNumberDescending,
		ProductListingSequenceNumberAscending,
		ProductListingSequenceNumberDescending,
		ProductPowerSequenceNumberAscending,
		ProductPowerSequenceNumberDescending,
        ProductCategoryNameAscending,
        ProductCategoryNameDescending,
		CustomSorting
	}
}
