/*
 * Loads one absence row by id in the constructor and throws RecordNotFoundException when no row
 * comes back. After that, its fields are read-only from outside. The type codelist item and the
 * log entry are only resolved when first read. Cancel accepts only Pending or Approved absences.
 * It sets Canceled in memory, passes the object to the repository, which stores that status and
 * writes a log row, and then replaces the lazy log so the next read loads the entry for the new
 * status.
 */
using System;
using Ixritec.BusinessLayer.Absences.Repository;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Absences
{
    public class Absence
    {
        #region Statements

        /// <summary>
        /// Reads a single absence row by its id; the aliases match the column names that
        /// FillFieldsFromDataReader reads.
        /// </summary>
        private const string AbsenceStatement = @"
                select 
                    Absence.ABS_ID as absenceId,
                    Absence.ABS_Type as type,
                    Absence.ABS_Status as status,
                    Absence.ABS_Start as start,
                    Absence.ABS_End as end,
                    Absence.ABS_AllDay as allDay,
                    Absence.USR_ID as userId,
                    Absence.ABS_Note as note
                from Absence
                where Absence.ABS_ID = @absenceId";

        #endregion

        /// <summary>
        /// Created in FillFieldsFromDataReader, so it is always set by the time the constructor
        /// returns.
        /// </summary>
        private Lazy<CodelistItem> _typeCl;
        /// <summary>
        /// Lazy because building an AbsenceLog runs its own query; it is replaced after Cancel so a
        /// stale entry is not kept.
        /// </summary>
        private Lazy<AbsenceLog> _absenceLog;

        #region Properties

        /// <summary>
        /// Does the database writes for Cancel.
        /// </summary>
        private AbsenceRepository AbsenceRepository { get; }

        #endregion


        internal Absence(User user, int absenceInternalId)
        {
            User = user;
            AbsenceInternalId = absenceInternalId;
            // ExecuteQueryTopOne yields a single row or null; the row is disposed when the using
            // block ends.
            using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(AbsenceStatement, true,
                new DbIntParameter("absenceId", AbsenceInternalId)))
            {
                if (dataReaderRow == null)
                    throw new RecordNotFoundException();
                FillFieldsFromDataReader(dataReaderRow);
            }

            // Built only after the fields are filled, because AbsenceLog reads AbsenceInternalId
            // and Status when it is constructed.
            _absenceLog = new Lazy<AbsenceLog>(() => new AbsenceLog(this));


            AbsenceRepository = new AbsenceRepository();
        }


        #region Public properties

        /// <summary>
        /// Absence internal id 
        /// </summary>
        public int AbsenceInternalId { get; internal set; }

        /// <summary>
        /// User owning an absence
        /// </summary>
        public User User { get; private set; }

        /// <summary>
        /// Absence type
        /// </summary>
        public CodelistItem Type => _typeCl.Value;

        /// <summary>
        /// Absence start
        /// </summary>
        public DateTime Start { get; private set; }

        /// <summary>
        /// Absence end
        /// </summary>
        public DateTime End { get; private set; }

        /// <summary>
        /// Absence all day flag
        /// </summary>
        public bool AllDay { get; private set; }

        /// <summary>
        /// Absence status
        /// </summary>
        public AbsenceStatus Status { get; private set; }

        /// <summary>
        /// Absence note
        /// </summary>
        public string Note { get; private set; }

        /// <summary>
        /// The first read queries the newest log for the current Status; if there is no such row,
        /// this read throws RecordNotFoundException.
        /// </summary>
        public AbsenceLog AbsenceLog => _absenceLog.Value;



        #endregion

        #region Public methods

        /// <summary>
        /// Indicates whether the absence can be canceled
        /// </summary>
        public bool CanBeCanceled()
        {
            // Pending and Approved can be canceled; for example, Rejected or Canceled return
            // false.
            if (Status == AbsenceStatus.Pending || Status == AbsenceStatus.Approved)
                return true;

            return false;
        }

        /// <summary>
        /// Cancels the absence.
        /// </summary>
        public void Cancel()
        {
            if (!CanBeCanceled())
            {
                throw new InvalidOperationException();
            }

            // Must be set before the repository call, because the repository writes absence.Status
            // to both the update and the log.
            this.Status = AbsenceStatus.Canceled;

            this.AbsenceRepository.Cancel(this); // zajistí i save logu

            // The cached log belonged to the old status; a fresh lazy instance loads the Canceled
            // log on its next read.
            _absenceLog = new Lazy<AbsenceLog>(() => new AbsenceLog(this));
        }

        #endregion

        #region Private methods

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            int? type = dataReaderRow.GetIntValue("type");
            string status = dataReaderRow.GetStringValue("status", trim: true);
            // A status text that matches no enum name, or a null one, makes the converter throw
            // InvalidOperationException.
            this.Status = new AbsenceStatusToDbValueConverter().Convert(status);
            this.Start = dataReaderRow.GetDateTimeValue("start").Value;
            this.End = dataReaderRow.GetDateTimeValue("end").Value;
            this.AllDay = dataReaderRow.GetBoolValue("allDay").Value;
            this.Note = dataReaderRow.GetStringValue("note", trim: true);

            #region Assignments
            // The nullable id is captured by the lambda; a null type column gives a null Type
            // without a codelist lookup.
            _typeCl = new Lazy<CodelistItem>(() => type.HasValue ? CodelistItemCollection.GetCodelistItem(CodelistItemId.AbsenceType, type.Value) : null);
            #endregion 

        }

        #endregion
    }
}
