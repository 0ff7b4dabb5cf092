/*
 * Records state for one booking sheet definition in two tables: BookingSheetUsage holds a seen
 * flag per user and customer, and BookingSheetLog holds a no-sale reason per customer activity.
 * SetSeen and SaveNoSaleReason follow the same upsert pattern. Each runs a top-one existence
 * query, then either inserts a row whose new id comes from a DatabaseIdGenerator built from the
 * user's device, or updates the matching row. The parent definition supplies the BS_ID bound in
 * every statement. BookingSheetIsNewStatement is an SQL fragment that other queries can embed. It
 * yields the inverse of BSU_Seen for the given user and customer, and 1 when no usage row exists,
 * so a sheet counts as new until a row with BSU_Seen true is stored.
 */
namespace Ixritec.BusinessLayer.BookingSheets.Definition.Repository
{
    using System.Linq;
    using Ixritec.BusinessLayer.Codelists;
    using Ixritec.BusinessLayer.Customers;
    using Ixritec.BusinessLayer.Infrastructure;
    using Ixritec.BusinessLayer.Infrastructure.Database;
    using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
    using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
    using Ixritec.BusinessLayer.Users;

    /// <summary>
    /// Provides an access on physical database.
    /// </summary>
    internal class BookingSheetDefinitionRepository
    {
        /// <summary>
        /// Checks if the booking sheet is new.
        /// </summary>
        internal const string BookingSheetIsNewStatement =
        @"
         coalesce((select not BookingSheetUsage.BSU_Seen
                     from BookingSheetUsage
                    where BookingSheetUsage.BS_ID = BookingSheet.BS_ID
                      and BookingSheetUsage.USR_ID = @usrId
                      and BookingSheetUsage.CUS_ID = @customerId limit 1), 1)";

        /// <summary>
        /// The exists booking sheet is new statement.
        /// </summary>
        private const string ExistsBookingSheetIsNewStatement =
        @"
         select 1
           from BookingSheetUsage
          where BookingSheetUsage.BS_ID = @bsId
            and BookingSheetUsage.USR_ID = @usrId
            and BookingSheetUsage.CUS_ID = @customerId";

        /// <summary>
        /// The insert booking sheet is new statement.
        /// </summary>
        private const string InsertBookingSheetIsNewStatement =
        @"
         insert into BookingSheetUsage(
            BSU_ID, 
            BS_ID, 
            USR_ID, 
            CUS_ID, 
            BSU_Seen)
         values(
            @bsuId,
            @bsId,
            @usrId,
            @customerId,
            @seen)";

        /// <summary>
        /// The update booking sheet is new statement.
        /// </summary>
        private const string UpdateBookingSheetIsNewStatement =
        @"
         update BookingSheetUsage set 
            BSU_Seen = @seen
          where BS_ID = @bsId
            and USR_ID = @usrId
            and CUS_ID = @customerId";

        /// <summary>
        /// The exists booking sheet log statement.
        /// </summary>
        private const string ExistsBookingSheetLogStatement =
        @"
         select BookingSheetLog.BSL_ID as BookingSheetLogInternalId
           from BookingSheetLog
          where BookingSheetLog.BS_ID = @bsId
            and BookingSheetLog.CUS_ID = @cusId
            and BookingSheetLog.APP_ID = @appId";

        /// <summary>
        /// The update booking sheet log statement.
        /// </summary>
        private const string UpdateBookingSheetLogStatement =
        @"
         update BookingSheetLog set 
            BSL_CreatedBy = @bslCreatedBy,
            BSL_NoSaleReason = @bslNoSaleReason,
            BSL_NotSoldAt = @bslNotSoldAt
          where BSL_ID = @bslId
            and BS_ID = @bsId
            and CUS_ID = @cusId
            and APP_ID = @appId";

        /// <summary>
        /// The insert booking sheet log statement.
        /// </summary>
        private const string InsertBookingSheetLogStatement =
        @"
         insert into BookingSheetLog(
            BSL_ID, 
            BS_ID, 
            CUS_ID, 
            APP_ID, 
            BSL_CreatedBy,
            BSL_NoSaleReason,
            BSL_NotSoldAt)
         values(
            @bslId,
            @bsId,
            @cusId,
            @appId,
            @bslCreatedBy,
            @bslNoSaleReason,
            @bslNotSoldAt)";

        /// <summary>
        /// The parent booking sheet definition.
        /// </summary>
        private readonly BookingSheetDefinition bookingSheetDefinition;

        /// <summary>
        /// Initializes a new instance of the <see cref="BookingSheetDefinitionRepository"/> class.
        /// </summary>
        /// <param name="bookingSheetDefinition">
        /// The parent booking sheet definition.
        /// </param>
        internal BookingSheetDefinitionRepository(BookingSheetDefinition bookingSheetDefinition)
        {
            // Later methods read only this definition's BookingSheetDefinitionInternalId, which
            // they bind as bsId.
            this.bookingSheetDefinition = bookingSheetDefinition;
        }

        /// <summary>
        /// Saves an object into database.
        /// </summary>
        /// <param name="seen">
        /// The value indicating whether the booking sheet has been seen.
        /// </param>
        /// <param name="customer">
        /// The customer for which the save operation should be executed.
        /// </param>
        /// <param name="user">
        /// The user that is responsible for communication.
        /// </param>
        internal void SetSeen(
            bool seen,
            Customer customer,
            User user)
        {
            // The existence query matches on BS_ID, USR_ID and CUS_ID. Only whether a row comes
            // back matters; its single selected value is never read.
            using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                ExistsBookingSheetIsNewStatement,
                false,
                new DbIntParameter("bsId", this.bookingSheetDefinition.BookingSheetDefinitionInternalId),
                new DbIntParameter("usrId", user.UserInternalId),
                new DbIntParameter("customerId", customer.CustomerInternalId)))
            {
                // With no usage row for this sheet, user and customer, one is inserted. Any later
                // call for the same triple finds that row and takes the update branch, which
                // rewrites BSU_Seen only.
                if (row == null)
                {
                    // insert 
                    DatabaseIdGenerator generator = new DatabaseIdGenerator(user.Device);
                    // Each new BookingSheetUsage key is taken from the generator for that table.
                    // The generator is created with the user's device, so the key depends on that
                    // device as well as the table.
                    int bsuId = generator.GenerateTabId(DatabaseTable.BookingSheetUsage);

                    // The flag is stored exactly as passed. Inserting with seen false leaves
                    // BookingSheetIsNewStatement returning not false, which is true, the same
                    // answer as having no row at all.
                    DatabaseContext.Current.Database.ExecuteNonQuery(
                        InsertBookingSheetIsNewStatement,
                        false,
                        new DbIntParameter("bsuId", bsuId),
                        new DbIntParameter("bsId", this.bookingSheetDefinition.BookingSheetDefinitionInternalId),
                        new DbIntParameter("usrId", user.UserInternalId),
                        new DbIntParameter("customerId", customer.CustomerInternalId),
                        new DbBoolParamter("seen", seen));
                }
                else
                {
                    // update
                    DatabaseContext.Current.Database.ExecuteNonQuery(
                        UpdateBookingSheetIsNewStatement,
                        false,
                        new DbBoolParamter("seen", seen),
                        new DbIntParameter("bsId", this.bookingSheetDefinition.BookingSheetDefinitionInternalId),
                        new DbIntParameter("usrId", user.UserInternalId),
                        new DbIntParameter("customerId", customer.CustomerInternalId));
                }
            }
        }

        /// <summary>
        /// Saves the no sale reason.
        /// </summary>
        /// <param name="noSaleReason">The no sale reason.</param>
        /// <param name="user">The user.</param>
        /// <param name="customerActivity">The customer activity.</param>
        /// <returns>Created or updated instance of <see cref="BookingSheetLog"/>.</returns>
        internal BookingSheetLog SaveNoSaleReason(CodelistItem noSaleReason, User user, Activities.CustomerActivity customerActivity)
        {
            // Both branches below assign this variable, so the method never returns null once the
            // lookup query has completed.
            BookingSheetLog bookingSheetLog = null;
            // A log row is identified by sheet, the activity's customer and the activity id. The
            // user is not part of the lookup, so when a second user saves a reason for the same
            // activity, that user's id overwrites BSL_CreatedBy.
            using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                ExistsBookingSheetLogStatement,
                false,
                new DbIntParameter("bsId", this.bookingSheetDefinition.BookingSheetDefinitionInternalId),
                new DbIntParameter("cusId", customerActivity.Customer.CustomerInternalId),
                new DbIntParameter("appId", customerActivity.ActivityInternalId)))
            {
                // The current time is read once, before branching, so the insert and the update
                // stamp BSL_NotSoldAt from the same source.
                var today = CurrentDateTime.Instance.Get();
                // No log row exists for this sheet, customer and activity, so a new one is created
                // with every column filled.
                if (row == null)
                {
                    // insert 
                    DatabaseIdGenerator generator = new DatabaseIdGenerator(user.Device);
                    // The new BSL_ID comes from the device-based generator for the BookingSheetLog
                    // table, just as usage ids do in SetSeen.
                    int bookingSheetLogInternalId = generator.GenerateTabId(DatabaseTable.BookingSheetLog);

                    // The insert writes the creating user, the reason's CodelistItemInternalId and
                    // the timestamp next to the three identifying keys.
                    DatabaseContext.Current.Database.ExecuteNonQuery(
                        InsertBookingSheetLogStatement,
                        false,
                        new DbIntParameter("bslId", bookingSheetLogInternalId),
                        new DbIntParameter("bsId", this.bookingSheetDefinition.BookingSheetDefinitionInternalId),
                        new DbIntParameter("cusId", customerActivity.Customer.CustomerInternalId),
                        new DbIntParameter("appId", customerActivity.ActivityInternalId),
                        new DbIntParameter("bslCreatedBy", user.UserInternalId),
                        new DbIntParameter("bslNoSaleReason", noSaleReason.CodelistItemInternalId),
                        new DbDateTimeParameter("bslNotSoldAt", today));

                    // The returned object is built from the id just generated and the same user.
                    // This happens after the insert, so the row already exists when it is
                    // constructed.
                    bookingSheetLog = new BookingSheetLog(bookingSheetLogInternalId, user);
                }
                else
                {
                    // The existing row's key is read with .Value, which throws
                    // InvalidOperationException if the column comes back null. The update that
                    // follows filters on this BSL_ID plus the same sheet, customer and activity.
                    // It then replaces the creator, the reason and the not-sold time, so only the
                    // most recent save is kept.
                    int bookingSheetLogId = row.GetIntValue("BookingSheetLogInternalId").Value;

                    // update
                    DatabaseContext.Current.Database.ExecuteNonQuery(
                        UpdateBookingSheetLogStatement,
                        false,
                        new DbIntParameter("bslId", bookingSheetLogId),
                        new DbIntParameter("bsId", this.bookingSheetDefinition.BookingSheetDefinitionInternalId),
                        new DbIntParameter("cusId", customerActivity.Customer.CustomerInternalId),
                        new DbIntParameter("appId", customerActivity.ActivityInternalId),
                        new DbIntParameter("bslCreatedBy", user.UserInternalId),
                        new DbIntParameter("bslNoSaleReason", noSaleReason.CodelistItemInternalId),
                        new DbDateTimeParameter("bslNotSoldAt", today));

                    // The update branch returns the same type built from the found id. Callers get
                    // an equivalent object whether the row was just created or rewritten.
                    bookingSheetLog = new BookingSheetLog(bookingSheetLogId, user);
                }
            }

            // The reader row has already been disposed by the using block when the log object is
            // returned; only the id and user were taken from it.
            return bookingSheetLog;
        }
    }
}
