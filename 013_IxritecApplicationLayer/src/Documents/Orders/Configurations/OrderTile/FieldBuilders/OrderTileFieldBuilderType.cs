namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.FieldBuilders
{
	/// <summary>
	/// The application just initializes a value of this type. It later uses the value to get a <see cref="IOrderTileFieldBuilder"/> descendant by calling a configuration service
	/// <br/> The arrangement of the types is meaningful for building a list of preinstalled field definitions and must correspond with the similar enum in App when defining the preinstalled field definitions in server-side SQL
	/// </summary>
	internal enum OrderTileFieldBuilderType
	{
		/// <summary>
		/// Items take their underlying values from declaration order, starting at 0. New builders
		/// belong at the end, because inserting or reordering would shift the values that the
		/// server-side preinstalled definitions match on.
		/// </summary>
		OrderNumber,
		ExternalId,
		Status,
		CustomerName,
		CustomerName2,
		CustomerName3,
		CustomerName4,
		CustomerPhone,
		CustomerMobile,
		CustomerAddress,
		WholesalerName,
		WholesalerAddress,
		OrderType,
		SalesTeam,
		DeliveryDate,
		CreationDate,
		ItemCount,
		BillTo,
		ShipTo,
		Payer,
		ValueWithoutTax,
		ValueWithTax,
		DeliveryNote,
		CustomerPONumber,
		Codelist1,
		Codelist2,
		Codelist3,
		Codelist4,
		Codelist5,
		Codelist6,
		ReservedText,
		ReservedDecimal,
		ReservedInteger,
		Note,
		CommitmentAmount,
		CommitmentNote,
		CommitmentBudget,
		Statistic,
		GenInfo
	}
}
