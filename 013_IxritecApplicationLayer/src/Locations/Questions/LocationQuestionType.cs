namespace Ixritec.ApplicationLayer.Locations.Questions
{
	/// <summary>
	/// Enum of values mapped to the question strategies
	/// <br/> The application just initializes a value of this type. It later uses the value to process a question
	/// <br/> The arrangement of the types is meaningful for building a list of question definitions and therefore must correspond with the similar enumeration in App
	/// </summary>
	public enum LocationQuestionType
	{
		/// <summary>
		/// Values follow declaration order and must match the enumeration in App. Decimal and
		/// Numeric are distinct types with values 0 and 2.
		/// </summary>
		Decimal,
		OneFromMany,
		Numeric
	}
}
