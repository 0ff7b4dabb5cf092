namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Settings
{
	// The arrangement of the items is meaningful for building a list of preinstalled field definition and therefore must correspond with the similar enumeration in App when defining the preinstalled field definitions in server-side SQL

	/// <summary>
	///<inheritdoc cref="Ixritec.ApplicationLayer.Domains.Configurations.OrderTile.Settings.OrderTileFieldHorizontalAlignment"/>
	/// </summary>
	public enum OrderTileFieldHorizontalAlignment
	{
		/// <summary>
		/// Auto is 0 and therefore the default for an unset field. Values must keep matching the
		/// server-side preinstalled definitions.
		/// </summary>
		Auto,
		Left,
		Right
	}
}
