/*
 * Carries one notice and the kind of change made to it, handed to subscribers when a notice
 * collection changes.
 */
using System;

namespace Ixritec.ApplicationLayer.Notices.Data
{
    public class NoticeCollectionChangedEventArgs
    {
        internal NoticeCollectionChangedEventArgs(Notice notice, NoticeCollectionAction action)
        {
            Notice = notice;
            Action = action;
        }

        public Notice Notice { get; }
        public NoticeCollectionAction Action { get; }
    }
}
