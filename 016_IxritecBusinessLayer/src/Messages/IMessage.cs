/*
 * Read-only view of a message: two identifiers, sender, subject and body, a priority flag and its
 * draft, received or sent type.
 */
using System;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Messages
{
    public interface IMessage
    {
        Int32? MessageInternalId { get; }
        String Id { get; }

        User Sender { get; }

        String Subject { get; }
        String Body { get; }
        Boolean IsHighPriority { get; }
        MessageType Type { get; }
    }
}
