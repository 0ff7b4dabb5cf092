namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields
{
	/// <summary>
	/// The arrangement of the items is meaningful for building a list of preinstalled field definitions and therefore must correspond with the similar enumeration in App when defining the preinstalled field definitions in server-side SQL
	/// </summary>
	public enum OrderTileDateFieldName
	{
		/// <summary>
		/// Values follow declaration order and must match the server-side preinstalled definitions.
		/// Append new names only after GenInfo.
		/// </summary>
		DeliveryDate,
		CreationDate,
        GenInfo
	}
}
