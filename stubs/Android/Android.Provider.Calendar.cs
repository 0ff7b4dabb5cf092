// Stand-in for Android.Provider.CalendarContract and the device's calendar provider: the calendars and events lie under the host's root folder (calendar/calendars.json, calendar/events.json, each an array of rows keyed by the provider's column names), and ContentResolver.Query serves them, the events as instances within the queried range.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Android.Database;

namespace Android.Provider
{
    public sealed class CalendarContract : Java.Lang.Object
    {
        public const string Authority = "com.android.calendar";

        public sealed class Calendars : Java.Lang.Object
        {
            public static Android.Net.Uri ContentUri
            {
                get { return Android.Net.Uri.Parse("content://" + Authority + "/calendars"); }
            }

            public static class InterfaceConsts
            {
                public const string AccountName = "account_name";
                public const string CalendarDisplayName = "calendar_displayName";
                public const string Id = "_id";
            }
        }

        public sealed class Instances : Java.Lang.Object
        {
            public const string Begin = "begin";
            public const string End = "end";
            public const string EventId = "event_id";

            /// <summary>
            /// Queried with the range appended: .../instances/when/&lt;begin&gt;/&lt;end&gt; (UTC milliseconds).
            /// </summary>
            public static Android.Net.Uri ContentUri
            {
                get { return Android.Net.Uri.Parse("content://" + Authority + "/instances/when"); }
            }

            public static class InterfaceConsts
            {
                public const string AllDay = "allDay";
                public const string CalendarId = "calendar_id";
                public const string Description = "description";
                public const string EventLocation = "eventLocation";
                public const string Title = "title";
            }
        }
    }

    /// <summary>
    /// The calendar provider of the host. An event (dtstart, dtend in UTC milliseconds) has one instance,
    /// begin..end, which a range takes when they overlap (begin &lt;= range end, end &gt;= range begin);
    /// recurrence rules are not expanded. A selection is terms "column = ?" joined by AND.
    /// </summary>
    internal static class CalendarProvider
    {
        private static readonly Regex SelectionTerm = new Regex(@"^\s*(\w+)\s*=\s*\?\s*$");

        internal static ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs)
        {
            string[] segments = new System.Uri(uri.ToString()).AbsolutePath.Trim('/').Split('/');
            List<Dictionary<string, object>> rows;
            if (segments.Length == 1 && segments[0] == "calendars")
            {
                rows = Read("calendars.json");
            }
            else if (segments.Length == 4 && segments[0] == "instances" && segments[1] == "when")
            {
                rows = Instances(long.Parse(segments[2], CultureInfo.InvariantCulture), long.Parse(segments[3], CultureInfo.InvariantCulture));
            }
            else
            {
                throw new Java.Lang.IllegalArgumentException("Unknown URL " + uri);
            }

            if (!string.IsNullOrWhiteSpace(selection))
            {
                string[] terms = Regex.Split(selection, @"\s+AND\s+", RegexOptions.IgnoreCase);
                for (int i = 0; i < terms.Length; i++)
                {
                    Match term = SelectionTerm.Match(terms[i]);
                    if (!term.Success || selectionArgs == null || i >= selectionArgs.Length)
                    {
                        throw new Java.Lang.IllegalArgumentException("The host's calendar provider takes a selection of \"column = ?\" terms joined by AND: " + selection);
                    }

                    string column = term.Groups[1].Value;
                    string value = selectionArgs[i];
                    rows = rows.Where(x => x.TryGetValue(column, out object cell) && Convert.ToString(cell, CultureInfo.InvariantCulture) == value).ToList();
                }
            }

            string[] columns = projection ?? rows.SelectMany(x => x.Keys).Distinct().ToArray();
            var cursor = new MatrixCursor(columns);
            foreach (Dictionary<string, object> row in rows)
            {
                cursor.AddRow(columns.Select(x => row.TryGetValue(x, out object cell) ? cell : null).ToArray());
            }

            return cursor;
        }

        private static List<Dictionary<string, object>> Instances(long rangeBegin, long rangeEnd)
        {
            var result = new List<Dictionary<string, object>>();
            foreach (Dictionary<string, object> row in Read("events.json"))
            {
                if (!row.TryGetValue("dtstart", out object dtstart) || dtstart == null)
                {
                    continue;
                }

                long begin = Convert.ToInt64(dtstart, CultureInfo.InvariantCulture);
                // An event with no dtend gets a zero-length instance at its dtstart. The duration
                // column is never read, whereas Android's provider takes a recurring event's
                // length from it.
                long end = row.TryGetValue("dtend", out object dtend) && dtend != null ? Convert.ToInt64(dtend, CultureInfo.InvariantCulture) : begin;
                if (begin <= rangeEnd && end >= rangeBegin)
                {
                    var instance = new Dictionary<string, object>(row);
                    instance.TryGetValue("_id", out object eventId);
                    // The copied row keeps the event's _id as the instance's _id as well. In
                    // Android each instance row has an _id of its own, and the event's id appears
                    // only in event_id.
                    instance[CalendarContract.Instances.EventId] = eventId;
                    instance[CalendarContract.Instances.Begin] = begin;
                    instance[CalendarContract.Instances.End] = end;
                    result.Add(instance);
                }
            }

            return result;
        }

        private static List<Dictionary<string, object>> Read(string fileName)
        {
            var result = new List<Dictionary<string, object>>();
            string path = Path.Combine(Android.App.Application.RootFolder, "calendar", fileName);
            // With no file the calendar simply has no rows, so every query on it returns an empty
            // cursor rather than an error.
            if (File.Exists(path))
            {
                using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(path)))
                {
                    foreach (JsonElement element in document.RootElement.EnumerateArray())
                    {
                        result.Add(element.EnumerateObject().ToDictionary(x => x.Name, x => Cell(x.Value)));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// A row's value as the provider's SQLite keeps it: whole numbers and booleans as integers.
        /// </summary>
        private static object Cell(JsonElement value)
        {
            switch (value.ValueKind)
            {
                case JsonValueKind.Number:
                    return value.TryGetInt64(out long number) ? number : (object)value.GetDouble();
                case JsonValueKind.True:
                    return 1L;
                case JsonValueKind.False:
                    return 0L;
                case JsonValueKind.String:
                    return value.GetString();
                default:
                    return null;
            }
        }
    }
}
