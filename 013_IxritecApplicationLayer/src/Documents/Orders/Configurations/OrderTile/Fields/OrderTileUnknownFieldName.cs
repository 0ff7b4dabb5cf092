namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields
{
    /// <summary>
	/// The arrangement of the items is meaningful for building a list of preinstalled field definitions and therefore must correspond with the similar enumeration in App when defining the preinstalled field definitions in server-side SQL
	/// </summary>
	public enum OrderTileUnknownFieldName
    {
        /// <summary>
        /// This is the single member, with value 0. Keep its position fixed because the server-side
        /// definitions match it by value.
        /// </summary>
        GenInfo
    }
}
