/*
 * Lists the cash registers that belong to one user and builds each one on demand as the matching
 * CashDesk subclass. The base collection is given the key column, the table and a user filter.
 * When an item is needed, Load reads the register's CR_PAY value and compares it, ignoring case,
 * with the database identifiers of the Cash and Document desk types.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.ReceivablePayments
{
    public class CashDeskCollection : BusinessObjectCollection<int, CashDesk>
    {
        private const string OnlyUserStatement =
        @" AND
         CashRegister.USR_ID = @userId";

        private const string GetCashDeskPayStatement =
        @"
         select CashRegister.CR_PAY as Pay
         from CashRegister
         where CashRegister.CR_ID = @crId";

        private readonly CashDeskTypeConverter _cashDeskTypeConverter;

        /// <summary>
        /// The user filter is appended to the base query as an extra AND condition, so only
        /// registers whose USR_ID equals this user are listed.
        /// </summary>
        internal CashDeskCollection(User user)
            : base("CR_ID", "CashRegister", OnlyUserStatement, new DbIntParameter("@userId", user.UserInternalId))
        {
            _cashDeskTypeConverter = new CashDeskTypeConverter();
        }

        public CashDesk GetCashDesk(int cashDeskInternalId)
        {
            return GetObjectByInternalId(cashDeskInternalId);
        }

        public CashDesk GetCashDeskAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        protected override CashDesk Load(int primaryKey)
        {
            var db = DatabaseContext.Current.Database;
            CashDesk cashDesk = null;
            var cashDeskTypeIdentifier = db.ExecuteScalar<string>(
                                                        GetCashDeskPayStatement,
                                                        true,
                                                        new DbIntParameter("@crId", primaryKey));

            // For example, a CR_PAY value matching the Document identifier yields a
            // CashDeskOfTypeCheque. A value that matches neither type, or a null value, leaves
            // cashDesk null, and null is returned.
            if (String.Compare(cashDeskTypeIdentifier,
                        _cashDeskTypeConverter.GetDbIdentifier(CashDeskType.Cash),
                        StringComparison.OrdinalIgnoreCase) == 0)
            {
                cashDesk = new CashDeskOfTypeCash(primaryKey);
            }
            else if (String.Compare(cashDeskTypeIdentifier,
                        _cashDeskTypeConverter.GetDbIdentifier(CashDeskType.Document),
                        StringComparison.OrdinalIgnoreCase) == 0)
            {
                cashDesk = new CashDeskOfTypeCheque(primaryKey);
            }

            return cashDesk;
        }
    }
}
