using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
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

        public new string Subject { get { return _messageDraft.Subject; } set { _messageDraft.Subject = value; } }

        public string Body { get { return _messageDraft.Body; } set { _messageDraft.Body = value; } }

        public void AddRecipient(User user)
        {
            _messageDraft.Recipients.Add(user.BlUser);
        }

        /// <summary>
        /// The business layer refuses a draft without subject, sender or recipient with an
        /// InvalidOperationException.
        /// </summary>
        public virtual async Task<SentMessage> SendAsync()
        {
            SentMessage result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                result = new SentMessage(_messageDraft.Send());
            });

            return result;
        }
    }
}
