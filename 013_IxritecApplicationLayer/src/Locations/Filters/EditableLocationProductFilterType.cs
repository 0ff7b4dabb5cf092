namespace Ixritec.ApplicationLayer.Locations.Filters
{
	/// <summary>
	/// Enum of values mapped to the product filter item strategies
	/// <br/> The application just initializes a value of this type. It later uses the value to get a filter item from the <see cref="EditableLocationProductFilter"/> object
	/// </summary>
	public enum EditableLocationProductFilterType
	{
		/// <summary>
		/// These are the filter items used for location products. This set ends at CustomerListing
		/// and is narrower than the order product filters.
		/// </summary>
		CategoryHierarchy,
		BrandHierarchy,
		Codelist1,
		Codelist2,
		Codelist3,
		Codelist4,
		Codelist5,
		Codelist6,
		Codelist7,
		Codelist8,
		Codelist9,
		Codelist10,
		Codelist11,
		Codelist12,
		CustomerListing
	}
}
