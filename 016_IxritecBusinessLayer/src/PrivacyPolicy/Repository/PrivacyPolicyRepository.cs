/*
 * Inserts one privacy policy confirmation row. The id comes from a DatabaseIdGenerator tied to the
 * given device, and the timestamp comes from CurrentDateTime at the moment of the insert.
 */
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Devices;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.Users;


namespace Ixritec.BusinessLayer.PrivacyPolicy.Repository
{
    internal class PrivacyPolicyRepository
    {
        #region Statements

        private const string InsertPrivacyPolicyConfirmationStatement =
              @"
         insert into PrivacyPolicyConfirmation( 
            PPC_ID,
            USR_ID, 
            CUS_ID,
            PPC_Confirmed)
         values(
            @ppcId,
            @usrId,
            @cusId,
            @ppcConfirmedDatetime)";
        #endregion

        #region Infrastructure

        /// <summary>
        /// user or customerContact may be null: ?. then binds a null parameter, which stores NULL
        /// in USR_ID or CUS_ID. A row with only a user, or only a contact, is the kind the
        /// collection's user or customer scope can find.
        /// </summary>
        internal void Insert(User user, CustomerContact customerContact, Device device)
        {
            var databaseIdGenerator = new DatabaseIdGenerator(device);

            // The id is generated for this table and device before the insert and stored as
            // PPC_ID.
            var generatedInternalId = databaseIdGenerator.GenerateTabId(DatabaseTable.PrivacyPolicyConfirmation);

            DatabaseContext.Current.Database.ExecuteNonQuery(
               InsertPrivacyPolicyConfirmationStatement,
               true,
               new DbIntParameter("ppcId", generatedInternalId),
               new DbIntParameter("usrId", user?.UserInternalId),
               new DbIntParameter("cusId", customerContact?.ContactInternalId),
               new DbDateTimeParameter("ppcConfirmedDatetime", CurrentDateTime.Instance.Get()));
        }

        #endregion
    }
}
