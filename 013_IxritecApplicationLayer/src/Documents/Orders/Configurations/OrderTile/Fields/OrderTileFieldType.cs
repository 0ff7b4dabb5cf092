namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields
{
	/// <summary>
	/// The arrangement of the types is meaningful for building a list of preinstalled field definitions and therefore must correspond with the similar enumeration in App when defining the preinstalled field definitions in server-side SQL
	/// </summary>
	public enum OrderTileFieldType
	{
		/// <summary>
		/// Values follow declaration order and are matched against the server-side preinstalled
		/// definitions. Unknown is last, so add new types before it or at the end, never in the
		/// middle.
		/// </summary>
		Text,
		CustomerInfo,
		Date,
		Integer,
		CodelistItem,
		Decimal,
		Budget,
		OrderStatus,
		SalesTeam,
		ProductGenInfo,
		LogicalGenInfo,
		OneFromManyGenInfo,
		ManyFromManyGenInfo,
        Unknown
	}
}
