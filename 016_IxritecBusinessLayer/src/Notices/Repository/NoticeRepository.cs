/*
 * Persists notices and their per-user read flags with hand-written SQL against the Notice,
 * NoticeRecipient, NoticeAttachment and NoticeReadStatus tables. Save inserts or updates the
 * notice and then applies the attachment changes recorded on it, all in one transaction that
 * restores a null id if a new notice fails. Delete removes the dependent rows of a notice before
 * the notice itself. Read stores the read flag for the notice's customer and user, inserting the
 * row the first time and updating it afterwards.
 */
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;

namespace Ixritec.BusinessLayer.Notices.Repository
{
   internal class NoticeRepository
   {
      /// <summary>
      /// Matches the status row for one notice, customer and user; a returned row sends Read to the
      /// update, and no row sends it to the insert.
      /// </summary>
      private const string ExistsNoticeReadStatement = @"
         select 1
           from NoticeReadStatus
          where NoticeReadStatus.NTC_ID = @noticeId
            and NoticeReadStatus.CUS_ID = @customerId 
            and NoticeReadStatus.USR_ID = @userId";
      private const string InsertNoticeReadStatement = @"
         insert into NoticeReadStatus(
            NTC_ID, 
            CUS_ID, 
            USR_ID, 
            NS_Read)
         values (
            @noticeId,
            @customerId,
            @userId,
            @read)";
      /// <summary>
      /// NA_StorageFileName receives the attachment's FileName and NA_Name receives its Name.
      /// </summary>
      private const string InsertNoticeAttachmentStatement = @"
         insert into NoticeAttachment(
            NTC_ID,
            NA_ID,
            NA_StorageFileName,
            NA_Name)
         values (
            @noticeId,
            @attachmentId,
            @attachment,
            @attachmentName)";
      /// <summary>
      /// Written only when a notice is first saved, for the notice's single customer; the update
      /// path leaves recipients untouched.
      /// </summary>
      private const string InsertNoticeRecipientStatement = @"
         insert into NoticeRecipient(
            NTC_ID,
            CUS_ID)
         values (
            @noticeId,
            @customerId)";
      private const string InsertNoticeStatement = @"
         insert into Notice(
            NTC_ID,
            ST_ID,
            NTC_RealID,
            NTC_Subject,
            NTC_Created,
            NTC_From,
            NTC_Till,
            NTC_Creator,
            NTC_Body)
         values (
            @noticeId,
            @salesTeamId,
            @realId,
            @subject,
            @created,
            @from,
            @till,
            @creator,
            @body)";
      private const string UpdateNoticeReadStatement = @"
         update NoticeReadStatus
            set NS_Read = @read
          where NTC_ID = @noticeId
            and CUS_ID = @customerId 
            and USR_ID = @userId";
      /// <summary>
      /// NTC_RealID, NTC_Created and NTC_Creator are absent here, so they keep the values written
      /// on insert.
      /// </summary>
      private const string UpdateNoticeStatement = @"
         update Notice
            set ST_ID = @salesTeamId,
                NTC_Subject = @subject,
                NTC_From = @from,
                NTC_Till = @till,
                NTC_Body = @body
          where NTC_ID = @noticeId";
      private const string DeleteNoticeReadStatement = @"
         delete
           from NoticeReadStatus
          where NTC_ID = @noticeId";
      private const string DeleteNoticeAttachmentsStatement = @"
         delete
           from NoticeAttachment
          where NTC_ID = @noticeId";
      /// <summary>
      /// Appended to DeleteNoticeAttachmentsStatement to narrow its where clause to a single
      /// attachment of the notice.
      /// </summary>
      private const string OnlyNoticeAttachmentStatement = @"
         and NA_ID = @attachmentId";
      private const string DeleteNoticeRecipientsStatement = @"
         delete
           from NoticeRecipient
          where NTC_ID = @noticeId";
      private const string DeleteNoticeStatement = @"
         delete
           from Notice
          where NTC_ID = @noticeId";

      /// <summary>
      /// Inserts a notice that has no internal id, or updates one that has it, then writes the
      /// attachment changes, all inside one database transaction.
      /// </summary>
      internal void Save(Notice notice)
      {
         var db = DatabaseContext.Current.Database;
         var idGenerator = new DatabaseIdGenerator(notice.User.Device);
         // Captured before the transaction because the body assigns NoticeInternalId; the rollback
         // callback relies on it to tell a new notice from an existing one.
         var isNew = notice.NoticeInternalId == null;
         db.ExecuteWithinTransaction(() =>
         {
            if (notice.NoticeInternalId == null)
            {
               // The id and creation time are set on the object before the insert, so the later
               // statements in this transaction can use them.
               notice.NoticeInternalId = idGenerator.GenerateTabId(DatabaseTable.Notice);
               notice.Created = Infrastructure.CurrentDateTime.Instance.Get();
               db.ExecuteNonQuery(InsertNoticeStatement, true,
                  new DbIntParameter("noticeId", notice.NoticeInternalId),
                  new DbIntParameter("salesTeamId", notice.SalesTeam.SalesTeamInternalId),
                  new DbStringParameter("realId", notice.Id),
                  new DbStringParameter("subject", notice.Subject),
                  new DbDateTimeParameter("created", notice.Created),
                  new DbDateTimeParameter("from", (System.DateTime?)null),
                  new DbDateTimeParameter("till", notice.ValidTill),
                  new DbIntParameter("creator", notice.Creator.UserInternalId),
                  new DbStringParameter("body", notice.Body));

               db.ExecuteNonQuery(InsertNoticeRecipientStatement, true,
                  new DbIntParameter("noticeId", notice.NoticeInternalId),
                  new DbIntParameter("customerId", notice.Customer.CustomerInternalId));
            }
            else
            {
               DatabaseContext.Current.Database.ExecuteNonQuery(UpdateNoticeStatement, true,
                  new DbIntParameter("noticeId", notice.NoticeInternalId),
                  new DbIntParameter("salesTeamId", notice.SalesTeam.SalesTeamInternalId),
                  new DbStringParameter("subject", notice.Subject),
                  new DbDateTimeParameter("from", notice.ValidFrom),
                  new DbDateTimeParameter("till", notice.ValidTill),
                  new DbStringParameter("body", notice.Body));
            }
            // Removals are applied before additions, and each one deletes a single attachment row
            // by notice id and attachment id.
            foreach (var a in notice.Attachments.RemovedAttachments)
            {
               DatabaseContext.Current.Database.ExecuteNonQuery(
                  DeleteNoticeAttachmentsStatement + OnlyNoticeAttachmentStatement, false,
                  new DbIntParameter("noticeId", notice.NoticeInternalId),
                  new DbIntParameter("attachmentId", a.NoticeAttachmentInternalId));
            }
            foreach (var a in notice.Attachments.AddedAttachments)
            {
               // Attachment ids come from the generator scoped to this notice's id, which is
               // non-null here because the insert branch has assigned it if needed.
               a.NoticeAttachmentInternalId = idGenerator.GenerateMaxPlusOneId(DatabaseTable.NoticeAttachment, new[] { notice.NoticeInternalId.Value });
               db.ExecuteNonQuery(InsertNoticeAttachmentStatement, true,
                  new DbIntParameter("noticeId", notice.NoticeInternalId),
                  new DbIntParameter("attachmentId", a.NoticeAttachmentInternalId),
                  new DbStringParameter("attachmentName", a.Name),
                  new DbStringParameter("attachment", a.FileName));
            }
            // Runs last in the body, so an exception from any earlier statement leaves the pending
            // added and removed lists in place for another attempt.
            notice.Attachments.ClearChanges();
         }, () =>
         {
            // On rollback a new notice gets its null id back, so the next Save takes the insert
            // path again instead of updating a row that was never committed.
            if (isNew)
               notice.NoticeInternalId = null;
         });
      }

      /// <summary>
      /// Deletes read statuses, attachments and recipients before the Notice row, in one
      /// transaction, so no dependent row is left referring to the removed NTC_ID.
      /// </summary>
      internal void Delete(Notice notice)
      {
         DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
         {
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteNoticeReadStatement, false,
               new DbIntParameter("noticeId", notice.NoticeInternalId));
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteNoticeAttachmentsStatement, false,
               new DbIntParameter("noticeId", notice.NoticeInternalId));
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteNoticeRecipientsStatement, false,
               new DbIntParameter("noticeId", notice.NoticeInternalId));
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteNoticeStatement, false,
               new DbIntParameter("noticeId", notice.NoticeInternalId));
         });
      }

      /// <summary>
      /// Stores the notice's Read flag for its customer and user by checking for an existing status
      /// row and then inserting or updating it. The check and the write are separate statements
      /// with no transaction around them.
      /// </summary>
      internal void Read(Notice notice)
      {
         bool alreadyExists;
         using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(ExistsNoticeReadStatement,
                                                                              true,
                                                                              new DbIntParameter("noticeId", notice.NoticeInternalId),
                                                                              new DbIntParameter("customerId", notice.Customer.CustomerInternalId),
                                                                              new DbIntParameter("userId", notice.User.UserInternalId)))
         {
            // A null row means no status exists yet for this notice, customer and user, which
            // marks the first read.
            alreadyExists = row != null;
         }
         if (!alreadyExists)
         {
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertNoticeReadStatement, true,
                                                             new DbIntParameter("noticeId", notice.NoticeInternalId),
                                                             new DbIntParameter("customerId", notice.Customer.CustomerInternalId),
                                                             new DbIntParameter("userId", notice.User.UserInternalId),
                                                             new DbBoolParamter("read", notice.Read));
         }
         else
         {
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateNoticeReadStatement, true,
                                                             new DbBoolParamter("read", notice.Read),
                                                             new DbIntParameter("noticeId", notice.NoticeInternalId),
                                                             new DbIntParameter("customerId", notice.Customer.CustomerInternalId),
                                                             new DbIntParameter("userId", notice.User.UserInternalId));
         }
      }
   }
}
