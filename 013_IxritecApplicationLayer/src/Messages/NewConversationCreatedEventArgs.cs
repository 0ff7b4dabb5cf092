/*
 * Event data that carries the MessageConversation reported as newly created.
 */
using System;

namespace Ixritec.ApplicationLayer.Messages
{
    public class NewConversationCreatedEventArgs : EventArgs
    {
        internal NewConversationCreatedEventArgs(MessageConversation conversation)
        {
            Conversation = conversation;
        }

        public MessageConversation Conversation { get; private set; }
    }
}
