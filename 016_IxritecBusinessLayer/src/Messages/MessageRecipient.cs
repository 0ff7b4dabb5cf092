/*
 * A user viewed as a recipient of one message, with a flag for whether they have read it. The base
 * constructor loads the user by id. Then the MessageRecipient row for that message and user is
 * read, and RecordNotFoundException is thrown if the user is not a recipient.
 */
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Messages
{
    public class MessageRecipient : User
    {
        private const string ReadMessageStatement = @"
         select MessageRecipient.MR_Read as ReadMessage      
           from MessageRecipient
          where MessageRecipient.MSG_ID = @messageId
            and MessageRecipient.USR_ID = @userId";

        internal MessageRecipient(IMessage message, int userInternalId) : base(userInternalId)
        {
            using (var messageRecipient = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                ReadMessageStatement,
                true,
                new DbIntParameter("messageId", message.MessageInternalId),
                new DbIntParameter("userId", userInternalId)))
            {
                if (messageRecipient == null)
                    throw new RecordNotFoundException();

                FillFieldsFromDataReader(messageRecipient);
            }
        }

        public bool ReadMessage { get; private set; }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // GetBoolValue returns a nullable bool here, so a NULL MR_Read makes .Value throw
            // InvalidOperationException.
            ReadMessage = dataReaderRow.GetBoolValue("ReadMessage").Value;
        }
    }
}
