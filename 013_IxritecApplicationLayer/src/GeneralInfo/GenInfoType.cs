namespace Ixritec.ApplicationLayer.GeneralInfo
{
	/// <summary>
	/// Enum of general info types
	/// <br/> The application just initializes a value of this type. It later uses the value to instantiate a certain property strategy
	/// <br/> The arrangement of the types is meaningful for building a list of general info definitions and therefore must correspond with the similar enumeration in App
	/// </summary>
	public enum GenInfoType
	{
		/// <summary>
		/// Values follow declaration order and must match the enumeration in App. Contact was
		/// appended last, so add new types only at the end.
		/// </summary>
		Customer,
		Product,
		Decimal,
		Date,
		ManyFromMany,
		OneFromMany,
		Text,
		Logical,
        Contact
	}
}
