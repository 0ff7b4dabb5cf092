/*
 * Normalizes culture codes by mapping the legacy Hebrew code "iw" to "he" and passing every other
 * code through unchanged.
 */
using Ixritec.ApplicationLayer.Core;

namespace REMUI.Android.Lib.Infrastructure
{
    internal class AndroidCultureConverter : ICultureConverter
    {
        public string Convert(string culture)
        {
            return ConvertCultureIfNeeded(culture);
        }

        private static string ConvertCultureIfNeeded(string culture)
        {
            string result = null;

            // Null, empty or whitespace input yields null; lowercasing makes "IW" match too, but
            // "iw-IL" does not match and is returned unchanged.
            if (!string.IsNullOrWhiteSpace(culture))
            {
                result = (culture.ToLower() == "iw") ? "he" : culture;
            }

            return result;
        }
    }
}
