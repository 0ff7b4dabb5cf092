/*
 * Decides whether a final drivers log may be deleted, and deletes it together with its expenses.
 * CheckIfIsDeletable and Delete are separate calls, and Delete repeats none of the checks.
 */
using System.Linq;
using Ixritec.BusinessLayer.Expenses;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Cars.Repository
{
    internal class DriversLogDeleteRepository
    {
        #region Private Readonly Fields

        private const string DeleteDriversLogStatement =
            @"
         delete from CarBook
          where CB_ID = @cbId";

        private const string IsDeletableDriversLogStatement =
@"
         select 1
           from EditableDriversLogs
          where CB_ID = @cbId";

		private readonly FinalDriversLog _finalDriversLog;
		private readonly DriversLogRepository _driversLogRepository;

        #endregion

        /// <summary>
        /// Only stores the log; nothing is read until CheckIfIsDeletable or Delete is called.
        /// </summary>
        internal DriversLogDeleteRepository(FinalDriversLog finalDriversLog)
        {
            _finalDriversLog = finalDriversLog;
            _driversLogRepository = new DriversLogRepository();
        }

        internal bool CheckIfIsDeletable(User userOwner)
        {
            // Each check runs only if the earlier ones passed: first the same user id as the
            // owner, then no read-only expense, then a row for this id in EditableDriversLogs.
            bool isDeletable = true;

            // Il log può essere cancellato solo dallo stesso Driver che l'ha compilato
            if (_finalDriversLog.User.UserInternalId != userOwner.UserInternalId)
            {
                isDeletable = false;
            }

            // Possono cancellare solo i logs che non hanno nemmeno una Spesa in sola lettura
            if (isDeletable)
            {
                var expenses = new ExpenseCollection(_finalDriversLog, _finalDriversLog.User);
                expenses.LoadItems();
                isDeletable = !expenses.Any(x => x.IsReadOnly);
            }

            if (isDeletable)
            {
                using (
                    var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(IsDeletableDriversLogStatement,
                        true, new DbIntParameter("cbId", _finalDriversLog.DriversLogInternalId)))
                {
                    // A missing row there makes the log not deletable even when both earlier
                    // checks passed.
                    isDeletable = dataReaderRow != null;
                }
            }
            return isDeletable;
        }

        internal void Delete()
        {
            var expensesToDelete = new ExpenseCollection(_finalDriversLog, _finalDriversLog.User);
            expensesToDelete.LoadItems();
            // Expenses are deleted before the CarBook row; ToList iterates over a copy of the
            // loaded items while each one is deleted.
            foreach (var expense in expensesToDelete.ToList())
            {
                expense.Delete();
            }
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteDriversLogStatement, false,
                    new DbIntParameter("cbId", _finalDriversLog.DriversLogInternalId));
            // Runs last, once the log row is gone, for the log's own user and car.
            _driversLogRepository.UpdateCurrentMileage(_finalDriversLog.User, _finalDriversLog.Car);
        }
    }
}
