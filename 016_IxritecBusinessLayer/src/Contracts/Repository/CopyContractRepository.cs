/*
 * Duplicates a stored contract as a new draft inside one transaction. A new id is generated, the
 * Contract row is copied with a Draft status and the calling user as creator, and the participant
 * links are copied under the new id. Optionally, the form answer is copied as a draft for the new
 * contract. The caller gets a ContractDraft for the new id.
 */
using System.ComponentModel.DataAnnotations;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Forms;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Contracts.Repository
{
   internal class CopyContractRepository
   {
      /// <summary>
      /// Copies the contract row in one insert-select. The document columns are not listed, so the
      /// copy leaves them to the table's defaults. Attachments are not copied by this class.
      /// </summary>
      private const string CopyContractStatement = @"
         insert into Contract(
            CNT_ID, 
            CNT_RealID, 
            CNT_Description, 
            CNT_Status, 
            CNT_ValidFrom, 
            CNT_ValidTill, 
            CNT_MainCustomer, 
            CNT_Creator, 
            CT_ID, 
            CTL_ID, 
            CNT_Note)
         select 
            @newCntId, 
            CNT_RealID, 
            CNT_Description, 
            @status, 
            CNT_ValidFrom, 
            CNT_ValidTill, 
            CNT_MainCustomer, 
            @userId, 
            CT_ID, 
            CTL_ID, 
            CNT_Note
         from Contract
         where Contract.CNT_ID = @cntId";

      /// <summary>
      /// Copies every participant link of the source contract to the new id; zero links copy
      /// nothing.
      /// </summary>
      private const string CopyContractCustomerStatement = @"
         insert into ContractCustomer(
            CNT_ID, 
            CUS_ID)
         select
            @newCntId, 
            CUS_ID
         from ContractCustomer
         where ContractCustomer.CNT_ID = @cntId";

      internal ContractDraft Copy(User user, CustomerActivity activity, Customer customer, int contractInternalId, FormAnswer formAnswer)
      {
         // Declared outside the transaction so the id assigned inside it can be read once the
         // transaction returns.
         int? newContractDraftInternalId = null;
         ContractStatusToDbValueConverter contractStatusToDbValueConverter = new ContractStatusToDbValueConverter();
         DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
         {
            DatabaseIdGenerator idGenerator = new DatabaseIdGenerator(user.Device);
            newContractDraftInternalId = idGenerator.GenerateTabId(DatabaseTable.Contract);

            DatabaseContext.Current.Database.ExecuteNonQuery(CopyContractStatement, false,
                  new DbIntParameter("newCntId", newContractDraftInternalId),
                  new DbStringParameter("status", contractStatusToDbValueConverter.Convert(ContractStatus.Draft)),
                  new DbIntParameter("userId", user.UserInternalId),
                  new DbIntParameter("cntId", contractInternalId));

            DatabaseContext.Current.Database.ExecuteNonQuery(CopyContractCustomerStatement, false,
                   new DbIntParameter("newCntId", newContractDraftInternalId),
                   new DbIntParameter("cntId", contractInternalId));

            if (formAnswer != null)
            {
               formAnswer.CopyAsDraftDb(user, activity, customer, newContractDraftInternalId);
            }
         });

         // If no id was ever assigned, null is returned instead of a draft.
         if (!newContractDraftInternalId.HasValue)
         {
            return null;
         }
         return new ContractDraft(newContractDraftInternalId.Value);
      }
   }
}
