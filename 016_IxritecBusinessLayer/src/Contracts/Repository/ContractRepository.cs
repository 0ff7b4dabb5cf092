/*
 * Writes contracts to the database and removes them, keeping the Contract row, its
 * ContractCustomer links, its ContractAttachment rows and the linked form answer in step. Save
 * chooses an insert or an update by whether the draft already has an internal id. It then applies
 * the draft's pending attachment removals and additions, rewrites the participant links, and saves
 * the form answer, all inside one transaction. Delete removes the child rows first, then the
 * contract row and its form answer, also in one transaction.
 */
using Ixritec.BusinessLayer.Forms;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Users;
using System.ComponentModel.DataAnnotations;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.BusinessLayer.Contracts.Repository
{
   /// <summary>
   /// Repository for saving and deleting contracts.
   /// </summary>
   internal class ContractRepository
   {
      /// <summary>
      /// Used only for a new contract; this is the only statement that sets the main customer and
      /// the creator.
      /// </summary>
      private const string InsertContractStatement = @"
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
            CNT_Note,
            CNT_Document_StorageFileName,
            CNT_DocumentName)
         values (
            @cntId,
            @id,
            @description,
            @status,
            @validFrom,
            @validTill,
            @customerId,
            @userId,
            @clId,
            @cltId,
            @note,
            @document,
            @documentName)";

      /// <summary>
      /// CNT_MainCustomer and CNT_Creator are not in the set list, so an update keeps the values
      /// written at insert time.
      /// </summary>
      private const string UpdateContractStatement = @"
         update Contract set            
            CNT_RealID = @id, 
            CNT_Description = @description, 
            CNT_Status = @status, 
            CNT_ValidFrom = @validFrom, 
            CNT_ValidTill = @validTill,  
            CT_ID = @clId, 
            CTL_ID = @cltId, 
            CNT_Note = @note,
            CNT_Document_StorageFileName = @document,
            CNT_DocumentName = @documentName
         where CNT_ID = @cntId";

      private const string DeleteContractStatement = @"
         delete from Contract
         where CNT_ID = @cntId";

      private const string InsertContractCustomerStatement = @"
         insert into ContractCustomer(
            CNT_ID, 
            CUS_ID)
         values (
            @cntId,
            @customerId)";

      /// <summary>
      /// Removes every participant link of one contract; Save runs it before re-inserting the
      /// current participants, so the table ends up matching the draft exactly.
      /// </summary>
      private const string DeleteContractCustomersStatement = @"
         delete from ContractCustomer
         where CNT_ID = @cntId";

      private const string DeleteContractAttachmentsStatement = @"
         delete from ContractAttachment
         where CNT_ID = @cntId";

      /// <summary>
      /// Appended to the attachment delete so that it removes one attachment rather than all of a
      /// contract's attachments.
      /// </summary>
      private const string OnlyContractAttachmentStatement = @"
         and CA_ID = @caId";

      /// <summary>
      /// The storage name goes into CA_StorageFileName and the user-facing name into CA_FileName.
      /// </summary>
      private const string InsertNoticeAttachmentStatement = @"
         insert into ContractAttachment(
            CNT_ID,
            CA_ID,
            CA_StorageFileName,
            CA_FileName)
         values (
            @cntId,
            @caId,
            @attachment,
            @attachmentName)";


      /// <summary>
      /// Saves a contract to the database with the given status
      /// </summary>
      internal FinalContract Save(User user, CustomerActivity activity, ContractDraft contractDraft, FormAnswer formAnswer, ContractStatus contractStatus)
      {
         FinalContract finalContract = null;
         // The status is stored as a string produced by this converter, not as the enum itself.
         ContractStatusToDbValueConverter contractStatusToDbValueConverter = new ContractStatusToDbValueConverter();
         DatabaseIdGenerator idGenerator = new DatabaseIdGenerator(user.Device);
         // Read before the transaction because the body assigns the id; the rollback handler uses
         // this to tell whether the id was created by this call.
         bool isNewContract = contractDraft.ContractDraftInternalId == null;
         DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
         {
            if (contractDraft.ContractDraftInternalId == null)
            {
               // A fresh id from the table's generator, used as the key of the row inserted next.
               contractDraft.ContractDraftInternalId = idGenerator.GenerateTabId(DatabaseTable.Contract);
               DatabaseContext.Current.Database.ExecuteNonQuery(InsertContractStatement, false,
                     new DbIntParameter("cntId", contractDraft.ContractDraftInternalId),
                     new DbStringParameter("id", contractDraft.Id),
                     new DbStringParameter("description", contractDraft.Description),
                     new DbStringParameter("status", contractStatusToDbValueConverter.Convert(contractStatus)),
                     new DbDateParameter("validFrom", contractDraft.ValidFrom),
                     new DbDateParameter("validTill", contractDraft.ValidTill),
                     new DbIntParameter("customerId", contractDraft.Customer.CustomerInternalId),
                     new DbIntParameter("userId", user.UserInternalId),
                     new DbIntParameter("clId", contractDraft.Type.ContractTypeInternalId),
                     new DbIntParameter("cltId", contractDraft.Language.ContractTypeLanguageInternalId),
                     new DbStringParameter("note", contractDraft.Note),
                     new DbStringParameter("document", contractDraft.ContractDocumentFileName),
                     new DbStringParameter("documentName", contractDraft.ContractDocumentName));
            }
            else
            {
               DatabaseContext.Current.Database.ExecuteNonQuery(UpdateContractStatement, false,
                     new DbStringParameter("id", contractDraft.Id),
                     new DbStringParameter("description", contractDraft.Description),
                     new DbStringParameter("status", contractStatusToDbValueConverter.Convert(contractStatus)),
                     new DbDateParameter("validFrom", contractDraft.ValidFrom),
                     new DbDateParameter("validTill", contractDraft.ValidTill),
                     new DbIntParameter("clId", contractDraft.Type.ContractTypeInternalId),
                     new DbIntParameter("cltId", contractDraft.Language.ContractTypeLanguageInternalId),
                     new DbStringParameter("note", contractDraft.Note),
                     new DbIntParameter("cntId", contractDraft.ContractDraftInternalId),
                     new DbStringParameter("document", contractDraft.ContractDocumentFileName),
                     new DbStringParameter("documentName", contractDraft.ContractDocumentName));
            }

            // Removals run before additions, each scoped to this contract and one attachment id.
            foreach (ContractAttachment ca in contractDraft.Attachments.RemovedAttachments)
            {
               DatabaseContext.Current.Database.ExecuteNonQuery(@"
         delete from ContractAttachment
         where CNT_ID = @cntId" + @"
         and CA_ID = @caId", false,
                     new DbIntParameter("cntId", contractDraft.ContractDraftInternalId),
                     new DbIntParameter("caId", ca.ContractAttachmentInternalId));
            }
            foreach (ContractAttachment ca in contractDraft.Attachments.AddedAttachments)
            {
               // Each new attachment gets its id here, and the id is written back onto the
               // attachment object.
               ca.ContractAttachmentInternalId = idGenerator.GenerateTabId(DatabaseTable.ContractAttachment);
               DatabaseContext.Current.Database.ExecuteNonQuery(InsertNoticeAttachmentStatement, true,
                     new DbIntParameter("cntId", contractDraft.ContractDraftInternalId),
                     new DbIntParameter("caId", ca.ContractAttachmentInternalId),
                     new DbStringParameter("attachmentName", ca.FileName),
                     new DbStringParameter("attachment", ca.BlobFileName));
            }


            // Participants are rewritten rather than diffed: all links are deleted, then the
            // current list is inserted.
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteContractCustomersStatement, false,
                  new DbIntParameter("cntId", contractDraft.ContractDraftInternalId));
            // The collection is loaded if needed, so the loop sees the full participant list.
            if (contractDraft.AdditionalParticipants.IsLoaded == false)
            {
               contractDraft.AdditionalParticipants.LoadItems();
            }
            // Tracks ids already inserted so a customer listed twice gets one row. For example,
            // participants 5, 7, 5 insert 5 and 7 only.
            List<int> additionalParticipantsInternalIds = new List<int>();
            foreach (Customer customer in contractDraft.AdditionalParticipants)
            {
               if (!additionalParticipantsInternalIds.Contains(customer.CustomerInternalId))
               {
                  DatabaseContext.Current.Database.ExecuteNonQuery(InsertContractCustomerStatement, false,
                     new DbIntParameter("cntId", contractDraft.ContractDraftInternalId),
                     new DbIntParameter("customerId", customer.CustomerInternalId));
                  additionalParticipantsInternalIds.Add(customer.CustomerInternalId);
               }
            }

            if (formAnswer != null)
            {
               // The draft flag passed on is true only when the contract is saved with the Draft
               // status. The id has a value here on both the insert and the update path.
               formAnswer.SaveAsContractAnswer(user, activity, contractDraft.Customer, contractStatus.Equals(ContractStatus.Draft), contractDraft.ContractDraftInternalId.Value);
            }
         }, () =>
         {
            // A rolled back insert leaves no row, so the contract is treated as new again.
            if (isNewContract)
            {
               contractDraft.ContractDraftInternalId = null;
            }
         });
         // The change lists are cleared only after the transaction has committed, so a repeat
         // save does not write the same changes again.
         contractDraft.Attachments.ClearChanges();
         // Only a Submitted save yields a FinalContract. Any other status, such as Draft, returns
         // null.
         if (contractStatus.Equals(ContractStatus.Submitted))
         {
            finalContract = new FinalContract(contractDraft.ContractDraftInternalId.Value);
         }
         return finalContract;
      }

      /// <summary>
      /// Removes a contract and everything hanging off it in one transaction. The draft must carry
      /// an internal id, since every statement filters on it.
      /// </summary>
      internal void Delete(ContractDraft contractDraft)
      {
         DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
         {
            // Participant and attachment rows are deleted before the contract row they refer to.
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteContractCustomersStatement, false,
                   new DbIntParameter("cntId", contractDraft.ContractDraftInternalId));
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteContractAttachmentsStatement, false,
                new DbIntParameter("cntId", contractDraft.ContractDraftInternalId));
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteContractStatement, false,
                   new DbIntParameter("cntId", contractDraft.ContractDraftInternalId));

            if (contractDraft.FormAnswer != null)
            {
               // The form answer's delete permission is switched on just for this call and
               // switched off again afterwards.
               contractDraft.FormAnswer.AllowedDelete = true;
               contractDraft.FormAnswer.Delete();
               contractDraft.FormAnswer.AllowedDelete = false;
            }
         });
      }
   }
}
