/*
 * Loads the newest AbsenceLog row that has the absence's id and its current status. It throws
 * RecordNotFoundException when there is none. It exposes the log's status, date and note, plus the
 * user who wrote it; that User is only built on first read.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Absences
{
    public class AbsenceLog
    {
        #region Statements

        /// <summary>
        /// Sorts by date, newest first, and keeps one row, so when several logs share a status the
        /// latest one is used.
        /// </summary>
        private const string AbsenceLogStatement = @"
                select 
                    AbsenceLog.ABS_ID as absenceId,
                    AbsenceLog.ABSL_GUID as guid,
                    AbsenceLog.ABSL_Status as status,
                    AbsenceLog.ABSL_Date as date,
                    AbsenceLog.USR_ID as userId,
                    AbsenceLog.ABSL_Note as note
                from AbsenceLog
                where AbsenceLog.ABS_ID = @absenceId
                and AbsenceLog.ABSL_Status = @absenceStatus
                order by AbsenceLog.ABSL_Date desc
                limit 1";

        #endregion

        private Lazy<User> _user;
        
        internal AbsenceLog(Absence absence)
        {
            var converter = new AbsenceStatusToDbValueConverter();
            using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(AbsenceLogStatement, true,
                new DbIntParameter("absenceId", absence.AbsenceInternalId), new DbStringParameter("absenceStatus", converter.Convert(absence.Status), true)))
            {
                if (dataReaderRow == null)
                    throw new RecordNotFoundException();
                FillFieldsFromDataReader(dataReaderRow);
            }
        }

        /// <summary>
        /// Absence status of a log
        /// </summary>
        public AbsenceStatus Status { get; private set; }
        
        /// <summary>
        /// Creation date of a log
        /// </summary>
        public DateTime Date { get; private set; }
        
        /// <summary>
        /// User on this device who generated this log
        /// </summary>
        public User User => _user.Value;

        /// <summary>
        /// Note of approver, if this <see cref="Status"/> is Rejected 
        /// </summary>
        public string Note { get; private set; }


        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            string status = dataReaderRow.GetStringValue("status", trim: true);
            this.Status = new AbsenceStatusToDbValueConverter().Convert(status);
            this.Date = dataReaderRow.GetDateTimeValue("date").Value;
            // .Value on the nullable id throws InvalidOperationException if the row has no user
            // id.
            int userInternalId = dataReaderRow.GetIntValue("userId").Value;
            this.Note = dataReaderRow.GetStringValue("note", trim: true);
            

            #region Assignments
            // Builds the User from the captured id only when the User property is first read.
            _user = new Lazy<User>(() => new User(userInternalId));
            #endregion 
            
        }
    }
}
