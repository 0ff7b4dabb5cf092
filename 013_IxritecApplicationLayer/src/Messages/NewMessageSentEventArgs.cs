/*
 * Event data that carries the MessageBase reported as newly sent.
 */
using System;

namespace Ixritec.ApplicationLayer.Messages
{
    public class NewMessageSentEventArgs : EventArgs
    {
        internal NewMessageSentEventArgs(MessageBase messageBase)
        {
            NewMessage = messageBase;
        }

        public MessageBase NewMessage { get; private set; }
    }
}
