namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFlags
{
	// The arrangement of the items is meaningful for building a list of preinstalled flag definitions and therefore must correspond with the similar enumeration in App when defining the preinstalled flag definitions in server-side SQL

	/// <summary>
	/// <inheritdoc cref="Ixritec.ApplicationLayer.Domains.Configurations.ProductFlags.OrderProductFlagColors"/>
	/// </summary>
	public enum OrderProductFlagColors
	{
		/// <summary>
		/// Red is 0 and therefore the default color. The order must keep matching the server-side
		/// preinstalled flag definitions.
		/// </summary>
		Red,
		Blue,
		Green,
		Orange,
		Purple
	}
}
