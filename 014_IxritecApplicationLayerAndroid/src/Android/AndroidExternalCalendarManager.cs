// The device's calendars, read through Android's calendar provider (CalendarContract): its calendars, and the instances of their events within a range.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.Provider;
using AndroidX.Core.Content;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Activities.ActivityExternalCalendar;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Android.Android
{
    /// <summary>
    /// Reads calendars and event instances through the Android calendar provider, each on a
    /// Task.Run thread. Without READ_CALENDAR permission both methods return empty results without
    /// querying.
    /// </summary>
    internal class AndroidExternalCalendarManager : IExternalCalendarManager
    {
        /// <summary>
        /// Column order must match the Calendar*Index constants below, because cursor values are
        /// read by position.
        /// </summary>
        private static readonly string[] CalendarsProjection =
        {
            CalendarContract.Calendars.InterfaceConsts.Id,
            CalendarContract.Calendars.InterfaceConsts.CalendarDisplayName,
            CalendarContract.Calendars.InterfaceConsts.AccountName
        };

        private const int CalendarIdIndex = 0;
        private const int CalendarDisplayNameIndex = 1;
        private const int CalendarAccountNameIndex = 2;

        /// <summary>
        /// Column order must match the Instance*Index constants below; changing one means changing
        /// the other.
        /// </summary>
        private static readonly string[] InstancesProjection =
        {
            CalendarContract.Instances.EventId,
            CalendarContract.Instances.Begin,
            CalendarContract.Instances.End,
            CalendarContract.Instances.InterfaceConsts.AllDay,
            CalendarContract.Instances.InterfaceConsts.Title,
            CalendarContract.Instances.InterfaceConsts.EventLocation,
            CalendarContract.Instances.InterfaceConsts.Description
        };

        private const int InstanceEventIdIndex = 0;
        private const int InstanceBeginIndex = 1;
        private const int InstanceEndIndex = 2;
        private const int InstanceAllDayIndex = 3;
        private const int InstanceTitleIndex = 4;
        private const int InstanceEventLocationIndex = 5;
        private const int InstanceDescriptionIndex = 6;

        public Task<List<ExternalCalendarActivity>> GetActivitiesAsync(DateTime start, DateTime end, IEnumerable<ActivityExternalCalendarSource> calendars)
        {
            return Task.Run(() =>
            {
                var activities = new List<ExternalCalendarActivity>();
                if (HasReadCalendarPermission())
                {
                    // The list asks for whole days: from the start day's midnight to the midnight after the end day.
                    global::Android.Net.Uri.Builder builder = CalendarContract.Instances.ContentUri.BuildUpon();
                    // The Instances URI takes begin and end as millisecond path segments. A
                    // DateTime of Local or Unspecified kind is taken at the local offset, so the
                    // range runs from local midnight; e.g. a start and end both at 15:00 on one
                    // day cover that whole day.
                    ContentUris.AppendId(builder, new DateTimeOffset(start.Date).ToUnixTimeMilliseconds());
                    ContentUris.AppendId(builder, new DateTimeOffset(end.Date.AddDays(1)).ToUnixTimeMilliseconds());
                    global::Android.Net.Uri instancesUri = builder.Build();

                    // One query per calendar, with the calendar's UniqueIdentifier passed as the
                    // selection argument for CALENDAR_ID.
                    foreach (ActivityExternalCalendarSource calendar in calendars)
                    {
                        using (ICursor cursor = Application.Context.ContentResolver.Query(instancesUri, InstancesProjection,
                            CalendarContract.Instances.InterfaceConsts.CalendarId + " = ?", new[] { calendar.UniqueIdentifier }, null))
                        {
                            // A null cursor skips the loop, so that calendar adds nothing.
                            while (cursor != null && cursor.MoveToNext())
                            {
                                // The event reads the row the cursor is on, so it must be built
                                // before the next MoveToNext.
                                activities.Add(new AndroidCalendarEvent(calendar, cursor));
                            }
                        }
                    }
                }

                return activities;
            });
        }

        /// <summary>
        /// Queries every calendar with no selection and no sort order.
        /// </summary>
        public Task<CollectionPresenter<ActivityExternalCalendarSource>> GetCalendarsAsync()
        {
            return Task.Run(() =>
            {
                var calendars = new List<ActivityExternalCalendarSource>();
                if (HasReadCalendarPermission())
                {
                    using (ICursor cursor = Application.Context.ContentResolver.Query(CalendarContract.Calendars.ContentUri, CalendarsProjection, null, null, null))
                    {
                        while (cursor != null && cursor.MoveToNext())
                        {
                            // The numeric _id is turned into an invariant-culture string; this is
                            // the same string GetActivitiesAsync passes back as its selection
                            // argument.
                            calendars.Add(new AndroidCalendar(cursor.GetLong(CalendarIdIndex).ToString(CultureInfo.InvariantCulture),
                                cursor.GetString(CalendarDisplayNameIndex), cursor.GetString(CalendarAccountNameIndex)));
                        }
                    }
                }

                return new CollectionPresenter<ActivityExternalCalendarSource>(calendars);
            });
        }

        private static bool HasReadCalendarPermission()
        {
            // Only checks the permission; nothing here asks the user for it.
            return ContextCompat.CheckSelfPermission(Application.Context, Manifest.Permission.ReadCalendar) == Permission.Granted;
        }

        /// <summary>
        /// A calendar of the provider; its UniqueIdentifier is the calendar's _id.
        /// </summary>
        private class AndroidCalendar : ActivityExternalCalendarSource
        {
            internal AndroidCalendar(string id, string displayName, string accountName)
            {
                UniqueIdentifier = id;
                Name = displayName;
                SourceName = accountName;
            }

            public override string Name { get; }

            public override string SourceName { get; }

            public override string UniqueIdentifier { get; }
        }

        /// <summary>
        /// One instance of an event; all-day instances begin and end at midnight UTC, the others are shown in the device's time zone.
        /// </summary>
        private class AndroidCalendarEvent : ExternalCalendarActivity
        {
            internal AndroidCalendarEvent(ActivityExternalCalendarSource calendar, ICursor cursor)
            {
                // The all-day column holds an integer; any non-zero value counts as all-day.
                bool allDay = cursor.GetInt(InstanceAllDayIndex) != 0;
                Calendar = calendar;
                Start = ToDateTime(cursor.GetLong(InstanceBeginIndex), allDay);
                End = ToDateTime(cursor.GetLong(InstanceEndIndex), allDay);
                Title = cursor.GetString(InstanceTitleIndex);
                Location = cursor.GetString(InstanceEventLocationIndex);
                Note = cursor.GetString(InstanceDescriptionIndex);
                // Instances of a recurring event share the event id, so the begin time is added to
                // tell them apart; e.g. event 42 beginning at 1000 ms gives "42/1000".
                UniqueIdentifier = cursor.GetLong(InstanceEventIdIndex).ToString(CultureInfo.InvariantCulture) + "/" + cursor.GetLong(InstanceBeginIndex).ToString(CultureInfo.InvariantCulture);
            }

            /// <summary>
            /// The provider's attendee, organizer and priority data are not read: attendees stay
            /// empty, and Host and Priority are null.
            /// </summary>
            internal override List<ExternalCalendarActivityUser> Attendees { get; } = new List<ExternalCalendarActivityUser>();

            internal override ActivityExternalCalendarSource Calendar { get; }

            internal override DateTime? End { get; }

            internal override ExternalCalendarActivityUser Host => null;

            internal override string Location { get; }

            internal override string Note { get; }

            internal override ExternalCalendarActivityPriority? Priority => null;

            internal override DateTime? Start { get; }

            internal override string Title { get; }

            internal override string UniqueIdentifier { get; }

            private static DateTime ToDateTime(long milliseconds, bool allDay)
            {
                // An all-day instance at 00:00 UTC on a device at UTC−5 would convert to 19:00 on
                // the day before. SpecifyKind keeps the 00:00 clock value and relabels it Local,
                // so the date stays right. Other instances are converted to local time.
                DateTimeOffset time = DateTimeOffset.FromUnixTimeMilliseconds(milliseconds);
                return allDay ? DateTime.SpecifyKind(time.UtcDateTime, DateTimeKind.Local) : time.LocalDateTime;
            }
        }
    }
}
