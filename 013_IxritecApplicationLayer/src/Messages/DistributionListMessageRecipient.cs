/*
 * Represents a distribution list as a message recipient, resolving its display name and its member
 * users from the wrapped list. GetUsersAsync fetches the members once and caches them in _users,
 * which IsListEmptyAsync reuses. Both the name and the members branch on the list's Type and cast
 * to the matching subclass.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Users;

namespace Ixritec.ApplicationLayer.Messages
{
    public class DistributionListMessageRecipient : MessageRecipient
    {
        private readonly DistributionList _distributionList;
        /// <summary>
        /// Cached members; null until GetUsersAsync loads them, and still null afterwards for a
        /// Type that is neither Global nor Personal.
        /// </summary>
        private CollectionPresenter<User> _users;

        public DistributionListMessageRecipient(DistributionList distributionList)
        {
            _distributionList = distributionList;
        }
        public string Name
        {
            get
            {
                // Stays empty for a list whose Type is neither Global nor Personal.
                string name = string.Empty;
                if (_distributionList.Type == DistributionListType.Global)
                {
                    name = ((GlobalDistributionList)_distributionList).Name;
                }
                else if (_distributionList.Type == DistributionListType.Personal)
                {
                    name = ((PersonalDistributionList)_distributionList).Name;
                }

                return name;
            }
        }

        public override MessageRecipientType Type { get { return MessageRecipientType.DistributionList; } }

        /// <summary>
        /// Two lists match when they share an internal id; two lists with null ids also match,
        /// since nullable equality treats both nulls as equal.
        /// </summary>
        internal bool IsEquivalent(DistributionList distributionList) => _distributionList.DistributionListInternalId == distributionList.DistributionListInternalId;

        public async Task<CollectionPresenter<User>> GetUsersAsync()
        {
            if (_users == null)
            {
                if (_distributionList.Type == DistributionListType.Global)
                {
                    _users = await ((GlobalDistributionList)_distributionList).GetMembersAsync();
                }
                else if (_distributionList.Type == DistributionListType.Personal)
                {
                    _users = await ((PersonalDistributionList)_distributionList).MemberPresenter.GetMembersAsync();
                }
            }

            return _users;
        }

        internal async Task<bool> IsListEmptyAsync()
        {
            if (_users == null)
            {
                await GetUsersAsync();
            }

            // Empty is reported both when no members could be loaded and when the loaded
            // collection has zero items.
            return _users == null || _users.Count <= 0;
        }
    }
}
