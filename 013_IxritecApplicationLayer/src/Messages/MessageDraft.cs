using Ixritec.ApplicationLayer.Users;

namespace Ixritec.ApplicationLayer.Messages
{
    /// <summary>
    /// Message that is being written and has not been sent yet.
    /// </summary>
    public class MessageDraft : MessageBase
    {
        private readonly BusinessLayer.Messages.MessageDraft _messageDraft;

        internal MessageDraft() : this(new BusinessLayer.Messages.MessageDraft())
        {
        }

        internal MessageDraft(BusinessLayer.Messages.MessageDraft messageDraft) : base(messageDraft)
        {
            _messageDraft = messageDraft;
        }

        internal void AddRecipient(User user)
        {
            _messageDraft.Recipients.Add(user.BlUser);
        }
    }
}
