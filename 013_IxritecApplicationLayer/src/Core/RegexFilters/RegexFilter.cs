/*
 * Keeps the items whose searchable string contains every word of a search text. Matching is
 * case-insensitive and each word must start at the beginning of the text or after a non-word
 * character.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Ixritec.ApplicationLayer.Core.RegexFilters
{
    internal class RegexFilter<T> where T : IRegexSearchable
    {
        public List<T> FilterCollection(string searchText, IEnumerable<T> items)
        {
            var filteredTexts = new List<T>();
            try
            {
                if (!string.IsNullOrWhiteSpace(searchText) && items != null)
                {
                    // Splits on a comma, underscore, hyphen or any run of whitespace. For example,
                    // "red-car  x" gives "red", "car" and "x".
                    var textsWithoutEmptySpaces = Regex.Split(searchText, "[,_-]|\\s+");
                    var textsWithoutEmptySpacesCount = textsWithoutEmptySpaces.Count();

                    foreach (var item in items)
                    {
                        var itemText = item.GetSearchableString();

                        var continueSearch = true;

                        for (var textIndex = 0; textIndex < textsWithoutEmptySpacesCount; textIndex++)
                        {
                            var text = textsWithoutEmptySpaces[textIndex];

                            // Each word is placed into the pattern without escaping, so regex
                            // symbols in the search text act as regex syntax. "car" matches "Red
                            // car" but not "scar".
                            if (!Regex.IsMatch(itemText, "(?i)(\\S|\\s)*(\\A|\\W)" + text + "(\\S|\\s)*"))
                            {
                                continueSearch = false;
                                break;
                            }
                        }

                        if (continueSearch)
                        {
                            filteredTexts.Add(item);
                        }
                    }
                }
                else if (string.IsNullOrWhiteSpace(searchText) && items != null)
                {
                    // A blank search returns every item. Null items return an empty list.
                    filteredTexts = items.ToList();
                }
            }
            catch (System.Exception)
            {
            }
            // If an exception is thrown, the items matched before it are returned.
            return filteredTexts;
        }
    }
}
