/*
 * Writes absence changes. SaveNewRequest inserts a Pending absence under a generated id, writes a
 * Pending log row, and then reloads the absence through its constructor. Cancel stores the
 * absence's in-memory status and adds a log row. Each log row gets a new GUID, the local current
 * time, the owner's user id and a null note.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;

namespace Ixritec.BusinessLayer.Absences.Repository
{
    public class AbsenceRepository
    {
        #region Statements

        private const string UpdateStatusStatement = @"
            update Absence
                set ABS_Status = @status
            where ABS_ID = @absenceId";

        /// <summary>
        /// The note is always inserted as null here.
        /// </summary>
        private const string InsertAbsenceLogStatement = @"
            insert into AbsenceLog(
                ABS_ID,
                ABSL_GUID,
                ABSL_Status,
                ABSL_Date,
                USR_ID,
                ABSL_Note)
            values(
                   @absenceId,
                   @guid,
                   @status,
                   @date,
                   @userId,
                   null
            )";

        private const string InsertAbsenceStatement = @"
            insert into Absence(
                ABS_ID,
                ABS_Type,
                ABS_Status,
                ABS_Start,
                ABS_End,
                ABS_AllDay,
                USR_ID,
                ABS_Note)
            values(
                   @internalId,
                   @type,
                   @status,
                   @start,
                   @end,
                   @allDay,
                   @userId,
                   @note)";

        #endregion

        private readonly AbsenceStatusToDbValueConverter _statusConverter;

        internal AbsenceRepository()
        {
            _statusConverter = new AbsenceStatusToDbValueConverter();
        }

        /// <summary>
        /// The caller must already have changed absence.Status; this method stores whatever value
        /// it finds there.
        /// </summary>
        internal void Cancel(Absence absence)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateStatusStatement, false,
                new DbStringParameter("status", _statusConverter.Convert(absence.Status), true),
                new DbIntParameter("absenceId", absence.AbsenceInternalId));
            
            // Runs after the update, so the log records the status that was just written.
            CreateNewLog(absence);

        }

        /// <summary>
        /// Takes the status from the absence, so the log matches the status stored by Cancel.
        /// </summary>
        private void CreateNewLog(Absence absence)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertAbsenceLogStatement, false,
                new DbIntParameter("absenceId", absence.AbsenceInternalId),
                new DbGuidParameter("guid", Guid.NewGuid()),
                new DbStringParameter("status", _statusConverter.Convert(absence.Status), true),
                new DbDateTimeParameter("date", DateTime.Now),
                new DbIntParameter("userId", absence.User.UserInternalId));
        }

        /// <summary>
        /// Used for a new request before any Absence object exists, so the id and Pending status
        /// are passed in explicitly.
        /// </summary>
        private void CreateNewLog(AbsenceRequest absence, int internalId)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertAbsenceLogStatement, false,
                new DbIntParameter("absenceId", internalId),
                new DbGuidParameter("guid", Guid.NewGuid()),
                new DbStringParameter("status", _statusConverter.Convert(AbsenceStatus.Pending), true),
                new DbDateTimeParameter("date", DateTime.Now),
                new DbIntParameter("userId", absence.User.UserInternalId));
        }

        public Absence SaveNewRequest(AbsenceRequest absenceRequest)
        {
            // The id generator is built for the requesting user's device.
            DatabaseIdGenerator generator = new DatabaseIdGenerator(absenceRequest.User.Device);
            var generatedId = generator.GenerateTabId(DatabaseTable.Absence);

            var start = absenceRequest.Start;
            var end = absenceRequest.End;
            
            // For timed absences, the time is added to each date: a Start date plus a StartTime of
            // 08:30 becomes 08:30 that day. For all-day absences the dates are stored as they are.
            if (!absenceRequest.AllDay)
            {
                // .Value throws if a time is missing; CanBeSaved rejects that case before
                // SaveNewRequest runs.
                start = start.Add(absenceRequest.StartTime.Value);
                end = end.Add(absenceRequest.EndTime.Value);
            }

            // Null when no type was chosen, and that null is passed to the type parameter.
            var absenceTypeInternalId = absenceRequest.Type?.CodelistItemInternalId;

            DatabaseContext.Current.Database.ExecuteNonQuery(InsertAbsenceStatement, false,
                new DbIntParameter("internalId", generatedId),
                new DbIntParameter("type", absenceTypeInternalId),
                new DbStringParameter("status", _statusConverter.Convert(AbsenceStatus.Pending), true),
                new DbDateTimeParameter("start", start),
                new DbDateTimeParameter("end", end),
                new DbBoolParamter("allDay", absenceRequest.AllDay),
                new DbIntParameter("userId", absenceRequest.User.UserInternalId),
                new DbStringParameter("note", absenceRequest.Note, true));

            //log
            CreateNewLog(absenceRequest, generatedId);

            // Reloads the row just inserted, so the returned object shows the stored values.
            return new Absence(absenceRequest.User ,generatedId);
        }
    }
}
