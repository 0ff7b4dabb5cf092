namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields
{
	/// <summary>
	/// The arrangement of the items is meaningful for building a list of preinstalled field definitions and therefore must correspond with the similar enumeration in App when defining the preinstalled field definitions in server-side SQL
	/// </summary>
	public enum OrderTileDecimalFieldName
	{
		/// <summary>
		/// Values follow declaration order and must match the server-side definitions. TotalVAT was
		/// appended after GenInfo; new names likewise go only at the end, even where another
		/// position would read better.
		/// </summary>
		ReservedDecimal,
		ValueWithoutTax,
		ValueWithTax,
		CommitmentAmount,
        NumberOfEaches,
		TotalValueWithVAT,
        TotalValueWithoutVAT,
		TotalValueWithoutDiscountsAndVAT,
        TotalVolume,
        TotalWeight,
        TotalWeightNetto,
        GenInfo,
        TotalVAT
    }
}
