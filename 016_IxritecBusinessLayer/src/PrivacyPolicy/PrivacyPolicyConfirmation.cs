/*
 * Business object for one privacy policy confirmation, which links an optional user and an
 * optional customer to the moment of confirmation. The int constructor reads one row by id, then
 * FillFieldsFromDataReader maps its columns onto the properties. The user/customer constructor
 * creates an object that is not yet stored, with no id, and whose date is left at the DateTime
 * default.
 */
using System;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.PrivacyPolicy
{
    public class PrivacyPolicyConfirmation
    {
        #region Statements

        /// <summary>
        /// The column aliases here must match the names read in FillFieldsFromDataReader.
        /// </summary>
        private const string PrivacyPolicyConfirmationStatement =
              @"
         select PrivacyPolicyConfirmation.PPC_ID as PrivacyPolicyConfirmationInternalId,
                PrivacyPolicyConfirmation.USR_ID as UserId,
                PrivacyPolicyConfirmation.CUS_ID as CustomerId,
                PrivacyPolicyConfirmation.PPC_Confirmed as ConfirmationDate
           from PrivacyPolicyConfirmation
          where PrivacyPolicyConfirmation.PPC_ID = @ppcId";

        #endregion

        #region Infrastructure

        internal PrivacyPolicyConfirmation(int internalId)
        {
            // The using block disposes the row once the fields have been copied.
            using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
               PrivacyPolicyConfirmationStatement,
               true,
               new DbIntParameter("ppcId", internalId)))
            {
                // No row for this id leads to RecordNotFoundException, so a loaded object always
                // has its fields filled.
                if (dataReaderRow == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(dataReaderRow);
            }
        }

        /// <summary>
        /// Leaves PrivacyPolicyConfirmationInternalId null and ConfirmedDate at default(DateTime).
        /// </summary>
        internal PrivacyPolicyConfirmation(User user, Customer customer)
        {
            Customer = customer;
            User = user;
        }

        /// <summary>
        /// Null for objects built from a user and customer. Loaded objects hold the column value,
        /// or 0 if that value is null.
        /// </summary>
        public int? PrivacyPolicyConfirmationInternalId { get; internal set; }

        public DateTime ConfirmedDate { get; internal set; }

        public Customer Customer { get; internal set; }

        public User User { get; internal set; }

        #endregion

        #region Utilities

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // A null id column becomes 0, not null.
            PrivacyPolicyConfirmationInternalId = dataReaderRow.GetIntValue("PrivacyPolicyConfirmationInternalId") ?? 0;

            var userInternalId = dataReaderRow.GetIntValue("UserId");

            // The user is set only when the id is present and User.CheckIfExists accepts it. An id
            // it rejects also leaves User null.
            User = userInternalId != null && User.CheckIfExists(userInternalId.Value)
                       ? new User(userInternalId.Value)
                       : null;

            var customerInternalId = dataReaderRow.GetIntValue("CustomerId");

            // Unlike User, there is no existence check here: any non-null id is passed straight to
            // new Customer.
            Customer = customerInternalId != null
                ? new Customer(customerInternalId.Value)
                : null;

            // A null date becomes default(DateTime), which is DateTime.MinValue.
            ConfirmedDate = dataReaderRow.GetDateTimeValue("ConfirmationDate") ?? default(DateTime);
        }

        #endregion
    }
}
