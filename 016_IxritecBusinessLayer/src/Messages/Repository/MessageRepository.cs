/*
 * Stores outgoing messages and updates their read flags. Send writes the message, a
 * TemporarySentMessages entry, its attachments and one unread row per recipient inside one
 * transaction, using an id generated for the sender's device. It then returns a SentMessage for
 * that id. Reply builds an unsaved draft addressed to the original sender, and Read changes one
 * recipient's flag.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;

namespace Ixritec.BusinessLayer.Messages.Repository
{
   internal class MessageRepository
   {
      #region Statements

      private const string InsertMessageStatement = @"
         insert into Message(
            MSG_ID, 
            MSG_RealID, 
            MSG_Subject, 
            MSG_HighPriority, 
            MSG_Created, 
            MSG_Till, 
            MSG_Creator, 
            MSG_Body)
         values (
            @messageId,
            @realId,
            @subject,
            @priority,
            @created,
            @till,
            @creator,
            @body)";

      private const string InsertTemporarySentMessageStatement = @"
         insert into TemporarySentMessages(
            MSG_ID)
         values (
            @messageId)";

      private const string InsertMessageAttachmentStatement = @"
         insert into MessageAttachment(
            MSG_ID, 
            MSGA_ID,
            MSGA_Name, 
            MSGA_StorageFileName)
         values (
            @messageId,
            @messageAttachmentId,
            @name,
            @file)";

      private const string InsertMessageRecipientStatement = @"
         insert into MessageRecipient(
            MSG_ID, 
            USR_ID, 
            MR_Read)
         values (
            @messageId,
            @userId,
            @read)";

      private const string UpdateMessageRecipientStatement = @"
         update MessageRecipient
            set MR_Read = @read
          where MSG_ID = @messageId
            and USR_ID = @userId";

      private const string PrefixReplySubject = "Re: ";

      #endregion

      #region Methods

      internal SentMessage Send(MessageDraft messageDraft)
      {
         var database = DatabaseContext.Current.Database;
         // All inserts for one message run inside a single ExecuteWithinTransaction call.
         database.ExecuteWithinTransaction(() =>
         {
            var idGenerator = new DatabaseIdGenerator(messageDraft.Sender.Device);
            // The generated id is written back into the draft so the later inserts and the
            // returned SentMessage use it.
            messageDraft.MessageInternalId = idGenerator.GenerateTabId(DatabaseTable.Message);

            var messageDurationInDays = messageDraft.Sender.Configuration.DefaultMessageDurationInDays;
            // Expiry is the current time plus the sender's default duration: with 7 days, a
            // message sent at 10:00 on the 1st expires at 10:00 on the 8th.
            var till = CurrentDateTime.Instance.Get() + new TimeSpan(messageDurationInDays, 0, 0, 0);

            database.ExecuteNonQuery(InsertMessageStatement, true,
               new DbIntParameter("messageId", messageDraft.MessageInternalId),
               new DbStringParameter("realId", messageDraft.Id, true),
               new DbStringParameter("subject", messageDraft.Subject, true),
               new DbBoolParamter("priority", messageDraft.IsHighPriority),
               new DbDateTimeParameter("created", CurrentDateTime.Instance.Get()),
               new DbDateTimeParameter("till", till),
               new DbIntParameter("creator", messageDraft.Sender.UserInternalId),
               new DbStringParameter("body", messageDraft.Body, true));

            // Records the new message id in TemporarySentMessages, keyed only by that id.
            database.ExecuteNonQuery(InsertTemporarySentMessageStatement, true,
               new DbIntParameter("messageId", messageDraft.MessageInternalId));

            // Attachment ids are numbered per message from 1 in enumeration order, so three
            // attachments get 1, 2 and 3.
            var attachmentCount = 0;
            foreach (var attachment in messageDraft.Attachments)
            {
               attachmentCount++;

               database.ExecuteNonQuery(InsertMessageAttachmentStatement, true,
                  new DbIntParameter("messageId", messageDraft.MessageInternalId),
                  new DbIntParameter("messageAttachmentId", attachmentCount),
                  new DbStringParameter("name", attachment.Name, true),
                  new DbStringParameter("file", attachment.FileName, true));
            }

            // Each recipient gets a row with read set to false; a recipient listed twice is
            // inserted twice.
            foreach (var recipient in messageDraft.Recipients)
            {
               database.ExecuteNonQuery(InsertMessageRecipientStatement, true,
                  new DbIntParameter("messageId", messageDraft.MessageInternalId),
                  new DbIntParameter("userId", recipient.UserInternalId),
                  new DbBoolParamter("read", false));
            }
         });

         // GetValueOrDefault turns a missing id into 0.
         return new SentMessage(messageDraft.MessageInternalId.GetValueOrDefault());
      }

      /// <summary>
      /// The draft is not saved, and when the received message has no sender it has no recipients.
      /// </summary>
      internal MessageDraft Reply(ReceivedMessage receivedMessage, Users.User sender)
      {
         var messageDraft = new MessageDraft();

         if (receivedMessage.Sender != null)
         {
            messageDraft.Recipients.Add(receivedMessage.Sender);
         }

         messageDraft.Sender = sender;
         // The prefix is added every time, so replying to a subject of Re: Offer gives Re: Re:
         // Offer.
         messageDraft.Subject = PrefixReplySubject + receivedMessage.Subject;

         return messageDraft;
      }

      /// <summary>
      /// Sets the read flag for one message and user; when no recipient row matches, no row
      /// changes.
      /// </summary>
      internal void Read(int messageInternalId, int userInternalId, bool read)
      {
         var database = DatabaseContext.Current.Database;
         database.ExecuteNonQuery(UpdateMessageRecipientStatement, true,
            new DbBoolParamter("read", read),
            new DbIntParameter("messageId", messageInternalId),
            new DbIntParameter("userId", userInternalId));
      }

      #endregion
   }
}
