/*
 * Distribution list shared globally, whose name serves as its search text and whose members are
 * loaded from the business layer on demand. GetMembersAsync loads and wraps the members on the
 * custom scheduler, then filters them by an optional full-text term before returning a presenter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.RegexFilters;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using BlDistList = Ixritec.BusinessLayer.DistributionLists;
using Ixritec.ApplicationLayer.Users;

namespace Ixritec.ApplicationLayer.Messages
{
    public class GlobalDistributionList : DistributionList
    {
        private readonly BlDistList.GlobalDistributionList _globalDistributionList;

        internal GlobalDistributionList(BlDistList.GlobalDistributionList distributionList) : base(distributionList)
        {
            _globalDistributionList = distributionList;
        }

        public override DistributionListType Type { get { return DistributionListType.Global; } }

        public string Name { get { return _globalDistributionList.Name; } }

        public async Task<CollectionPresenter<User>> GetMembersAsync(string fulltext = null)
        {
            List<User> members = new List<User>();
            // members is filled inside the scheduled callback and read only after the await
            // completes.
            await CustomTaskScheduler.Schedule(() => {
                var blMembers = _globalDistributionList.Members;
                blMembers.LoadItems();
                members.AddRange(blMembers.Select(user => new User(user)));
            });

            RegexFilter<User> regexFilter = new RegexFilter<User>();
            // Members are reloaded and refiltered on every call; nothing is cached in this class.
            return new CollectionPresenter<User>(regexFilter.FilterCollection(fulltext, members));
        }

        protected override string GetRegexExpression()
        {
            return Name;
        }
    }
}
