/*
 * Builds display strings for names, addresses and places by joining the non-blank parts with a
 * separator, a line break by default. Each text helper goes through Join, so blank parts leave no
 * empty lines.
 */
using System;
using System.Text;

namespace Ixritec.ApplicationLayer.Core.Text
{
    public class TextFormater
    {
		private const string DefaultSeparator = "\r\n";

	    public static string FullName(string name, string name2, string name3, string name4, string separator = DefaultSeparator)
		{
			return Join(separator, name, name2, name3, name4);
		}

		public static string ShortName(string name, string name2, string separator = DefaultSeparator)
		{
			return Join(separator, name, name2);
		}


	    public static string CityStateZip(string city, string state, string zip, string separator = DefaultSeparator)
		{
			return Join(separator, city, state, zip);
        }

		public static string Address(string address1, string address2, string separator = DefaultSeparator)
        {
            return Join(separator, address1, address2);
        }


        public static string CityZip(string city, string zip, string separator = DefaultSeparator)
        {
            return Join(separator, city, zip);
        }

        /// <summary>
        /// Both numbers use the current culture's format and are not filtered; Trim only strips
        /// outer whitespace.
        /// </summary>
        public static string GpsCoordinate(double latitude, double longitude, string separator = DefaultSeparator)
        {
            var builder = new StringBuilder();
            builder.Append(latitude + separator + longitude);
            return builder.ToString().Trim();
        }

        /// <summary>
        /// Example: (2.5, 3) builds the format "{0:F3}" and gives "2.500", using the current
        /// culture's decimal mark.
        /// </summary>
        public static string GetDoubleWithCustomPrecision(double value, int precision)
        {
            return string.Format("{0:F" + precision + "}", value);
        }

        /// <summary>
        /// Skips null or whitespace fields, appends each kept field with a separator, then cuts the
        /// last separator and trims. Example: (", ", "Ann", " ", "Lee") gives "Ann, Lee"; if every
        /// field is blank, the result is empty.
        /// </summary>
        private static string Join(string separator, params string[] fields)
		{
			var builder = new StringBuilder();
			foreach (var field in fields)
			{
				if (!string.IsNullOrWhiteSpace(field))
				{
					builder.Append(field + separator);
				}
			}

			if (builder.Length > 0)
			{
				builder.Remove(builder.Length - separator.Length, separator.Length);
			}

			return builder.ToString().Trim();
		}
	}
}
