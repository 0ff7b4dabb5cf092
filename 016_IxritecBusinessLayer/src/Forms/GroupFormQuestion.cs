/*
 * Represents a group question. Its Description and expanded flag are parsed from AnswerFormat, and
 * its attachment collection is built on first use. It reports the Group type and counts visible
 * children through FormQuestionRepository. RemoveAnswer always throws, since the group holds no
 * answer of its own.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Forms
{
    public class GroupFormQuestion : FormQuestion
    {
        internal GroupFormQuestion(int formQuestionInternalId, FormAnswer formAnswer)
            : base(formQuestionInternalId, formAnswer)
        {
            // Example: for AnswerFormat x:"Title":"1", the first colon is at 1 and the last at 9.
            // Substring(3, 5) drops the surrounding quotes and gives Title. The tail after the
            // last colon is "1" in quotes, so the group starts expanded.
            var indexOfFirstColon = AnswerFormat.IndexOf(':');
            var indexOfLastColon = AnswerFormat.LastIndexOf(':');

            Description = AnswerFormat.Substring(indexOfFirstColon + 2, indexOfLastColon - indexOfFirstColon - 3);
            _isExpanded = AnswerFormat.Substring(indexOfLastColon + 1).Equals("\"1\"");

            // The attachment collection is created only when Attachments is first read, not during
            // construction.
            _attachments = new Lazy<FormQuestionAttachmentCollection>(() =>
            {
                return new FormQuestionAttachmentCollection(this);
            });
        }

        public string Description { get; }

        public bool IsExpanded => _isExpanded;

        public FormQuestionAttachmentCollection Attachments => _attachments.Value;

        public override FormQuestionType Type => FormQuestionType.Group;

        public int VisibleChildrenCount => FormQuestionRepository.GetVisibleChildrenCount(this);

        internal override void RemoveAnswer(bool allowedEventsChanged)
        {
            throw new InvalidOperationException();
        }

        private readonly Lazy<FormQuestionAttachmentCollection> _attachments;
        private bool _isExpanded;
    }
}
