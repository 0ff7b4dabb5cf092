/*
 * Converts a spreadsheet number format into a .NET custom DateTime format, or returns null when
 * the format has no date or time part. ConvertToDotNetDateTimeFormat matches the first section of
 * the format with one regex. It wraps every named-group capture in an instance that carries its
 * type and editable text, sorts the captures by position, rewrites each one by type and joins the
 * texts. GetAdjacentDateTimeVariable supports the rewrite by finding a capture's nearest date or
 * time neighbour, which decides whether an m means month or minute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ExcelToIntermecPrintEngine.Core.Parsers.Date
{
    internal class NumberFormatTypedCapture
    {
        /// <summary>
        /// Each alternative lists its longer form first, so yyyy is not read as two yy, and any
        /// other single character is captured as literal l. Matching is case-sensitive, so
        /// uppercase letters fall through to l. Bracketed sections are captured as conditions only
        /// before the first token. ExplicitCapture keeps unnamed groups out, and a repeated group
        /// collects all its captures.
        /// </summary>
        private static readonly Regex Regex = new Regex(@"(?<c>\[[^]]*])*((?<y>yyyy|yy)|(?<m>mmmm|mmm|mm|m)|(?<d>dddd|ddd|dd|d)|(?<h>hh|h)|(?<s>ss|s)|(?<t>AM/PM)|(?<t>am/pm)|(?<l>.))*", RegexOptions.ExplicitCapture | RegexOptions.Singleline);

        /// <summary>
        /// The capture is kept only to supply Index; Value is copied so it can be rewritten without
        /// touching the match.
        /// </summary>
        private readonly Capture _capture;
        /// <summary>
        /// This field is mutable because the rewrite pass can turn a Month into a Minute.
        /// </summary>
        public NumberFormatCaptureType Type;

        /// <summary>
        /// Conditions and literals do not mark a date, so a format such as "0.00" or "[Red]0.00"
        /// converts to null.
        /// </summary>
        private static readonly ClassificationPair[] Classifications = new[]
        {
            new ClassificationPair { Name = "c", Type = NumberFormatCaptureType.Condition, IndicatesDateTimeValue = false },
            new ClassificationPair { Name = "y", Type = NumberFormatCaptureType.Year, IndicatesDateTimeValue = true },
            new ClassificationPair { Name = "m", Type = NumberFormatCaptureType.Month, IndicatesDateTimeValue = true },
            new ClassificationPair { Name = "d", Type = NumberFormatCaptureType.Day, IndicatesDateTimeValue = true },
            new ClassificationPair { Name = "h", Type = NumberFormatCaptureType.Hour, IndicatesDateTimeValue = true },
            new ClassificationPair { Name = "s", Type = NumberFormatCaptureType.Second, IndicatesDateTimeValue = true },
            new ClassificationPair { Name = "t", Type = NumberFormatCaptureType.Ampm, IndicatesDateTimeValue = true },
            new ClassificationPair { Name = "l", Type = NumberFormatCaptureType.LiteralText, IndicatesDateTimeValue = false }
        };

        public NumberFormatTypedCapture(Capture c, NumberFormatCaptureType t)
        {
            _capture = c;
            Type = t;
            Value = c.Value;
        }

        /// <summary>
        /// This is the capture's position within the first section, which the sort uses; captures
        /// never overlap, so positions are unique.
        /// </summary>
        public int Index
        {
            get { return _capture.Index; }
        }

        public string Value { get; set; }

        public int Length
        {
            get { return Value.Length; }
        }

        public static string ConvertToDotNetDateTimeFormat(string numberFormat)
        {
            // Only the text before the first ';' is converted, and later sections are ignored.
            var formats = numberFormat.Split(';');
            var match = Regex.Match(formats[0]);
            var indicatesDateTimeValue = false;
            var indicatesAmpm = false;

            // This list will eventually contain the final captures in ascending index order.
            var orderedTypedCaptures = new List<NumberFormatTypedCapture>();

            // Captures are gathered group by group, so the list is out of order until the sort.
            // The flags record whether any date or time group, or any AM/PM marker, matched.
            foreach (var classification in Classifications)
            {
                var captures = match.Groups[classification.Name].Captures;

                if (classification.IndicatesDateTimeValue && captures.Count > 0)
                {
                    indicatesDateTimeValue = true;
                    if (classification.Type == NumberFormatCaptureType.Ampm)
                    {
                        indicatesAmpm = true;
                    }
                }

                orderedTypedCaptures.AddRange(captures.Cast<Capture>()
                                                .Select(capture => new NumberFormatTypedCapture(capture, classification.Type)));
            }

            if (!indicatesDateTimeValue)
            {
                return null;
            }

            // Put the captures in order of appearance, so that interactions between captures can be resolved.
            Comparison<NumberFormatTypedCapture> ascending = (x, y) => x.Index < y.Index ? -1 : x.Index > y.Index ? 1 : 0;
            orderedTypedCaptures.Sort(ascending);

            // First capture pass: resolve conflicts between captures of different types 
            for (var i = 0; i < orderedTypedCaptures.Count; i++)
            {
                var current = orderedTypedCaptures[i];

                switch (current.Type)
                {
                    case NumberFormatCaptureType.Hour:
                        // An hour becomes hh/h when an AM/PM marker is present and HH/H otherwise,
                        // because .NET uses case to tell 12-hour from 24-hour.
                        current.Value = indicatesAmpm ? current.Value.ToLower() : current.Value.ToUpper();

                        break;

                    case NumberFormatCaptureType.Month:

                        // An m right after an hour or right before a second, ignoring literals in
                        // between, counts as a minute. In "h:mm:ss" the mm follows h. In
                        // "dd/mm/yyyy" its neighbours are dd and yyyy, so it becomes "dd/MM/yyyy".
                        var previousDateTimeVariable = GetAdjacentDateTimeVariable(orderedTypedCaptures, i, -1);
                        var nextDateTimeVariable = GetAdjacentDateTimeVariable(orderedTypedCaptures, i, 1);

                        var isMinute = (previousDateTimeVariable != null && previousDateTimeVariable.Type == NumberFormatCaptureType.Hour) ||
                                        (nextDateTimeVariable != null && nextDateTimeVariable.Type == NumberFormatCaptureType.Second);

                        if (isMinute)
                        {
                            // Value stays lowercase, which .NET reads as minutes.
                            current.Type = NumberFormatCaptureType.Minute;
                        }
                        else
                        {
                            current.Value = current.Value.ToUpper(); // Leave 'm' uppercase padded as 'M'
                        }

                        break;

                    // Both AM/PM and am/pm end up as the same designator.
                    case NumberFormatCaptureType.Ampm:

                        // uppercase tt does not work in custom date time formats
                        current.Value = "tt";

                        break;

                    // Remove conditions
                    case NumberFormatCaptureType.Condition:
                        // A bracketed section contributes nothing to the output but remains in the
                        // list, so it can still be found as a neighbour.
                        current.Value = string.Empty;

                        break;

                    // Leave other captures unchanged
                    default:
                        // Year, day, second and literal texts are copied as they are.
                        break;
                }
            }

            // Get the final format string, which should be valid for .NET.
            var sb = new StringBuilder();

            // Conditions add empty strings, so the result is the remaining texts in their original
            // order.
            foreach (var capture in orderedTypedCaptures)
            {
                sb.Append(capture.Value);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets the previous/next DateTime-related Capture. Whitespace and other literal text are skipped.
        /// </summary>
        /// <param name="captures">List of captures, ordered by index</param>
        /// <param name="current">Current index</param>
        /// <param name="direction">Iteration direction, +/- 1</param>
        private static NumberFormatTypedCapture GetAdjacentDateTimeVariable(List<NumberFormatTypedCapture> captures, int current, int direction)
        {
            NumberFormatTypedCapture adjacent;

            // Condition captures are not skipped, so a leading bracketed section counts as a
            // neighbour.
            do
            {
                // The index moves before any check, so the capture at the starting index is never
                // returned.
                current += direction;

                // Reaching either end without finding a date or time capture gives null.
                if (current < 0 || current >= captures.Count)
                {
                    return null;
                }

                adjacent = captures[current];
            }
            while (adjacent.Type == NumberFormatCaptureType.Unknown || adjacent.Type == NumberFormatCaptureType.LiteralText); // Skip whitespace, etc.

            return adjacent;
        }
    }
}
