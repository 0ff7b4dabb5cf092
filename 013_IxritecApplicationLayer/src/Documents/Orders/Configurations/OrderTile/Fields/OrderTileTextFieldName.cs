namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields
{
	/// <summary>
	/// The arrangement of the items is meaningful for building a list of preinstalled field definitions and therefore must correspond with the similar enumeration in App when defining the preinstalled field definitions in server-side SQL
	/// </summary>
	public enum OrderTileTextFieldName
	{
		/// <summary>
		/// Values follow declaration order and must match the server-side preinstalled definitions.
		/// Only append new names at the end, since inserting would renumber every later item.
		/// </summary>
		OrderNumber,
		ExternalId,
		DeliveryNote,
		CustomerPONumber,
		ReservedText,
		Note,
		CommitmentNote,
		GenInfo,
		CustomerName,
		CustomerName2,
		CustomerName3,
		CustomerName4,
		CustomerPhone,
		CustomerMobile,
    }
}
