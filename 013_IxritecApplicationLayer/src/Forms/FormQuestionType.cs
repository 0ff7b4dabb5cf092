namespace Ixritec.ApplicationLayer.Forms
{
	/// <summary>
	/// Enum of text value types
	/// <br/> The application just initializes a value of this type. It later uses the value to instantiate a certain form question
	/// <br/> The arrangement of the types is meaningful for building a list of form definitions and therefore must correspond with the similar enumeration in App
	/// </summary>
	public enum FormQuestionType
	{
		/// <summary>
		/// Values follow declaration order and must match the enumeration in App. Append new
		/// question types only after Group.
		/// </summary>
		Numeric,
		Date,
		OneFromMany,
		Photo,
		ManyFromMany,
		Text,
        Logical,
		Wholesaler,
		Customer,
		Product,
		Calculated,
        CustomerContact,
        Group
    }
}
