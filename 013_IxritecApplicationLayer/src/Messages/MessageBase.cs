/*
 * Common base for received, sent and draft messages, wrapping a business-layer message and
 * exposing its fields, its body as HTML or plain text, and its sender. Create is the factory that
 * picks the concrete subclass from the business-layer type. Equals identifies messages by internal
 * id when both have one. Each instance creates its own MessagesRepository for body conversion.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Users;
using BlMessage = Ixritec.BusinessLayer.Messages;

namespace Ixritec.ApplicationLayer.Messages
{
    public abstract class MessageBase
    {
        private readonly BlMessage.IMessage _iMessage;

        internal MessageBase(BlMessage.IMessage message)
        {
            _iMessage = message;

            MessagesRepository = new MessagesRepository();
        }

        internal BlMessage.IMessage BlMessage { get { return _iMessage; } }

        internal MessagesRepository MessagesRepository { get; private set; }

        /// <summary>
        /// Conversion is delegated to the repository on every read; nothing is cached.
        /// </summary>
        public string BodyAsHtml { get { return MessagesRepository.WrapWithHtml(_iMessage.Body); } }

        public string BodyAsPlainText { get { return MessagesRepository.HtmlToText(_iMessage.Body); } }

        public int? MessageInternalId { get { return _iMessage.MessageInternalId; } }

        public string Id { get { return _iMessage.Id; } }

        public string Subject { get { return _iMessage.Subject; } }

        public bool IsHighPriority { get { return _iMessage.IsHighPriority; } }

        /// <summary>
        /// The business-layer type is converted to the application-layer MessageType by numeric
        /// value.
        /// </summary>
        public MessageType Type { get { return (MessageType)_iMessage.Type; } }

        public async Task<User> GetSenderAsync()
        {
            User result = null;
            // Sender is read on the custom scheduler; the result stays null when the message has
            // no sender.
            await CustomTaskScheduler.Schedule(() => {
                if (_iMessage.Sender != null)
                {
                    result = new User(_iMessage.Sender);
                }
            });

            return result;
        }

        /// <summary>
        /// obj must be a non-null MessageBase. When both messages carry an internal id, the ids
        /// decide, so ids 7 and 7 are equal even for different wrapper instances. If either id is
        /// missing, the result falls back to reference equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            var sentMessage = (MessageBase)obj;
            var equals = base.Equals(obj);

            if (sentMessage._iMessage.MessageInternalId.HasValue)
            {
                if (_iMessage.MessageInternalId.HasValue)
                {
                    equals = _iMessage.MessageInternalId.Value == sentMessage._iMessage.MessageInternalId.Value;
                }
            }
            return equals;
        }

        internal static MessageBase Create(BlMessage.IMessage message)
        {
            MessageBase result;

            if (message.Type == BusinessLayer.Messages.MessageType.ReceivedMessage)
            {
                result = new ReceivedMessage((BlMessage.ReceivedMessage)message);;
            }
            else if (message.Type == BusinessLayer.Messages.MessageType.SentMessage)
            {
                result = new SentMessage((BlMessage.SentMessage)message);
            }
            else if (message.Type == BusinessLayer.Messages.MessageType.MessageDraft)
            {
                result = new MessageDraft((BlMessage.MessageDraft)message);
            }
            else
            {
                // Any other business-layer message type is rejected with an exception.
                throw new Exception("Invalid message type");
            }

            return result;
        }
    }
}
