/*
 * Abstract base for a drivers' log in one of three states, New, InProgress or Final, each handled
 * by its own subclass. It holds the optional database id and a lazily created ExpenseCollection
 * tied to this log and its owning user. InternalDate and InternalUser give state-independent
 * access by switching on Status and casting this to the matching subclass. Each subclass's Status
 * must therefore name its own type, or the cast throws InvalidCastException.
 */
using System;
using Ixritec.BusinessLayer.Expenses;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Cars
{
    public abstract class DriversLog
    {
        private readonly Lazy<ExpenseCollection> _expenses;

        internal DriversLog(User userOwner, int? driversLogInternalId)
        {
            InternalDriversLogId = driversLogInternalId;
            // The ExpenseCollection is built on the first read of Expenses and receives this log
            // together with the owning user.
            _expenses = new Lazy<ExpenseCollection>(() => new ExpenseCollection(this, userOwner));
        }

        public ExpenseCollection Expenses
        {
            get { return _expenses.Value; }
        }

        public abstract DriversLogStatus Status { get; }

        internal DateTime? InternalDate
        {
            get
            {
                DateTime? date = null;

                // A Status value outside the three cases falls through and leaves date as null.
                switch (Status)
                {
                    case DriversLogStatus.New:
                        date = ((NewDriversLog)this).Date;
                        break;
                    case DriversLogStatus.Final:
                        date = ((FinalDriversLog)this).Date;
                        break;
                    case DriversLogStatus.InProgress:
                        date = ((InProgressDriversLog)this).Date;
                        break;
                }
                return date;
            }
        }

        internal User InternalUser
        {
            get
            {
                User user = null;

                // Same dispatch as InternalDate; an unmatched Status returns a null user.
                switch (Status)
                {
                    case DriversLogStatus.New:
                        user = ((NewDriversLog)this).User;
                        break;
                    case DriversLogStatus.Final:
                        user = ((FinalDriversLog)this).User;
                        break;
                    case DriversLogStatus.InProgress:
                        user = ((InProgressDriversLog)this).User;
                        break;
                }

                return user;
                
            }
        }

        /// <summary>
        /// This id is nullable. FinalDriversLog passes its CB_ID here, and the internal setter lets
        /// code in this assembly assign it later.
        /// </summary>
        internal int? InternalDriversLogId { get; set; }
    }
}
