/*
 * Checks BusinessLayerState start-up and two collections against a fresh encrypted client database
 * per test. Each test creates the schema through CreateDatabase, inserts rows as text through the
 * Database wrapper, disposes that wrapper, then starts the shared Instance on the same path and
 * key before loading a collection. Dispose stops the Instance and removes the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using DalleZo.Core.Implementations.Android.SQLiteDatabase;
using Ixritec.BusinessLayer.Absences;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Android;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;
using Xunit;

namespace Ixritec.BusinessLayer.Tests
{
    public class BusinessLayerStateTests : IDisposable
    {
        private const string Key = "test-key";
        /// <summary>
        /// A unique temp folder per test instance, so each test begins with no client.db.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "bl-" + Guid.NewGuid().ToString("N"));
        private readonly string _path;

        public BusinessLayerStateTests()
        {
            Directory.CreateDirectory(_folder);
            _path = Path.Combine(_folder, "client.db");
        }

        public void Dispose()
        {
            // Each test starts the same Instance on its own file. Stopping it here comes before
            // deleting the folder that holds that file.
            BusinessLayerState.Instance.Stop();
            Directory.Delete(_folder, true);
        }

        // A new encrypted database built as 013 does: the Database wrapper over the Android connection, then CreateDatabase.
        private Database CreateDatabase()
        {
            var database = new Database(new SQLiteConnection(_path), Key);
            // The schema is created inside one transaction on the wrapper, which is keyed with
            // Key.
            database.ExecuteWithinTransaction(() => BusinessLayerState.Instance.CreateDatabase(database));
            return database;
        }

        [Fact]
        public void StartSucceedsOnANewEncryptedDatabase()
        {
            // The wrapper is disposed before Start opens the file with the same path and key.
            using (CreateDatabase())
            {
            }

            BusinessLayerState.Instance.Start(_path, Key, null, null, null, null, null, null);

            Assert.True(BusinessLayerState.Instance.IsStarted);
            // A plain SQLite file begins with the ASCII text "SQLite format 3". Different first 15
            // bytes show the file is written encrypted.
            Assert.NotEqual("SQLite format 3", Encoding.ASCII.GetString(File.ReadAllBytes(_path), 0, 15));
        }

        [Fact]
        public void ADailyPointIsReadFromTheUsersOwnRowOfThatDate()
        {
            using (var database = CreateDatabase())
            {
                database.ExecuteNonQuery("insert into User_tab (USR_ID, USR_LastName) values (@id, @name)",
                    new DbStringParameter("id", "7", false), new DbStringParameter("name", "Novak", false));
                // Same date for users 8 and 7. Only user 7's row, Depot at 450 minutes, may be
                // loaded.
                foreach (var point in new[] { new[] { "8", "Home", "400" }, new[] { "7", "Depot", "450" } })
                {
                    database.ExecuteNonQuery("insert into DailyStartEndPoint (DSEP_Date, USR_ID, DSEP_StartPoint, DSEP_DayStartInMinutes) values (@date, @user, @start, @minutes)",
                        new DbStringParameter("date", "2026-03-02", false), new DbStringParameter("user", point[0], false),
                        new DbStringParameter("start", point[1], false), new DbStringParameter("minutes", point[2], false));
                }
            }
            BusinessLayerState.Instance.Start(_path, Key, null, null, null, null, null, null);

            var points = new DailyPointCollection(new User(7));
            points.LoadItems();

            Assert.Equal((LocationTypePoint?)LocationTypePoint.Depot, points.GetDailyPointAtIndex(0).StartLocationTypePoint);
            // 450 minutes is 7 h 30 min. User 8's 400 minutes would give 6:40 instead.
            Assert.Equal(new TimeSpan(7, 30, 0), points.GetDailyPointAtIndex(0).StartTime);
        }

        [Fact]
        public void AbsencesFilteredByStatusSkipOtherStatusesAndUsers()
        {
            using (var database = CreateDatabase())
            {
                // Synchronized rows arrive as text.
                database.ExecuteNonQuery("insert into User_tab (USR_ID, USR_LastName) values (@id, @name)",
                    new DbStringParameter("id", "7", false), new DbStringParameter("name", "Novak", false));
                // Rows 2 (Approved) and 3 (user 8) must both be filtered out.
                foreach (var absence in new[] { new[] { "1", "7", "Pending" }, new[] { "2", "7", "Approved" }, new[] { "3", "8", "Pending" } })
                {
                    database.ExecuteNonQuery("insert into Absence (ABS_ID, USR_ID, ABS_Status, ABS_Start, ABS_End, ABS_AllDay) values (@id, @user, @status, @start, @end, @allDay)",
                        new DbStringParameter("id", absence[0], false), new DbStringParameter("user", absence[1], false),
                        new DbStringParameter("status", absence[2], false), new DbStringParameter("start", "2026-03-02T08:00:00", false),
                        new DbStringParameter("end", "2026-03-02T16:00:00", false), new DbStringParameter("allDay", "1", false));
                }
            }
            BusinessLayerState.Instance.Start(_path, Key, null, null, null, null, null, null);

            var absences = new AbsenceCollection(new User(7));
            var filter = new AbsenceCollectionFilterBuilder();
            filter.FilterOnlyAbsencesWithStatuses(AbsenceStatus.Pending);

            // Only absence 1 is user 7's and Pending, so the loaded ids are exactly { 1 }. Its
            // AllDay reads true from the text "1".
            Assert.Equal(new[] { 1 }, absences.LoadItems(filter).ToArray());
            Assert.Equal(AbsenceStatus.Pending, absences.GetAbsenceAtIndex(0).Status);
            Assert.True(absences.GetAbsenceAtIndex(0).AllDay);
        }
    }
}
