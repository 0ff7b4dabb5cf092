/*
 * Supplies the string that regex-based filters search against.
 */
namespace Ixritec.ApplicationLayer.Core.RegexFilters
{
    internal interface IRegexSearchable
    {
        string GetSearchableString();
    }
}
