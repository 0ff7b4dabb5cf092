/*
 * Wraps a business-layer distribution list for the application layer, exposing its ids and a
 * search string, and builds a message draft addressed to every member. Subclasses supply Type and
 * the regex text. GetMessageDraftAsync relies on Type matching the concrete subclass, because it
 * casts this to GlobalDistributionList or PersonalDistributionList to read the members.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.RegexFilters;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using BlDistributionLists = Ixritec.BusinessLayer.DistributionLists;
using Ixritec.ApplicationLayer.Users;

namespace Ixritec.ApplicationLayer.Messages
{
    public abstract class DistributionList : IRegexSearchable
    {
        private readonly BlDistributionLists.DistributionList _distributionList;

        public abstract DistributionListType Type { get; }

        public string Id { get { return _distributionList.Id; } }

        internal int? DistributionListInternalId { get { return _distributionList.DistributionListInternalId; } }

        protected DistributionList(BlDistributionLists.DistributionList distributionList)
        {
            _distributionList = distributionList;
        }

        /// <summary>
        /// Text that regex searches match against; IRegexSearchable exposes it through
        /// GetSearchableString.
        /// </summary>
        protected abstract string GetRegexExpression();

        string IRegexSearchable.GetSearchableString()
        {
            return GetRegexExpression();
        }

        public async Task<MessageDraft> GetMessageDraftAsync()
        {
            var messageDraft = new MessageDraft();
            ((BusinessLayer.Messages.MessageDraft)messageDraft.BlMessage).Sender = ApplicationSessionContext.Instance.CurrentUser.BlUser;

            CollectionPresenter<User> recipients;

            // Any Type other than Global is treated as a personal list and cast accordingly.
            if (Type == DistributionListType.Global)
            {
                recipients = await ((GlobalDistributionList)this).GetMembersAsync();
            }
            else
            {
                recipients = await ((PersonalDistributionList)this).MemberPresenter.GetMembersAsync();
            }

            foreach (var user in recipients)
            {
                messageDraft.AddRecipient(user);
            }

            return messageDraft;
        }

    }
}
