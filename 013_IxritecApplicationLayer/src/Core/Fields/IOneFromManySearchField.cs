/*
 * Adds a second name, taken from the search-field enumeration, to a one-from-many field.
 */
namespace Ixritec.ApplicationLayer.Core.Fields
{
    public interface IOneFromManySearchField : IOneFromManyField
    {
        OneFromManySearchFieldName SearchFieldName { get; }
    }
}
