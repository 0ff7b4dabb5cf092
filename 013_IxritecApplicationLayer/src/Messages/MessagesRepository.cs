/*
 * Application-layer helpers over business-layer messages: gathering a message's participants,
 * stripping reply prefixes from subjects, reading the sent date and internal id, and converting
 * bodies between plain text and a small HTML document. Each method that depends on the message
 * type checks for ReceivedMessage and casts every other message to SentMessage. WrapWithHtml and
 * HtmlToText work as a pair: HtmlToText reads back the entities, space pattern and " <br> "
 * markers that WrapWithHtml writes. The class keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.Messages;

namespace Ixritec.ApplicationLayer.Messages
{
    internal class MessagesRepository
    {
        /// <summary>
        /// Builds the participant list from the loaded recipients and then adds the sender, so each
        /// participant appears once, matched by UserInternalId.
        /// </summary>
        internal List<User> GetParticipiants(IMessage message)
        {
            List<User> users;

            if (message.Type == BusinessLayer.Messages.MessageType.ReceivedMessage)
            {
                var receivedMessage = (Ixritec.BusinessLayer.Messages.ReceivedMessage) message;

                var messageRecipients = receivedMessage.Recipients;
                // Recipients are loaded before being enumerated, so the Select below sees the
                // stored items.
                messageRecipients.LoadItems();

                users = messageRecipients.Select(x => new User(x)).ToList();

                // The sender is added only when present and not already a recipient. For example,
                // with recipients A and B, sender A gives [A, B], sender C gives [A, B, C], and a
                // null sender gives [A, B].
                if (receivedMessage.Sender != null && users.All(x => x.UserInternalId != receivedMessage.Sender.UserInternalId))
                {
                    users.Add(new User(receivedMessage.Sender));
                }
            }
            else
            {
                var sentMessage = (Ixritec.BusinessLayer.Messages.SentMessage) message;

                var messageRecipients = sentMessage.Recipients;
                messageRecipients.LoadItems();

                users = messageRecipients.Select(x => new User(x)).ToList();

                // The same check by UserInternalId keeps a sender who is also a recipient from
                // being listed twice.
                if (users.All(x => x.UserInternalId != sentMessage.Sender.UserInternalId))
                {
                    users.Add(new User(sentMessage.Sender));
                }
            }

            return users;
        }

        internal string GetPlainSubject(MessageBase messageBase)
        {
            string subject = messageBase.Subject;

            // Repeated "Re: " prefixes are removed one at a time with an ordinal, case-sensitive
            // match. For example, "Re: Re: Hi" becomes "Hi", while "RE: Hi" is left as it is. The
            // Length > 4 test leaves a subject of exactly "Re: " unchanged, so the result is never
            // emptied by this loop.
            while (subject.Length > 4 && subject.StartsWith("Re: ", StringComparison.Ordinal))
            {
                subject = subject.Substring(4);
            }

            return subject;
        }

        internal DateTime GetMessageDateSent(IMessage message)
        {
            DateTime dateSent;

            if (message.Type == BusinessLayer.Messages.MessageType.ReceivedMessage)
            {
                dateSent = ((Ixritec.BusinessLayer.Messages.ReceivedMessage) message).DateSent;
            }
            else
            {
                dateSent = ((Ixritec.BusinessLayer.Messages.SentMessage) message).DateSent;
            }

            return dateSent;
        }

        internal string WrapWithHtml(string messageBody)
        {
            // A null, empty or whitespace-only body yields null and skips the conversion below.
            string outputMessage = null;
            if (!string.IsNullOrWhiteSpace(messageBody))
            {
                outputMessage = messageBody;
            }

            // A body that already starts with "<html>" is returned as it is, so calling this twice
            // does not wrap the text twice.
            if (outputMessage != null && !outputMessage.StartsWith("<html>"))
            {
                // "&" is escaped first so that the entities added by the later replacements are
                // not escaped again. For example, "<" ends up as "&lt;" and not "&amp;lt;".
                outputMessage = messageBody.Replace("&", "&amp;");
                outputMessage = outputMessage.Replace("\"", "&quot;");
                // Each pair of spaces becomes " &nbsp;", so "a    b" keeps its run of spaces when
                // rendered. HtmlToText reverses exactly this pattern.
                outputMessage = outputMessage.Replace("  ", " &nbsp;");
                outputMessage = outputMessage.Replace("<", "&lt;");
                outputMessage = outputMessage.Replace(">", "&gt;");
                outputMessage = outputMessage.Replace("%", "&#37;");
                outputMessage = outputMessage.Replace("'", "&#39;");
                // "\r\n" and "\n\r" are replaced before the lone "\n" and "\r", so one
                // two-character break becomes one " <br> " and not two.
                outputMessage = outputMessage.Replace("\r\n", " <br> ");
                outputMessage = outputMessage.Replace("\n\r", " <br> ");
                outputMessage = outputMessage.Replace("\n", " <br> ");
                outputMessage = outputMessage.Replace("\r", " <br> ");
                // The wrapper begins with "<html>", which is the marker that HtmlToText checks
                // for.
                outputMessage = "<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"></head><body><div>" + outputMessage + "</div></body></html>";
            }

            return outputMessage;
        }

        internal string HtmlToText(string messageBody)
        {
            string returnMessageBody = messageBody;
            // Null and bodies that don't start with "<html>" come back unchanged.
            if (messageBody != null && messageBody.StartsWith("<html>"))
            {
                // Breaks are turned into newlines before tags are stripped, because the tag
                // pattern would otherwise delete them. The surrounding spaces are part of the
                // match, so a line written as "a\nb" reads back as "a" + NewLine + "b".
                var lineBreaks = new Regex(" <br> ", RegexOptions.IgnoreCase);
                returnMessageBody = lineBreaks.Replace(messageBody, Environment.NewLine);

                // Removes every tag, including the html, head, meta, body and div wrapper, and
                // leaves the text between them.
                var tags = new Regex("<[^>]+>", RegexOptions.IgnoreCase);
                returnMessageBody = tags.Replace(returnMessageBody, string.Empty);

                // Entities are decoded only after tags are removed, so a decoded "&lt;" cannot be
                // mistaken for a tag.
                returnMessageBody = returnMessageBody.Replace("&amp;", "&");
                returnMessageBody = returnMessageBody.Replace("&quot;", "\"");
                returnMessageBody = returnMessageBody.Replace(" &nbsp;", "  ");
                returnMessageBody = returnMessageBody.Replace("&lt;", "<");
                returnMessageBody = returnMessageBody.Replace("&gt;", ">");
                returnMessageBody = returnMessageBody.Replace("&#37;", "%");
                returnMessageBody = returnMessageBody.Replace("&#39;", "'");
            }

            return returnMessageBody;
        }

        internal int GetMessageInternalId(IMessage message)
        {
            int messageInternalId;

            if (message.Type == BusinessLayer.Messages.MessageType.ReceivedMessage)
            {
                // MessageInternalId is nullable, so the message must already have an id; .Value on
                // an empty nullable throws InvalidOperationException.
                messageInternalId = ((Ixritec.BusinessLayer.Messages.ReceivedMessage) message).MessageInternalId.Value;
            }
            else
            {
                messageInternalId = ((Ixritec.BusinessLayer.Messages.SentMessage) message).MessageInternalId.Value;
            }

            return messageInternalId;
        }
    }
}
